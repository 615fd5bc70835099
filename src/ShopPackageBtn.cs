/*
 * Fills one bundle row in the shop. Artwork, title sprite and description come from the
 * ResourceController bundle entry for the product ID; the price comes from the store product and
 * the click callback from the caller.
 */
using UnityEngine;

public class ShopPackageBtn : MonoBehaviour {
	public UITexture tex_title;
	public UISprite spr_title;
	public UILabel lbl_desc;

	[Space(20)]
	public UILabel lbl_price;
	public GenericMenuViewBtn btn;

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
		ResourceController.IAPBundleEntry _entry = ResourceController.Instance.GetBundle (_info.ID);
		// With no bundle entry, the row keeps its template contents and no click callback is set.
		if (_entry == null)
			return;

		tex_title.mainTexture = _entry.tex;
		// Title sprite name is the entry's base name plus a suffix for the current language.
		spr_title.spriteName = _entry.s_sprName + Ixnonia.Utils.LangToSuffix (Localization.language);
		spr_title.MakePixelPerfect ();
		lbl_desc.text = Localization.Get (_entry.s_desc);
		lbl_price.text = _prod.metadata.localizedPriceString;
		btn.SetCallback (_callback);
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
