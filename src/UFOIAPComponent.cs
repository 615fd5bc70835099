/*
 * Popup offering a discounted coin pack, with prices taken from the store product metadata. Back
 * and the close button call UIController.Back, and enter or the buy button run the purchase action
 * passed to Init.
 */
using CN_PB;
using UnityEngine;
using System;

using DG.Tweening;
using Ixnonia;

public class UFOIAPComponent : GenericMenuViewComponent {

	public UILabel lbl_coins;
	public UILabel lbl_price;
	public UILabel lbl_originalPrice;
	public UILabel lbl_discount;
	public GenericMenuViewBtn btn_close;
	public GenericMenuViewBtn btn_buy;

	public System.Action _a_back;
	public System.Action _a_confirm;

	//----------------------------------------------

	public void Init (InAppPurchaseInfo _info, Product _product, Product _orgProduct, float _discount, System.Action _a_buy) {

		lbl_coins.text = _info.amount.ToString();
		lbl_price.text = _product.metadata.localizedPriceString;
		lbl_originalPrice.text = _orgProduct.metadata.localizedPriceString;
		// Converts the discount fraction to a whole percent, so 0.3 becomes 30, which fills the
		// localized "buy_to_save" text.
		var d = Ixnonia.Utils.RoundToInt(_discount * 100f);
		lbl_discount.text = string.Format(Localization.Get("buy_to_save"), d);

		btn_buy.SetCallback(_a_buy);
		btn_close.SetCallback(UIController.Instance.Back);

		_a_back = UIController.Instance.Back;
		_a_confirm = _a_buy;
	}

	//----------------------------------------------

	public void LateUpdate () {
		if (!isShowing) { return; }

		if (UIController.Instance.LateUpdate_BackBtn(UIView.UFO_IAP)) {
			_a_back.Invoke();
		}

		if (UIController.Instance.LateUpdate_EnterBtn(UIView.UFO_IAP)) {
			_a_confirm.Invoke();
		}
	}

	//----------------------------------------------

	[ContextMenu("Debug")]
	void d_debug () {}
}
