/*
 * Runs a reward wheel dialog in three setups: a free spin, a spin unlocked by watching an ad, and
 * a continue offer that is either free or ad-gated. Each Init variant configures the wheel,
 * rebinds Finish to the wheel's OnFinish and stores the done callback. Finish unsubscribes itself,
 * then fires OnDone and the stored callback. When the ad view is active, Update counts down a
 * timer shown on the slider and calls the ad-close action when it runs out.
 */
using Ixnonia;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WheelComponent : GenericMenuViewComponent
{
	/// <summary>
	/// Hook invoked by Finish before the done callback passed to Init.
	/// </summary>
	public Action OnDone = null;

	public WheelController wheel;
	public GenericMenuViewBtn btn;
	public GenericMenuViewBtn btn_AD;
	public GenericMenuViewBtn btn_AD_close;

	[Space(20)]
	public GameObject go_ask = null;
	public UITweenerAnimation anim_ask = null;
	public GenericMenuViewBtn btn_yes;
	public GenericMenuViewBtn btn_no;

	[Space(20)]
	public GameObject go_noAD = null;
	public GameObject go_AD = null;
	public GameObject go_AD_close = null;
	public UISlider sld_AD = null;

	public UILabel lbl_msg = null;
	public UILabel lbl_title = null;
	/// <summary>
	/// Seconds the ad offer stays open before the close action runs.
	/// </summary>
	public float f_totaltimer = 5f;

	Action a_done = null;
	Action a_ad = null;
	Action a_adClose = null;
	/// <summary>
	/// Remaining seconds; it counts down only while b_timer is true and the ad view is active.
	/// </summary>
	float f_timer = 0f;
	bool b_timer = false;

	public void Init(List<UFOReward> _powers, List<float> _chance, int _index, Action _done, float _wait = 1f)
	{
		wheel.Init(_powers, _chance, _index);
		wheel.f_pendingFinishInterval = _wait;
		// Finish is removed first: a wheel closed without a spin still holds it, and twice it would grant twice.
		wheel.OnFinish -= Finish;
		wheel.OnFinish += Finish;
		go_ask.SetActive(false);
		btn_AD.transform.parent.gameObject.SetActive(false);
		btn.transform.parent.gameObject.SetActive(true);
		btn.SetCallback(StartWheel);
		a_done = _done;
		go_noAD.SetActive(true);
		go_AD.SetActive(false);
		anim.Reset("closeDialog", false);
		lbl_msg.text = Localization.Get("gift_freeSpin");
		lbl_title.text = Localization.Get("headStart");
	}

	public void InitAD(List<UFOReward> _powers, List<float> _chance, int _index, Action _done, Action _ad, Action _ad_close, float _wait = 1f)
	{
		wheel.Init(_powers, _chance, _index);
		wheel.f_pendingFinishInterval = _wait;
		wheel.OnFinish -= Finish;
		wheel.OnFinish += Finish;
		go_ask.SetActive(false);
		btn.transform.parent.gameObject.SetActive(false);
		btn_AD.transform.parent.gameObject.SetActive(true);
		// The ad actions are both bound to the buttons and kept in a_ad and a_adClose; the
		// countdown calls a_adClose on timeout.
		btn_AD.SetCallback(_ad);
		btn_AD_close.SetCallback(_ad_close);
		a_done = _done;
		go_AD.SetActive(true);
		go_noAD.SetActive(false);
		// The close button shows in this setup; InitContinue hides it instead.
		go_AD_close.SetActive(true);
		sld_AD.value = 1f;
		anim.Reset("closeDialog", false);
		a_ad = _ad;
		a_adClose = _ad_close;
		lbl_msg.text = Localization.Get("gift_watchAdsToSpin");
		lbl_title.text = Localization.Get("headStart");
		f_timer = f_totaltimer;
		b_timer = true;
	}

	public void InitContinue(List<UFOReward> _powers, List<float> _chance, int _index, Action _done, Action _ad, Action _ad_close, float _wait = 1f, bool _free = false)
	{
		wheel.Init(_powers, _chance, _index);
		wheel.f_pendingFinishInterval = _wait;
		wheel.OnFinish -= Finish;
		wheel.OnFinish += Finish;
		go_ask.SetActive(false);
		// With _free, the spin button starts the wheel directly and the ad view stays off, so
		// Update's countdown does not run even though b_timer is set.
		if(_free)
		{
			btn.transform.parent.gameObject.SetActive(true);
			btn_AD.transform.parent.gameObject.SetActive(false);
			btn.SetCallback(StartWheel);
			// view
			go_AD.SetActive(false);
			go_noAD.SetActive(true);
		}
		else
		{
			btn.transform.parent.gameObject.SetActive(false);
			btn_AD.transform.parent.gameObject.SetActive(true);
			btn_AD.SetCallback(_ad);
			// view
			go_AD.SetActive(true);
			go_noAD.SetActive(false);
		}
		a_done = _done;
		go_AD_close.SetActive(false);
		sld_AD.value = 1f;
		anim.Reset("closeDialog", false);
		a_ad = _ad;
		a_adClose = _ad_close;
		lbl_msg.text = Localization.Get("game_over_ask_ads_for_continue");
		lbl_title.text = Localization.Get("noMoreMove");
		f_timer = f_totaltimer;
		b_timer = true;
	}

	public void RemoveCallbacks()
	{
		btn.SetCallback(null);
		btn_AD.SetCallback(null);
	}

	public void ShowAskPanel(Action _yes, Action _no)
	{
		go_ask.SetActive(true);
		btn.transform.parent.gameObject.SetActive(false);
		btn_AD.transform.parent.gameObject.SetActive(false);
		anim_ask.Play("start", true, true);
		btn_yes.SetCallback(_yes);
		btn_no.SetCallback(_no);
	}

	public void HideAskPanel()
	{
		anim_ask.Play("close", true, true);
		btn_yes.SetCallback(null);
		btn_no.SetCallback(null);
	}

	public void Finish()
	{
		// Unsubscribes itself so a later wheel finish does not grant again; the next Init
		// subscribes anew.
		wheel.OnFinish -= Finish;

		if(OnDone != null)
		{
			OnDone.Invoke();
		}

		Utils.Callback(a_done);
	}

	public void StartWheel()
	{
		btn.transform.parent.gameObject.SetActive(false);
		wheel.StartWheel();
		anim.Play("closeDialog", true, true);
		// Zeroing the timer stops the ad countdown once the wheel spins.
		f_timer = 0f;
	}

	public void StopTimer()
	{
		b_timer = false;
	}

	public override void Update()
	{
		base.Update();

		// Every condition must hold each frame: shown and finished showing, time left, ad view
		// visible, clicks allowed and the timer enabled. StopTimer pauses the countdown.
		if (isShowing && hasFinishedShowing && f_timer > 0f && go_AD.activeInHierarchy && UIController.Instance.CanClick() && b_timer)
		{
			f_timer -= Time.deltaTime;
			// The slider falls from 1 to 0; for example, 2 s left of 5 shows 0.4.
			sld_AD.value = f_timer / f_totaltimer;
			if (f_timer <= 0f)
			{
				Utils.Callback(a_adClose);
			}
		}
	}

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
