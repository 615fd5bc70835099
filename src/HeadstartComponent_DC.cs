/*
 * Timed prompt offering a double-coin head start. Init binds the ok and cancel actions and the
 * message. If the player does nothing, the countdown runs out and a_cancel fires.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Ixnonia;

public class HeadstartComponent_DC : GenericMenuViewComponent
{
	public GenericMenuViewBtn btn_ok;

	public GenericMenuViewBtn btn_cancel;

	public System.Action a_ok, a_cancel;

	public UISlider sld_timer;

	public float f_timer;

	public float f_totaltimer = 5;

	public UILabel lbl_msg;

	public bool b_timer;

	#region Local Methods
	public void Init(System.Action _a_ok, System.Action _a_cancel)
	{
		a_ok = _a_ok;
		a_cancel = _a_cancel;

		btn_ok.SetCallback(a_ok);
		btn_cancel.SetCallback(a_cancel);

		sld_timer.value = 1;
		b_timer = true;

        lbl_msg.text = string.Format(Localization.Get("headStart_doubleCoin"), GameSettings.Instance.i_headstart_dc_min);
	}

	public void StopTimer()
	{
		b_timer = false;
	}

	protected override void OnBeginShow()
	{
		base.OnBeginShow();

		f_timer = f_totaltimer;
	}

	#region States
	public override void Update()
	{
		base.Update();

		if (isShowing && hasFinishedShowing && f_timer > 0 && b_timer && UIController.Instance.CanClick())
		{
			f_timer -= Time.deltaTime;
			// The slider shows the remaining fraction: 2.5 of 5 seconds gives 0.5. Once f_timer
			// reaches zero the guard fails, so a_cancel fires once per show.
			sld_timer.value = (float)f_timer / f_totaltimer;
			if (f_timer <= 0)
			{
				Utils.Callback(a_cancel);
			}
		}
	}
	#endregion
	#endregion
}
