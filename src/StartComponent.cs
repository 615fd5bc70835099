/*
 * Runs the title screen, which has two panels: the title panel with single player, multiplayer and
 * utility buttons, and a single player panel with continue, new game and back. ShowCont swaps
 * between them with a DOTween sequence tagged "SP" that plays the closing animation, then the
 * opening one, then deactivates the panel left hidden. b_showingCont records which panel is
 * current and gates the button callbacks, the back key and hiding. OnBeginShow always resets to
 * the title panel.
 */
using UnityEngine;
using DG.Tweening;

public class StartComponent : GenericMenuViewComponent {

	#region
	[Space(20)]
	public GameObject go_title;

	public GenericMenuViewBtn btn_sp;
	public GenericMenuViewBtn btn_mp;

	[Space(20)]
	public GameObject go_sp;

	public GenericMenuViewBtn btn_sp_back;
	public GenericMenuViewBtn btn_sp_new;
	public GenericMenuViewBtn btn_sp_cont;

	[Space(20)]
	public GenericMenuViewBtn btn_tutorial;
	public GenericMenuViewBtn btn_leaderboard;
	public GenericMenuViewBtn btn_share;

	[Space(20)]
	public GenericMenuViewBtn btn_theme;

	[Space(20)]
	public UILabel lbl_ver;
	int i_coins;

	[Space(20)]
	public float f_nonGemAutoUpdateInterval;

	[Space(20)]
	public GameObject go_banner_placeholder;
	public GameObject go_warning;

	[Space(10)]
	public GameObject go_logo;
	public GameObject go_logo_cn;

	/// <summary>
	/// True while the single player panel is current. The title start button acts only when this is
	/// false; continue and new act only when it is true.
	/// </summary>
	public bool b_showingCont;

	public void ShowCont(bool _b)
	{
		b_showingCont = _b;

		go_sp.SetActive (true);
		go_title.SetActive (true);

		if(_b)
		{
			anim.Stop ("StartClose");
			anim.Stop ("TitleStartOpen");

			anim.Reset ("TitleStartClose", false);
			anim.Reset ("StartOpen", false);

			// Killing any running "SP" sequence first means an earlier swap's final callback
			// cannot run after this newer swap begins.
			DOTween.Kill ("SP", false);
			DOTween.Sequence ().SetId ("SP")
				.Append (DOTweenUtil.DOPlayTweenAnimation (anim, "TitleStartClose", true, true))
				.Append(DOTweenUtil.DOPlayTweenAnimation (anim, "StartOpen", true, true))
				.AppendCallback (() => 
				{
					go_title.SetActive (false);
				});
		}
		else
		{

			anim.Stop ("TitleStartClose");
			anim.Stop ("StartOpen");

			anim.Reset ("StartClose", false);
			anim.Reset ("TitleStartOpen", false);

			DOTween.Kill ("SP", false);
			DOTween.Sequence ().SetId ("SP")
				.Append (DOTweenUtil.DOPlayTweenAnimation (anim, "StartClose", true, true))
				.Append(DOTweenUtil.DOPlayTweenAnimation (anim, "TitleStartOpen", true, true))
				.AppendCallback (() => 
				{
					go_sp.SetActive (false);
				});
		}

	}

	#endregion

	#region override
	protected override void OnBeginShow ()
	{
		base.OnBeginShow ();
		btn_sp.SetCallback (() => 
		{
			if (!b_showingCont)
				UIController_Global.Instance.Title_Start ();
		});
		btn_mp.SetCallback (UIController_Global.Instance.Title_StartMP);
		btn_sp_cont.SetCallback (() => 
		{
			if(b_showingCont)
			UIController.Instance.Title_Continue ();
		});
		btn_sp_new.SetCallback (() => 
		{
			if(b_showingCont)
			UIController.Instance.Title_New ();
		});
		btn_sp_back.SetCallback (() => 
		{
			ShowCont(false);
		});

		i_coins = PlayerData.Instance.i_coins;
		btn_leaderboard.SetCallback (SocialController.Instance.ShowLeaderboard);
		btn_share.SetCallback (ShareController.Instance.ShareText);
		btn_tutorial.SetCallback (UIController.Instance.Title_Tutorial);
		lbl_ver.text = "v" + PlatformSettings.currentPlatform.version;
		btn_theme.SetCallback (UIController.Instance.Title_Theme);

		go_title.SetActive (true);
		go_sp.SetActive (false);
		b_showingCont = false;

		DOTween.Kill ("SP", false);
		anim.Stop ("TitleStartClose");
		anim.Play ("TitleStartOpen", true, true);
		Banner ();

		// Turning the warning off and then on makes its components run OnDisable and then OnEnable
		// each time the screen is shown.
		go_warning.SetActive (false);
		go_warning.SetActive (true);

		go_logo.SetActive (false);
		go_logo_cn.SetActive (true);

	}

	public override void Update ()
	{
		base.Update ();
	}

	protected override void OnBeginHide ()
	{
		base.OnBeginHide ();
		DOTween.Kill ("SP", false);
		// Hiding plays the close animation of whichever panel is current and deactivates the other
		// panel at once.
		if (b_showingCont) {
			go_title.SetActive (false);
			anim.Stop ("StartOpen");
			anim.Play ("StartClose", true, true);
		} else {
			go_sp.SetActive (false);
			anim.Stop ("TitleStartOpen");
			anim.Play ("TitleStartClose", true, true);
		}
		CancelInvoke ("Banner");
	}
	#endregion
	void LateUpdate()
	{
		if (!isShowing) 
			return;

		if(UIController.Instance.LateUpdate_BackBtn(UIView.Start))
		{
			// The back key quits from the title panel, but from the single player panel it returns
			// to the title.
			if (!b_showingCont)
				UIController.Instance.Quit ();
			else
				ShowCont (false);
		}

		// The enter key starts single player without the b_showingCont check that btn_sp uses.
		if (UIController.Instance.LateUpdate_EnterBtn (UIView.Start)) 
		{
			UIController_Global.Instance.Title_Start();
		}

		// The interval counts down once and is never refilled. After it reaches zero, i_coins
		// copies the player's coin count whenever the two differ.
		if (f_nonGemAutoUpdateInterval > 0)
			f_nonGemAutoUpdateInterval -= Time.deltaTime;
		if (f_nonGemAutoUpdateInterval <= 0 && i_coins != PlayerData.Instance.i_coins) 
		{
			i_coins = PlayerData.Instance.i_coins;
		}
	}

	void Banner()
	{
		// The placeholder is shown only while no banner is showing.
		Ixnonia.Utils.SetActive (go_banner_placeholder, !ASCSDKBridge.Instance.ShowingBanner ());
	}

	#region // add/remove
	public override void addListeners() 
	{
		base.addListeners();
	}
	
	public override void removeListeners() 
	{
		base.removeListeners();
	}
	#endregion

	[ContextMenu("Debug")]
	private void d_debug()
	{
	}
}
