/*
 * Drives the settings screen. Each time it is shown, OnBeginShow wires button and slider callbacks
 * that flip or set a stored preference, persist it with PlayerData.SaveAndWrite where the handler
 * calls it, and then call UpdateState. UpdateState redraws every toggle sprite, the sensitivity
 * slider and the quality label from the current stored values. The language button opens the
 * language sub-view on top. LateUpdate sends the hardware back button to UIController.Back while
 * the view is showing.
 */
using UnityEngine;

public class SettingsComponent : GenericMenuViewComponent {
	public GenericMenuViewBtn btn_bgm;
	public GenericMenuViewBtn btn_sfx;
	public GenericMenuViewBtn btn_notif;
	public GameObject go_gpgs;
	public GenericMenuViewBtn btn_gpgs;

	[Space(20)]
	public UISprite spr_bgm;
	public UISprite spr_sfx;
	public UISprite spr_notif;
	public UISprite spr_gpgs;

	public UISlider sld_sen;

	[Space(20)]
	public GenericMenuViewBtn btn_quality;
	public UILabel lbl_quality;

	[Space(20)]
	public GenericMenuViewBtn btn_lang;
	public UILabel lbl_lang;

	[Space(20)]
	public UILabel lbl_ver;

	[Space(20)]
	public GenericMenuViewBtn btn_close;

	[Space(20)]
	public GameObject go_restore;
	public GenericMenuViewBtn btn_restore;

	/// <summary>
	/// Frame number of the last accepted quality toggle. The quality handler ignores any further
	/// call in that same frame, so two callbacks in one frame cannot flip the setting and then flip
	/// it back.
	/// </summary>
	public int frame_quality;
	
	#region monobehaviour

	#endregion

	#region override
	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_close.SetCallback (UIController.Instance.Back);
		btn_bgm.SetCallback (() => 
		{
			AudioController.ToggleMusic ();
			PlayerData.SaveAndWrite ();
			UpdateState ();
		});
		btn_sfx.SetCallback (() => 
		{
			AudioController.ToggleSFX ();
			UpdateState ();
		});
		btn_notif.SetCallback (() => 
		{
			PlayerData.Instance.b_notif = !PlayerData.Instance.b_notif;
			PlayerData.SaveAndWrite ();
			UpdateState ();
			// A notification is registered only when the setting has just been turned on; turning
			// it off does nothing more here.
			if(PlayerData.Instance.b_notif)
				NotificationController.Instance.registerNotification ();
		});
		sld_sen.onChange = Ixnonia.Utils.GetCallback (() => 
		{
			// Slider position maps inversely to sensitivity: 0 gives 0.5, 1 gives 0.1, and 0.5
			// gives 0.3.
			float _f = Mathf.Lerp (0.5f, 0.1f, sld_sen.value);
			PlayerData.Instance.f_sen = _f;
			PlayerData.SaveAndWrite ();
			UpdateState ();
		});
		go_gpgs.gameObject.SetActive(false);

		btn_quality.SetCallback (() => 
		{
			if(frame_quality == Time.frameCount)
				return;
			frame_quality = Time.frameCount;
			AudioSet.playGenericSFX();
			PlayerData.Instance.b_quality = !PlayerData.Instance.b_quality;
			PlayerData.SaveAndWrite ();
			UpdateState ();
		});

		UpdateState ();
		btn_lang.SetCallback (() => 
		{
			UIController.Instance.AddViewOnTop (UIView.Settings_Language);
		});

		lbl_lang.text = Ixnonia.Utils.LangToLabel (Localization.language);
		lbl_ver.text = "v" + PlatformSettings.currentPlatform.version;

		go_restore.SetActive (true);
		btn_restore.SetCallback (UIController.Instance.Settings_Restore);
	}
	#endregion

	void LateUpdate()
	{
		if (!isShowing) 
			return;
		
		if (UIController.Instance == null)
			return;
		if(UIController.Instance.LateUpdate_BackBtn(UIView.Settings))
		{
			UIController.Instance.Back();
		}

	}

	public void UpdateState()
	{
		spr_bgm.spriteName = AudioController.IsMusicOn?"toggle_on":"toggle_off";
		spr_sfx.spriteName = AudioController.IsSoundOn?"toggle_on":"toggle_off";
		spr_notif.spriteName = PlayerData.Instance.b_notif?"toggle_on":"toggle_off";
		// Inverse of the slider handler's Lerp, so a stored sensitivity of 0.3 puts the slider
		// back at (0.5 - 0.3) / 0.4 = 0.5.
		sld_sen.value =  (0.5f - PlayerData.Instance.f_sen)/0.4f;
		spr_gpgs.spriteName = SocialController.Instance.b_authenicated?"toggle_on":"toggle_off";

		lbl_quality.text = PlayerData.Instance.b_quality?Localization.Get("high"):Localization.Get("normal");
	}

	/// <summary>
	/// Maps a language name to its flag sprite name; any name outside the nine listed cases returns
	/// null.
	/// </summary>
	public string GetLangSprName(string _lang)
	{
		switch(_lang)
		{
		case "english": return "language_eng"; 
		case "t.chinese": return "language_hk"; 
		case "s.chinese": return "language_ch"; 
		case "indonesian": return "language_ind"; 
		case "japanese": return "language_jpn"; 
		case "korean": return "language_kr"; 
		case "brazilian portuguese": return "language_brz"; 
		case "russian": return "language_ru";
		case "thai": return "language_thai";
		}
		return null;
	}

	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
