/*
 * Reward popup that shows a title and a coin amount. It has either two buttons (btn_noAD and
 * btn_AD) or a single OK button, and the back and enter keys are mapped to the stored _a_back and
 * _a_confirm actions. LateUpdate also keeps the ad button's sprite and collider in step with
 * AdsController's ad availability.
 */
using CN_PB;
using UnityEngine;
using System;

using DG.Tweening;
using Ixnonia;

public class UFOGemComponent : GenericMenuViewComponent {

	public UILabel lbl_title;
	public UILabel lbl_coins;
	public GenericMenuViewBtn btn_noAD;
	public GenericMenuViewBtn btn_AD;
	public TweenLabel twn_lbl;
	public GenericMenuViewBtn btn_ok;
	public UILabel lbl_ok;
	public GameObject go_single;
	public GameObject go_double;

	[Space(20)]
	public UISprite spr_ad;
	public Collider col_ad;

	public System.Action _a_back;
	public System.Action _a_confirm;

	[Space(20)]
	public float f_invalidateTimer = 0f;

	//----------------------------------------------

	public void Init (string _title, int _coins, System.Action _noAD, System.Action _AD, bool _activeAD) {
		f_invalidateTimer = 0f;

		lbl_title.text = _title;
		lbl_coins.text = _coins.ToString ();

		go_double.SetActive(true); go_single.SetActive(false);

		btn_noAD.SetCallback (_noAD);
		btn_AD.SetCallback (_AD);

		_a_back = _noAD;
		_a_confirm = _AD;

		btn_AD.gameObject.SetActive(_activeAD);

		EnableBtns (true);
	}

	/// <summary>
	/// Single-button mode: back and enter both run _a_ok.
	/// </summary>
	public void Init (string _title, int _coins, string _ok, System.Action _a_ok) {
		f_invalidateTimer = 0f;

		lbl_title.text = _title;
		lbl_coins.text = _coins.ToString ();
		lbl_ok.text = _ok;

		btn_ok.SetCallback (_a_ok);
		go_single.SetActive(true); go_double.SetActive(false);

		_a_confirm = _a_back = _a_ok;
	}

	//----------------------------------------------

	public void LateUpdate () {
		if (!isShowing) { return; }

		if (UIController.Instance.LateUpdate_BackBtn(UIView.UFO_Gem)) {
			_a_back.Invoke();
		}

		// In two-button mode, enter only confirms when the ad button is visible, enabled and an
		// incentivized ad can be shown. In single mode it always confirms.
		if (UIController.Instance.LateUpdate_EnterBtn(UIView.UFO_Gem)
			&& (!go_double.activeSelf || (btn_AD.gameObject.activeSelf && btn_AD.enabled && AdsController.Instance.CanShowIncentivizedAd()))) {
			_a_confirm.Invoke();
		}

		spr_ad.spriteName = AdsController.Instance.CanShowIncentivizedAd() ? "btn_gen_3_2_enable" : "btn_gen_3_disable";
		col_ad.enabled = AdsController.Instance.CanShowIncentivizedAd();

		// Counts down by frame time and is clamped at zero.
		if (f_invalidateTimer > 0f) {
			f_invalidateTimer -= Time.deltaTime;
			f_invalidateTimer = f_invalidateTimer < 0f ? 0f : f_invalidateTimer;
		}
	}

	//----------------------------------------------

	public void TwnLabel (int _from, int _to) {
		twn_lbl.from = _from;
		twn_lbl.to = _to;
		Ixnonia.Utils.ResetAndPlay(twn_lbl, true);
	}

	public void EnableBtns (bool _b) {
		btn_noAD.enabled = _b;
		btn_AD.enabled = _b;
	}

	[ContextMenu("Debug")]
	void d_debug () {}
}
