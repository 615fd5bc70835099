/*
 * Drives one theme's purchase button area through four states: coming soon, owned and selectable,
 * buyable alone by store purchase or coins, and buyable as the all-themes bundle. Each Init method
 * resets the state flags and toggles the matching GameObjects, and InitBuy and InitBuyAll also
 * fill price and discount labels from PriceController and IAPController. Update polls every frame.
 * It re-runs the active Init when a sale starts or ends, counts down the sale time labels, and
 * retries while a needed store product is not yet available. s_theme must be set before InitBuy
 * runs, because the product IDs and price queries are built from it.
 */
using CN_PB;
using UnityEngine;
using System;

using DG.Tweening;
using Ixnonia;

public class ThemeComponent_Btn : MonoBehaviour {
	public static ThemeComponent_Btn Instance { get; private set; }

	/// <summary>
	/// Theme key that InitBuy and Update pass to PriceController, and that InitBuy uses to build
	/// the product IDs "theme_&lt;s_theme&gt;" and "theme_&lt;s_theme&gt;_sale".
	/// </summary>
	public string s_theme;

	[Space(20)]
	public GameObject go_soon;

	[Space(20)]
	public GameObject go_select;
	public GenericMenuViewBtn btn_select;

	[Space(20)]
	public GameObject go_buy;
	public UILabel lbl_iap;
	public UILabel lbl_coin;
	public GenericMenuViewBtn btn_iap;
	public GenericMenuViewBtn btn_coin;

	[Space(20)]
	public GameObject go_sale;
	public UILabel lbl_sale;
	public UILabel lbl_saleTimeLimit;
	public ThemeDiscountInfo discountInfo;
	public UITable table_sale;

	[Space(20)]
	public GameObject go_sale_coin;
	public UILabel lbl_sale_coin;
	public UILabel lbl_saleTimeLimit_coin;
	public ThemeDiscountInfo discountInfo_coin;
	public UITable table_sale_coin;

	[Space(20)]
	public GameObject ps_bought;

	/// <summary>
	/// Kept so that Update can re-run InitBuy or InitBuyAll with the same callbacks when a sale or
	/// a product changes.
	/// </summary>
	private System.Action a_iap;
	private System.Action a_coin;

	/// <summary>
	/// Set when the required store product is missing; while it is true, Update calls InitBuy again
	/// every frame. b_pendingIAP_all does the same for InitBuyAll.
	/// </summary>
	private bool b_pendingIAP = false;
	private bool b_pendingIAP_all = false;

	/// <summary>
	/// Bought reads b_owned and b_soon. b_buyable and b_buyable_all decide which Init method Update
	/// re-runs.
	/// </summary>
	private bool b_owned = false;
	private bool b_soon = false;
	private bool b_buyable = false;
	private bool b_buyable_all = false;


	//---------------------------------------------- Methods ----------------------------------------------//

	public void InitSoon () {
		b_soon = true;
		b_owned = false;
		b_buyable = false;
		b_buyable_all = false;

		go_select.SetActive(false);
		go_buy.SetActive(false);
		go_soon.SetActive(true);
	}

	public void InitSelect (System.Action _a) {
		b_soon = false;
		b_owned = true;
		b_pendingIAP = false;
		b_pendingIAP_all = false;
		b_buyable = false;
		b_buyable_all = false;

		go_soon.SetActive(false);
		go_select.SetActive(true);
		btn_select.SetCallback(_a);
		go_buy.SetActive(false);
	}

