/*
 * Represents one skin in the skin grid. Init stores the character and skin IDs, loads the icon,
 * wires the select, buy and ad callbacks supplied by the parent, then calls Refresh. Refresh
 * decides which overlays show: the buy panel for the selected locked skin, the sale badge for any
 * locked skin on sale, and the selected mark. Update then ticks the sale countdown each frame
 * until a later Refresh clears sale_update.
 */
using UnityEngine;
using System;
using Ixnonia;

public class MPComponent_Skin_Btn : MonoBehaviour {
	[Header ("Character Image")]
	public UITexture tex_char;

	[Header ("Panel: Buy")]
	[Space(20f)]
	public GameObject go_buy;

	[Space(5f)]
	public GameObject go_buy_IAP;
	public UILabel lbl_buy_IAP;

	[Space(5f)]
	public GameObject go_buy_mpCoin;
	public UILabel lbl_buy_mpCoin;

	[Space(5f)]
	public GameObject go_watch_AD;
	public UILabel lbl_AD_remaining;

	[Space(5f)]
	public GameObject go_sale;
	public GameObject go_sale_discount;
	public UILabel lbl_sale;
	public GameObject go_sale_mpcoin;
	public UILabel lbl_sale_time;

	[Header ("Panel: Selected")]
	[Space(20f)]
	public GameObject go_selected;

	[Header ("Panel: Btn (Visible On Every State")]
	[Space(20f)]
	public GenericMenuViewBtn btn_select;
	public GenericMenuViewBtn btn_buy;
	public GenericMenuViewBtn btn_buy_coin;
	public GenericMenuViewBtn btn_ad;

	[Header ("ID")]
	[Space(20f)]
	public string s_cID;
	/// <summary>
	/// Read by the parent to match buttons against its selected skin.
	/// </summary>
	public string s_sID;

	/// <summary>
	/// Skin sale record set by Refresh; while null, Update keeps the countdown label disabled.
	/// </summary>
	private SaleData sale_update;

	public void Init(string _cID, string _sID, bool b_selected, Action _selected, Action _buy, Action _ad){
		s_cID = _cID;
		s_sID = _sID;
		tex_char.mainTexture = ResourceController.Instance.GetCharIcon (s_cID, s_sID);
		tex_char.MakePixelPerfect ();

		btn_select.s_sfx = "mp_change_btn";
		btn_select.SetCallback (_selected);

		// Both buy buttons share the same _buy callback, so IAP and coin purchases take one path
		// in the parent.
		btn_buy.s_sfx = "mp_confirm_btn";
		btn_buy.SetCallback (_buy);

		btn_buy_coin.s_sfx = "mp_confirm_btn";
		btn_buy_coin.SetCallback (_buy);

		btn_ad.s_sfx = "mp_confirm_btn";
		btn_ad.SetCallback (_ad);

		Refresh (b_selected);
	}

	/// <summary>
	/// The buy panel appears only for the selected skin while it is still locked, and shows just
	/// the block for its price type.
	/// </summary>
	public void Refresh(bool _selected){
		//Buy
		go_buy.SetActive (false);
		PriceData price = PriceController.Instance.GetCharSkinPrice(s_cID, s_sID);

		if (_selected & PlayerData.Instance.IsCharSkinLocked (s_cID, s_sID)) {
			go_buy.SetActive (true);
			go_buy_IAP.SetActive (false);
			go_watch_AD.SetActive (false);
			go_buy_mpCoin.SetActive (false);

			if (price.type == PriceType.IAP) {
				go_buy_IAP.SetActive (true);
				lbl_buy_IAP.text = GameUtils.GetIAPProduct (price).metadata.localizedPriceString;
			} else if (price.type == PriceType.AD) {
				go_watch_AD.SetActive (true);
				// Remaining ads are the required count minus ads already watched for this key,
				// e.g. 5 required and 2 watched shows 3.
				int _remaining = price.i_adCount - PlayerData.Instance.GetCurrentAdCount (price.s_adKey);
				lbl_AD_remaining.text = _remaining.ToString ();
			} else if (price.type == PriceType.MPCoin) {
				go_buy_mpCoin.SetActive (true);
				lbl_buy_mpCoin.text = price.i_mpCoin.ToString ();
			}
		}

		//Sale
		go_sale.SetActive (false);
		sale_update = null; //reset time

		// The sale badge ignores selection: any locked skin on sale shows either the discount
		// percentage or the MPCoin marker.
		if (PlayerData.Instance.IsCharSkinLocked (s_cID, s_sID) && PriceController.Instance.IsSkinOnSale (s_sID)) {
			sale_update = PriceController.Instance.GetSkinSaleData (s_sID);

			go_sale.SetActive (true);
			go_sale_discount.SetActive (false);
			go_sale_mpcoin.SetActive (false);

			if (sale_update.type == SaleType.Discount) {
				go_sale_discount.SetActive (true);
				lbl_sale.text = string.Format ("-{0}%", sale_update.f_discount_off_percent);
			} else if (sale_update.type == SaleType.MPCoin) {
				go_sale_mpcoin.SetActive (true);
			}
		}

		//Selected
		Utils.SetActive (go_selected, _selected);
	}

	//Callback
	public void UnlockedSkin(){
		// Refreshed as selected because the parent selects the newly unlocked skin.
		Refresh (true);
	}

	public void addListeners () {
	}

	public void removeListeners () {
	}

	/***********************/
	void Awake(){
	}

	// Use this for initialization
	void Start () {
		addListeners ();
	}

	void OnDestroy () {
		removeListeners ();
	}

	// Update is called once per frame
	void Update () {
		// Same countdown rules as the character sale timer: days over 24 hours, then hours, then
		// minutes; the badge hides once the sale is no longer reported.
		if (sale_update == null) {
			lbl_sale_time.Enable (false);
		} else {
			TimeSpan _ts = TimeSpan.FromSeconds (sale_update.d_endTime - TimeController.Instance.d_currentTime);
			if (_ts.TotalHours > 24){
				lbl_sale_time.Enable (true);
				lbl_sale_time.text = string.Format ("{0}d", (int)_ts.TotalDays);
			}
			else if (_ts.Hours > 0){
				lbl_sale_time.Enable (true);
				lbl_sale_time.text = string.Format ("{0}hr", _ts.Hours);
			}
			else{
				lbl_sale_time.Enable (true);
				lbl_sale_time.text = string.Format ("{0}m", _ts.Minutes);
			}

			Utils.SetActive (go_sale, PriceController.Instance.IsSkinOnSale(sale_update.ID));
		}
	}

	/***********************/
	// Debug
	[ContextMenu("Debug")]
	private void d_debug(){
		tex_char.MakePixelPerfect ();
	}
}
