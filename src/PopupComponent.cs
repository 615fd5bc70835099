/*
 * Generic message popup in three layouts: a yes/no pair, a no button with an ad button, and a
 * single ok button. Each Init variant sets the labels, switches the layout objects and binds the
 * buttons plus _a_confirm and _a_back, which LateUpdate fires for the enter and back keys. With
 * _wait set, every yes/no action is dropped until f_timer reaches 0.5 seconds. The ad layout
 * enables its button only while an incentivized ad is ready and not loading.
 */
using UnityEngine;
using System;

public class PopupComponent : GenericMenuViewComponent
{
	public UILabel lbl_msg;
	public UILabel lbl_yes;
	public UILabel lbl_no;
	public UILabel lbl_ok;

	[Space(20f)]
	public GameObject go_single;
	public GameObject go_double;
	public GameObject go_ad;
    public GameObject go_yes;

	[Space(20f)]
	public GenericMenuViewBtn btn_yes;
	public GenericMenuViewBtn btn_ad;
	public GenericMenuViewBtn btn_no;
	public GenericMenuViewBtn btn_ok;

	public Action _a_back;
	public Action _a_confirm;

	[Space(20f)]
	public UISprite spr_ad;
	public Collider col_ad;

	[Space(20f)]
	public bool b_wait = false;
	public float f_timer = 0;

    bool b_ad;

	public void Init(string _msg, string _yes, string _no, Action _a_yes, Action _a_no = null, bool _wait = false)
	{
		lbl_msg.text = _msg;
		lbl_yes.text = _yes;
		lbl_no.text = _no;

		go_ad.SetActive (false);
        go_yes.SetActive(true);
		go_double.SetActive (true);
		go_single.SetActive (false);


        if (!_wait)
        {
            btn_yes.SetCallback(_a_yes);
            _a_confirm = _a_yes;

            // A missing no action falls back to UIController.Instance.Back for both the button and
            // the back key.
            if (_a_no == null)
            {
                btn_no.SetCallback(UIController.Instance.Back);
                _a_back = UIController.Instance.Back;
            }
            else
            {
                btn_no.SetCallback(_a_no);
                _a_back = _a_no;
            }
        }
        else
        {
            btn_yes.SetCallback(delegate() {
                // f_timer is zeroed at the end of this Init and grows only in LateUpdate while
                // b_wait is set, so this gate opens after 0.5 seconds of clickable time on screen.
                if (f_timer < 0.5f)
                    return;
                
                _a_yes();
            });

            _a_confirm = delegate() {
                if (f_timer < 0.5f)
                    return;
                
                _a_yes();
            };

            if (_a_no == null)
            {
                btn_no.SetCallback(delegate() {
                    if (f_timer < 0.5f)
                        return;
                    
                    UIController.Instance.Back();
                });

                _a_back = delegate() {
                    if (f_timer < 0.5f)
                        return;
                    
                    UIController.Instance.Back();
                };
            }
            else
            {
                btn_no.SetCallback(delegate() {
                    if (f_timer < 0.5f)
                        return;

                    _a_no();
                });

                _a_back = delegate () {
                    if (f_timer < 0.5f)
                        return;
                    
                    _a_no();
                };
            }
        }

        // These resets run after the callbacks are bound; the delegates read f_timer when invoked,
        // not when created.
        b_ad = false;
        f_timer = 0;
        b_wait = _wait;
	}

	/// <summary>
	/// Ad variant: the ad button replaces yes, enter triggers _a_yes while an ad can be shown, and
	/// there is no delay here because f_timer and b_wait are left as they were.
	/// </summary>
	public void InitAD(string _msg, string _no, Action _a_yes, Action _a_no)
	{
		lbl_msg.text = _msg;
		lbl_no.text = _no;

		go_ad.SetActive (true);
        go_yes.SetActive(false);
		go_double.SetActive (true);
		go_single.SetActive (false);

		btn_ad.SetCallback (_a_yes);
		btn_no.SetCallback (_a_no);

        _a_confirm = _a_yes;
		_a_back = _a_no;

        b_ad = true;
	}

	public void Init(string _msg, string _ok, Action _a_ok = null)
	{
		lbl_msg.text = _msg;
		lbl_ok.text = _ok;

		go_double.SetActive (false);
		go_single.SetActive (true);

		if (_a_ok == null)
		{
			btn_ok.SetCallback (UIController.Instance.Back);
			// The single ok button serves as both confirm and back, so the enter and back keys run
			// the same action.
			_a_confirm = _a_back = UIController.Instance.Back;
		}
		else
		{
			btn_ok.SetCallback (_a_ok);
			_a_confirm = _a_back = _a_ok;
		}

        b_ad = false;
	}

	public void LateUpdate()
	{
		if (!isShowing)
			return;
		
        if (UIController.Instance.LateUpdate_BackBtn(UIView.Popup))
		{
			_a_back();
		}
        // In the ad layout enter confirms only while an ad can be shown and is not loading, the
        // same condition that enables the ad button below.
        if (UIController.Instance.LateUpdate_EnterBtn(UIView.Popup) && (!b_ad || (AdsController.Instance.CanShowIncentivizedAd() && !AdsController.Instance.IsLoadingIncentivizedAd())))
		{
			_a_confirm();
		}

        if (b_ad)
        {
            spr_ad.spriteName = AdsController.Instance.CanShowIncentivizedAd() && !AdsController.Instance.IsLoadingIncentivizedAd() ? "btn_gen_3_2_enable" : "btn_gen_3_disable";
            col_ad.enabled = AdsController.Instance.CanShowIncentivizedAd() && !AdsController.Instance.IsLoadingIncentivizedAd();
        }

		// Time counts only in frames where UIController allows clicks, so the 0.5 seconds is
		// clickable time.
		if (b_wait && UIController.Instance.CanClick())
		{
			f_timer += Time.deltaTime;
		}
	}

	[ContextMenu("Debug")]
	void d_debug()
	{
	}
}