	public void InitBuy (System.Action _a_iap, System.Action _a_coin) {
		b_buyable = true;
		b_buyable_all = false;
		b_soon = false;
		b_owned = false;
		b_pendingIAP = false;
		b_pendingIAP_all = false;

		go_soon.SetActive(false);
		a_iap = _a_iap;
		a_coin = _a_coin;
		go_select.SetActive(false);
		go_buy.SetActive(true);

		go_sale.SetActive(false);

		// When an IAP sale is active, the sale product ID is used. If that product is missing, the
		// button falls back to the soon state, and b_pendingIAP stays true because InitSoon does
		// not clear it.
		if (PriceController.Instance.IsThemeOnSale_IAP(s_theme)) {
			go_sale.SetActive(true);
			if (!IAPController.GetInstance().hasStoreKitProductByID("theme_"+s_theme+"_sale")) {
				b_pendingIAP = true;
				InitSoon();
				return;
			} else {
				b_pendingIAP = false;
				lbl_iap.text = IAPController.GetInstance().getStoreKitProductByID("theme_"+s_theme+"_sale").metadata.localizedPriceString;

				discountInfo = PriceController.Instance.GetThemeDiscountInfo_IAP(s_theme);
				// The cast truncates, so 33.7 percent off shows as "-33%".
				lbl_sale.text = string.Format("-{0}%", (int)discountInfo.f_priceOff_pc);

				lbl_saleTimeLimit.gameObject.SetActive(!discountInfo.b_forever);

				table_sale.repositionNow = true;
			}
		} else {
			go_sale.SetActive(false);
			if (!IAPController.GetInstance().hasStoreKitProductByID("theme_"+s_theme)) {
				b_pendingIAP = true;
				InitSoon();
				return;
			}
			b_pendingIAP = false;
			lbl_iap.text = IAPController.GetInstance().getStoreKitProductByID("theme_"+s_theme).metadata.localizedPriceString;
		}

		if (PriceController.Instance.IsThemeOnSale_Coin(s_theme)) {
			go_sale_coin.SetActive(true);
			discountInfo_coin = PriceController.Instance.GetThemeDiscountInfo_Coin(s_theme);
			// Discounted coin price, for example a cost of 1000 at 25 percent off gives (1 - 0.25)
			// * 1000 = 750. The "#,#" format groups thousands, so 1500 becomes "1,500", and a
			// result of 0 prints as an empty string.
			lbl_coin.text = ((int)((1f - discountInfo_coin.f_priceOff_pc*0.01f) * (float)GameSettings.Instance.i_cost_theme)).ToString("#,#");
			lbl_sale_coin.text = string.Format("-{0}%", (int)discountInfo_coin.f_priceOff_pc);
			lbl_saleTimeLimit_coin.gameObject.SetActive(!discountInfo_coin.b_forever);
			table_sale_coin.repositionNow = true;
		} else {
			go_sale_coin.SetActive(false);
			lbl_coin.text = GameSettings.Instance.i_cost_theme.ToString("#,#");
		}
		// Callbacks are only attached on this success path. The early returns above leave whatever
		// callbacks the buttons already held.
		btn_iap.SetCallback(_a_iap);
		btn_coin.SetCallback(_a_coin);
	}

	/// <summary>
	/// Same flow as InitBuy, but for the "ALL" key and product "theme_ALL", and without a coin
	/// option. If the product is missing, the buy group is hidden and the price shows "-", while
	/// b_buyable_all stays true so Update keeps checking.
	/// </summary>
	public void InitBuyAll (System.Action _a_iap) {
		b_soon = false;
		b_owned = false;
		b_pendingIAP = false;
		b_pendingIAP_all = false;
		b_buyable = false;
		b_buyable_all = true;

		if (PriceController.Instance.IsThemeOnSale_IAP("ALL")) {
			go_sale.SetActive(true);
			discountInfo = PriceController.Instance.GetThemeDiscountInfo_IAP("ALL");
			lbl_sale.text = string.Format("-{0}%", (int)discountInfo.f_priceOff_pc);
			lbl_saleTimeLimit.gameObject.SetActive(!discountInfo.b_forever);
			table_sale.repositionNow = true;
		} else {
			go_sale.SetActive(false);
		}


		a_iap = _a_iap;
		if (!IAPController.GetInstance().hasStoreKitProductByID("theme_ALL")) {
			b_pendingIAP_all = true;
			go_buy.SetActive(false);
			lbl_iap.text = "-";
			return;
		}

		b_pendingIAP_all = false;

		go_buy.SetActive(true);
		lbl_iap.text = IAPController.GetInstance().getStoreKitProductByID("theme_ALL").metadata.localizedPriceString;
		btn_iap.SetCallback(_a_iap);
	}

