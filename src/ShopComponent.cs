/*
 * Builds the shop list. RefreshList clears the table and clones, in order, bundle rows, an
 * optional watch-ad row and gem pack rows from hidden template objects, then asks the table to
 * reposition. Bundle and gem product IDs come from built-in defaults unless remote config supplies
 * a JSON string array. OnBeginShow hides the templates, sets the themed gem icon and builds the
 * list; Refresh rebuilds the list and resets scrolling.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopComponent : GenericMenuViewComponent {
	[Space(20)]
	public UITable table;

	[Space(20)]
	public ShopPackageBtn btn_bundle;
	public ShopBtn btn_IAP;

	[Space(20)]
	public GameObject btn_AD;

	public UISprite spr_gem;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	#region monobehaviour

	#endregion
	
	#region const
	#endregion

	private void RefreshList()
	{
		NGUITools.DestroyChildren (table.transform);

		List<string> l_info = new List<string> () 
		{ 
			"headstartBuilding", 
			"doubleGem", 
			"freeItemTwoTimes",
			"freeItemFiveTimes",
			"bundle1",
			"bundle2",
			"bundle3"};

		// When this key is present, its JSON list replaces the default bundle IDs entirely; for
		// example, ["bundle1"] leaves a single candidate.
		string s_iap_bundle = AppConfigController.GetInstance().getCustomData<string>("shopIAP_bundle");

		if (s_iap_bundle != null) 
		{
			l_info = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(s_iap_bundle);
		}

		for(int i = 0; i < l_info.Count; ++i)
		{
			// Bundles that GameUtils.CanShowBundle rejects get no row.
			if (!GameUtils.CanShowBundle (l_info [i]))
				continue;

			ShopPackageBtn _btn = Ixnonia.Utils.InstantiateTo <ShopPackageBtn> (
				table.transform,
				btn_bundle);

			InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(l_info[i]);
			CN_PB.Product _prod = IAPController.GetInstance().getStoreKitProductByID(_info.ID);

			// A row is flagged as an offer whenever the product's percent off is above zero.
			_btn.Init(_info, _prod, 
				() => 
			    {
					UIController.Instance.Shop_IAP_Bundle (_info.productIdentifier);
				}, _info.f_percent_off > 0f);
		}

		// The ad row is always added in the editor; elsewhere it is added only when an
		// incentivized ad is available. Its UIButtonColors is searched for among inactive children
		// as well.
		if (Application.isEditor || AdsController.Instance.CanShowIncentivizedAd ()) {
			Transform _t = Ixnonia.Utils.InstantiateTo <Transform> (
				table.transform,
				btn_AD.transform);

			_t.GetComponentInChildren<UIButtonColors> (true).SetCallback (UIController.Instance.Shop_WatchAD);
		}

		List<string> l_iap = new List<string> () { "coinPack1", "coinPack2", "coinPack3", "coinPack4" };

		string s_iap = AppConfigController.GetInstance().getCustomData<string>("shopIAP_gem");

		if (s_iap != null) 
		{
			l_iap = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(s_iap);
		}

		for(int i = 0; i < l_iap.Count; ++i)
		{
			InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(l_iap[i]);
			CN_PB.Product _prod = IAPController.GetInstance().getStoreKitProductByID(_info.ID);

			// Gem packs with no matching store product are left out rather than shown without a
			// price.
			if (_prod == null)
				continue;

			ShopBtn _btn = Ixnonia.Utils.InstantiateTo <ShopBtn> (
				table.transform,
				btn_IAP);
			
			_btn.Init(_info, _prod, 
				() => 
				{
					UIController.Instance.Shop_IAP (_info.productIdentifier);
				}, _info.f_percent_off > 0f);
		}

		table.repositionNow = true;
	}

	public void Refresh()
	{
		RefreshList();
		// Scroll position is reset on the table's parent panel, so the table must sit directly
		// under a UIPanel.
		Ixnonia.Utils.ResetScroll (table.transform.parent.GetComponent<UIPanel>());
	}

	#region override
	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower ();
		spr_gem.MakePixelPerfect();
		btn_AD.gameObject.SetActive (false);
		btn_IAP.gameObject.SetActive (false);
		btn_bundle.gameObject.SetActive (false);
		RefreshList ();
		Ixnonia.Utils.ResetScroll (table.transform.parent.GetComponent<UIPanel>());

		btn_close.SetCallback (() => 
		{
			UIController.Instance.Back ();
		});
	}
	#endregion

	public void LateUpdate()
	{
		if (!isShowing) 
			return;

		if (UIController.Instance == null)
			return;

		if(UIController.Instance.LateUpdate_BackBtn(UIView.IAP))
		{
			UIController.Instance.Back();
		}
	}

	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
