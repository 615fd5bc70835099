/*
 * Popup that shows a message with a gem amount and a theme-matched gem icon. One Init overload
 * offers yes and no, the other replaces yes with an ad button, and InitSingle shows one ok button
 * that also serves as back. LateUpdate maps the back and enter keys to _a_back and _a_confirm. In
 * the ad layout it also keeps the ad button sprite and collider in step with ad availability.
 */
using UnityEngine;
using System;

public class PopupGemComponent : GenericMenuViewComponent
{
	public UILabel lbl_msg;
	public UISprite spr_gem;
	public UILabel lbl_gem;

	[Space(20f)]
	public UILabel lbl_yes;
	public UILabel lbl_no;
	public UILabel lbl_ok;

	[Space(20f)]
	public GameObject go_double;
	public GameObject go_single;

	[Space(20f)]
	public GameObject go_AD;
    public GameObject go_Yes;

	[Space(20f)]
	public GenericMenuViewBtn btn_yes;
	public GenericMenuViewBtn btn_AD;
	public GenericMenuViewBtn btn_no;
	public GenericMenuViewBtn btn_ok;

	[Space(20f)]
	public UISprite spr_ad;
	public Collider col_ad;

	public Action _a_back;
	public Action _a_confirm;

	[Space(20f)]
	public float f_invalidateTimer;

    public bool b_ru;

    bool b_ad;

	public void Init(string _msg, int _coins, string _yes, string _no, Action _a_yes, Action _a_no = null)
	{
        f_invalidateTimer = 0;
		lbl_msg.text = _msg;
		lbl_gem.text = _coins.ToString();
        // The icon sprite name is built from the lower-cased current theme name, then its width is
        // set from the sprite's aspect.
        spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
        Ixnonia.Utils.SetSpriteWidthByAspect(spr_gem);
		lbl_yes.text = _yes;
		lbl_no.text = _no;

        go_Yes.SetActive(true);
		go_AD.SetActive (false);

		btn_yes.SetCallback (_a_yes);
		_a_confirm = _a_yes;

		// A null no action becomes UIController.Instance.Back before binding, so the button and
		// the back key share it.
		if (_a_no == null)
			_a_no = UIController.Instance.Back;
		btn_no.SetCallback (_a_no);
		_a_back = _a_no;

		go_double.SetActive (true);
		go_single.SetActive (false);

        b_ad = false;
	}

	/// <summary>
	/// Told apart from the yes/no overload only by its parameter list: there is no yes label, and
	/// the action goes to the ad button.
	/// </summary>
	public void Init(string _msg, int _coins, string _no, Action _a_AD, Action _a_no = null)
	{
        f_invalidateTimer = 0;
        lbl_msg.text = _msg;
		lbl_gem.text = _coins.ToString();
        spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
        Ixnonia.Utils.SetSpriteWidthByAspect(spr_gem);
		lbl_no.text = _no;

        go_Yes.SetActive(false);
		go_AD.SetActive (true);

		btn_AD.SetCallback (_a_AD);
		_a_confirm = _a_AD;

		if (_a_no == null)
			_a_no = UIController.Instance.Back;
		btn_no.SetCallback (_a_no);
		_a_back = _a_no;

		go_double.SetActive (true);
		go_single.SetActive (false);

        b_ad = true;
	}

	public void InitSingle(string _msg, int _coins, string _ok, Action _a_ok)
	{
        f_invalidateTimer = 0;

		lbl_msg.text = _msg;
		lbl_gem.text = _coins.ToString();
        spr_gem.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
        Ixnonia.Utils.SetSpriteWidthByAspect(spr_gem);
        lbl_ok.text = _ok;

		btn_ok.SetCallback (_a_ok);

		go_double.SetActive (false);
		go_single.SetActive (true);

		_a_confirm = _a_back = _a_ok;

        b_ad = false;
	}

	public void LateUpdate()
	{
		if (!isShowing)
			return;
		
        if (UIController.Instance.LateUpdate_BackBtn(UIView.Popup_Gem))
		{
			_a_back();
		}
        // Unlike PopupComponent, only CanShowIncentivizedAd is checked here, not whether an ad is
        // still loading.
        if (UIController.Instance.LateUpdate_EnterBtn(UIView.Popup_Gem) && (!b_ad || AdsController.Instance.CanShowIncentivizedAd()))
		{
			_a_confirm();
		}

		if (b_ad)
		{
			spr_ad.spriteName = AdsController.Instance.CanShowIncentivizedAd() ? "btn_gen_3_2_enable" : "btn_gen_3_disable";
            col_ad.enabled = AdsController.Instance.CanShowIncentivizedAd();
		}

		// Counts f_invalidateTimer down and clamps it at zero, so any positive value expires after
		// that many seconds of showing.
		if (f_invalidateTimer > 0.0f)
		{
			f_invalidateTimer -= Time.deltaTime;
			f_invalidateTimer = f_invalidateTimer < 0 ? 0 : f_invalidateTimer;
		}
	}

	[ContextMenu("Debug")]
	void d_debug()
	{
	}
}