	/// <summary>
	/// Plays the purchase particles after a 0.5 second DOTween delay. Nothing happens in the soon
	/// or owned state.
	/// </summary>
	public void Bought () {
		if (b_soon || b_owned) { return; }

		DOTween.Sequence().AppendInterval(0.5f)
			.AppendCallback(() => {
				Ixnonia.Utils.PlayPS(ps_bought);
			});
	}


	//---------------------------------------------- Monobehaviours ----------------------------------------------//

	public void addListeners () {}
	public void removeListeners () {}

	//----------------------------------------------

	void Awake () {}

	//----------------------------------------------

	void Start () {
		addListeners();
	}

	//----------------------------------------------

	void OnDestroy () {
		removeListeners();
	}

	//----------------------------------------------

	void Update () {
		// A sale that begins while its sale group is inactive triggers a rebuild, so the
		// discounted price appears without reopening the menu.
		if (b_buyable) {
			if (!go_sale.activeInHierarchy && PriceController.Instance.IsThemeOnSale_IAP(s_theme)) {
				InitBuy(a_iap, a_coin);
			}
			if (!go_sale_coin.activeInHierarchy && PriceController.Instance.IsThemeOnSale_Coin(s_theme)) {
				InitBuy(a_iap, a_coin);
			}
		}
		if (b_buyable_all) {
			if (!go_sale.activeInHierarchy && PriceController.Instance.IsThemeOnSale_IAP("ALL")) {
				InitBuyAll(a_iap);
			}
		}

		if (go_sale.activeInHierarchy) {
			if (!discountInfo.b_forever) {
				if (discountInfo.d_to > TimeController.Instance.d_currentTime) {
					// d_to and d_currentTime are in seconds. More than 24 hours shows whole days,
					// so 90000 s gives "1d". Otherwise the hour part is shown, so 5400 s gives
					// "1hr". Under an hour the minutes are shown, so 150 s gives "2m".
					var diff = TimeSpan.FromSeconds(discountInfo.d_to - TimeController.Instance.d_currentTime);
					if (diff.TotalHours > 24f) {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit, true);
						lbl_saleTimeLimit.text = string.Format("{0}d", (int)diff.TotalDays);
					} else if (diff.Hours > 0) {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit, true);
						lbl_saleTimeLimit.text = string.Format("{0}hr", diff.Hours);
					} else {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit, true);
						lbl_saleTimeLimit.text = string.Format("{0}m", diff.Minutes);
					}
				} else {
					// The sale has ended, so the Init for the current mode is re-run and the
					// labels return to the regular price.
					if (b_buyable_all) {
						InitBuyAll(a_iap);
					} else {
						InitBuy(a_iap, a_coin);
					}
				}
			}
		}

		if (go_sale_coin.activeInHierarchy) {
			if (!discountInfo_coin.b_forever) {
				if (discountInfo_coin.d_to > TimeController.Instance.d_currentTime) {
					var diff = TimeSpan.FromSeconds(discountInfo_coin.d_to - TimeController.Instance.d_currentTime);
					if (diff.TotalHours > 24f) {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit_coin, true);
						lbl_saleTimeLimit_coin.text = string.Format("{0}d", (int)diff.TotalDays);
					} else if (diff.Hours > 0) {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit_coin, true);
						lbl_saleTimeLimit_coin.text = string.Format("{0}hr", diff.Hours);
					} else {
						Ixnonia.Utils.Enable(lbl_saleTimeLimit_coin, true);
						lbl_saleTimeLimit_coin.text = string.Format("{0}m", diff.Minutes);
					}
				} else {
					// An expired coin sale rebuilds through InitBuy, which restores the full coin
					// cost.
					InitBuy(a_iap, a_coin);
				}
			}
		}

		// Retries every frame until IAPController reports the product, at which point the Init
		// clears the flag.
		if (b_pendingIAP) {
			InitBuy(a_iap, a_coin);
		}

		if (b_pendingIAP_all) {
			InitBuyAll(a_iap);
		}
	}

	//----------------------------------------------

	[ContextMenu("Debug")]
	void d_debug () {}
}
