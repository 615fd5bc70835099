/*
 * Fills one gem pack row in the shop from its purchase info and store product: a theme-specific
 * gem icon, the amount, the localized store price, the click callback and an offer marker.
 */
using UnityEngine;

public class ShopBtn : MonoBehaviour {
	public UISprite spr_gem;
	public UILabel lbl_gem;
	public UILabel lbl_price;
	public GenericMenuViewBtn btn;
	public GameObject go_offer;

	public UILabel lbl_d;
	#region monobehaviour
	void Awake () {
	
	}
	
	void Start () {
		addListeners ();
	}

	void OnDestroy()
	{
		removeListeners ();
	}
	#endregion
	
	#region // add/remove
	public void addListeners() {
	
	}
	
	public void removeListeners() {
	
	}
	#endregion

	public void Init(InAppPurchaseInfo _info, CN_PB.Product _prod, System.Action _callback, bool _offer = false)
	{
		// The gem icon, amount label and lbl_d are optional and skipped when unassigned;
		// lbl_price, btn and go_offer are used without a check.
		if (spr_gem != null) 
		{
			spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower ();
			spr_gem.MakePixelPerfect();
		}

		if (lbl_gem != null)
			lbl_gem.text = _info.amount.ToString ();
		lbl_price.text = _prod.metadata.localizedPriceString;
		btn.SetCallback (_callback);
		go_offer.SetActive (_offer);

		if (lbl_d != null)
			lbl_d.text = _info.productIdentifier;
	}
	
	void Update () {
	
	}
	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
