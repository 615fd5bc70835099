/*
 * Drives the multiplayer character skin screen. It shows the chosen character's image, icon, name
 * and level, builds one MPComponent_Skin_Btn per skin in a grid, and turns on exactly one action
 * panel: get another app, unlock, refill energy, or continue. Init must run first, since it stores
 * the mode, character ID and skin ID that later methods read. Skin buttons report back through
 * closures into SkinSelected, SkinBuy and SkinAD, while the public callbacks rebuild parts of the
 * view after an unlock, ad or refill. LateUpdate polls each frame while showing for the back key,
 * energy hearts, sale countdown and tutorial timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ixnonia;

public class MPComponent_Skin : GenericMenuViewComponent{
	[Header("Character Icon")]
	[Space(20f)]
	public UITexture tex_char_icon;

	public GameObject go_char_lv;
	public UISlider sld_char_exp;
	public UILabel lbl_char_lv;

	[Header("Character Name")]
	[Space(20f)]
	public UILabel lbl_char;

	[Header("Character Image")]
	public UITexture tex_char;

	[Header("Button Panel")]
	[Space(20f)]
	public MPComponent_Skin_Btn prefab_char_btn;
	public UIGrid grid_char_btn;
	public UIPanel panel_char_btn;
	/// <summary>
	/// Buttons built by InitPanel, in skin-list order; RefreshPanel and UnlockedSkin find entries
	/// here by s_sID.
	/// </summary>
	private List<MPComponent_Skin_Btn> m_btns = new List<MPComponent_Skin_Btn>();

	[Header("Character: Locked")]
	[Space(20f)]
	public GameObject go_char_unlock;
	public GenericMenuViewBtn btn_char_unlock;

	[Space(5f)]
	public GameObject go_char_unlock_IAP;
	public UILabel lbl_char_unlock_IAP;
	[Space(5f)]
	public GameObject go_char_unlock_coin;
	public UILabel lbl_char_unlock_coin;
	[Space(5f)]
	public GameObject go_char_unlock_mpCoin;
	public UILabel lbl_char_unlock_mpCoin;

	[Space(5f)]
	public GameObject go_char_unlock_sale;
	public UILabel lbl_char_unlock_sale;
	public UILabel lbl_char_unlock_sale_time;
	/// <summary>
	/// Set only in the unlock branch of InitBtns, and null there unless the price has a discount;
	/// LateUpdate uses it to drive the sale countdown label.
	/// </summary>
	private SaleData sale_char_unlock;

	[Header("Character: Need Refil Energy")]
	[Space(20f)]
	public GameObject go_char_energy;
	public GenericMenuViewBtn btn_char_energy_refill;

	[Header("Character: Energy Left")]
	[Space(20f)]
	public GameObject go_char_energy_left;
	public List<UISprite> l_char_energy_left;
	public UILabel lbl_char_energy_left;

	[Header("Character: Choose Different")]
	[Space(20f)]
	public GameObject go_char_app;
	public GenericMenuViewBtn btn_char_app;
	public UITexture tex_char_app;

	[Header("Character: Have Enough Energy")]
	[Space(20f)]
	public GameObject go_next;
	public GenericMenuViewBtn btn_next;
	public UILabel lbl_next;

	[Header("Back Button")]
	[Space(20f)]
	public GenericMenuViewBtn btn_back;

	[Header("Effect")]
	[Space(20f)]
	public ParticleSystem ps_unlock_char;
	public ParticleSystem ps_unlock_skin;
	public List<ParticleSystem> ps_refill;

	[Header("Tutorial")]
	[Space(20f)]
	public UITweenerAnimation twn_tut;
	public GenericMenuViewBtn btn_tut;
	public Camera cam_tut;

	//MP
	private string m_cID, m_sID;
	private MPType m_type;
	/// <summary>
	/// Stays false during the first showing pass of LateUpdate, so the hearts get their initial
	/// sprites without firing refill particles.
	/// </summary>
	private bool b_initPS;
	/// <summary>
	/// Tutorial step: 0 means no tutorial is in progress, 1 means the first tutorial page is
	/// showing.
	/// </summary>
	private int i_tut;
	/// <summary>
	/// Seconds since the tutorial page appeared; Tutorial_Click ignores taps until this reaches 1.
	/// </summary>
	private float f_tut;

	public MPComponent_Skin(){
	}

	/// <summary>
	/// Re-reads the localized character name when called while the view is showing.
	/// </summary>
	private void OnLocalize(){
		if (isShowing){
			lbl_char.text = ResourceController.Instance.GetCharName(m_cID,m_sID);
		}
	}

	/// <summary>
	/// Fields are set before the Init calls because RefreshPanel compares buttons against m_sID and
	/// InitBtns reads m_type. The tutorial overlay is hidden and its step reset on every Init.
	/// </summary>
	public void Init(MPType _type, string _cID, string _sID){
		m_cID = _cID;
		m_sID = _sID;
		m_type = _type;

		InitImage(_cID, _sID);
		InitPanel(_cID, _sID);
		InitBtns(_cID);

		twn_tut.gameObject.SetActive(false);
		i_tut = 0;
	}

	/// <summary>
	/// Fills the portrait, icon and name for the given skin; unowned characters hide the level
	/// block and zero the experience bar.
	/// </summary>
	private void InitImage(string _cID, string _skinID){
		tex_char.mainTexture = ResourceController.Instance.GetCharSkinImage(_cID, _skinID);
		tex_char.MakePixelPerfect();

		tex_char_icon.mainTexture = ResourceController.Instance.GetCharIcon(_cID, _skinID);
		tex_char_icon.MakePixelPerfect();

		lbl_char.text = ResourceController.Instance.GetCharName(_cID,_skinID);

		//Level and Exp
		if (!GameUtils.IsCharOwned(_cID)){
			Utils.SetActive(go_char_lv, false);
			sld_char_exp.value = 0f;
		}
		else{
			CharData charData = PlayerData.Instance.GetCharData(_cID);
			Utils.SetActive(go_char_lv, true);
			lbl_char_lv.text = charData.i_lvl.ToString();
			// At max level the bar is full; otherwise it is experience over the amount needed for
			// the next level, e.g. 50 of 200 gives 0.25.
			sld_char_exp.value = (charData.i_lvl == GameSettings.Instance.GetCharMaxLvl() ? 1f : charData.f_exp/ GameSettings.Instance.GetCharExpForLvlUp(_cID, charData.i_lvl));
		}
	}
		
	/// <summary>
	/// Rebuilds the skin grid from scratch: the list is cleared and old children destroyed, then
	/// one button is instantiated from the hidden prefab per skin in the character's skin list.
	/// Each closure captures its own loop skin ID, so each button calls back with its own skin.
	/// </summary>
	private void InitPanel(string _cID, string _skinID){
		m_btns.Clear ();
		prefab_char_btn.gameObject.SetActive (false);
		NGUITools.DestroyChildren(grid_char_btn.transform);

		List<string> l_skins = GameSettings.Instance.GetCharSkinList (_cID);

		foreach (string _sID in l_skins) {
			MPComponent_Skin_Btn skinBtn = Utils.InstantiateTo <MPComponent_Skin_Btn>(grid_char_btn.transform, prefab_char_btn);
			skinBtn.Init (_cID, _sID, _sID == _skinID,
				() => { SkinSelected (_cID, _sID); },
				() => { SkinBuy (_cID, _sID); },
				() => { SkinAD (_cID, _sID); });

			m_btns.Add (skinBtn);
		}
		// Asks the grid to lay out the newly added children.
		grid_char_btn.repositionNow = true;

		RefreshPanel ();
	}

	/// <summary>
	/// Marks only the button whose ID equals m_sID as selected; each Refresh also redraws that
	/// button's buy and sale overlays.
	/// </summary>
	private void RefreshPanel(){
		for (int i = 0; i < m_btns.Count; i++) {
			m_btns [i].Refresh (m_sID == m_btns [i].s_sID);
		}
	}

	/// <summary>
	/// Hides all four action panels, then shows one: another game's app when the character is
	/// locked to a different game ID, the unlock panel when it is not owned, the refill panel when
	/// joining with no energy left, otherwise the continue button. Back and tutorial buttons are
	/// wired in every case.
	/// </summary>
	private void InitBtns(string _cID){
		go_char_unlock.SetActive (false);
		go_char_energy.SetActive (false);
		go_char_app.SetActive (false);
		go_next.SetActive (false);

		if (GameSettings.Instance.IsCharLockedByGameID (_cID, GameUtils.GameID ())) {
			//Other Apps
			go_char_app.SetActive (true);

			btn_char_app.s_sfx = "mp_confirm_btn";
			btn_char_app.SetCallback (() => {
				UIController_MP.Instance.Skin_GoToAppStore();
			});

			tex_char_app.mainTexture = ResourceController.Instance.GetGameIcon(GameSettings.Instance.GetGameIDOfChar(_cID));
		}
		else if (!GameUtils.IsCharOwned (_cID)) {
			//Unlock
			go_char_unlock.SetActive(true);

			btn_char_unlock.s_sfx = "mp_confirm_btn";
			btn_char_unlock.SetCallback (() => {
				UIController_MP.Instance.Skin_UnlockChar(_cID);
			});

			PriceData price = PriceController.Instance.GetCharUnlockPrice (_cID);

			go_char_unlock_IAP.SetActive (false);
			go_char_unlock_coin.SetActive (false);
			go_char_unlock_mpCoin.SetActive (false);
			go_char_unlock_sale.SetActive (false);

			// Only the block matching the price type is shown; any other type leaves all three
			// price blocks hidden.
			if (price.type == PriceType.IAP) {
				go_char_unlock_IAP.SetActive (true);
				lbl_char_unlock_IAP.text = GameUtils.GetIAPProduct (price).metadata.localizedPriceString;
			} else if (price.type == PriceType.Coin) {
				go_char_unlock_coin.SetActive (true);
				lbl_char_unlock_coin.text = price.i_coin.ToString ();
			} else if (price.type == PriceType.MPCoin) {
				go_char_unlock_mpCoin.SetActive (true);
				lbl_char_unlock_mpCoin.text = price.i_mpCoin.ToString ();
			}

			//Sale
			sale_char_unlock = null;
			if (price.b_discount) {
				go_char_unlock_sale.SetActive (true);
				lbl_char_unlock_sale.text = string.Format ("-{0}%", price.f_discount_off_percent);

				//Update Time
				sale_char_unlock = PriceController.Instance.GetSaleData(_cID + "_buy");
			}
		}
		else {
			//Energy
			if (m_type == MPType.Join && PlayerData.Instance.GetCharData (_cID).i_energyLeft <= 0) {
				//Refil
				go_char_energy.SetActive (true);

				btn_char_energy_refill.s_sfx = "mp_confirm_btn";
				btn_char_energy_refill.SetCallback (() => {
					UIController_MP.Instance.Skin_RefillEnergy(_cID);
				});
			}
			else {
				//Next
				go_next.SetActive (true);
				lbl_next.text = (m_type == MPType.Host ? "Host" : "Go");

				btn_next.s_sfx = "mp_confirm_btn";
				// Continue goes through Tutorial_Start, which shows the tutorial once before
				// moving to the lobby.
				btn_next.SetCallback (Tutorial_Start);
			}
		}

		//Back
		btn_back.s_sfx = "mp_reject_btn";
		btn_back.SetCallback (UIController.Instance.Back_Simu);
		
		//Tutorial
		btn_tut.s_sfx = "mp_confirm_btn";
		btn_tut.SetCallback (Tutorial_Click);
	}

	/// <summary>
	/// Swaps the shown skin, moves the selected mark, tells UIController_MP, then plays the change
	/// animation.
	/// </summary>
	private void SkinSelected(string _cID, string _sID, bool _animate = true){
		m_sID = _sID;
		InitImage (m_cID, m_sID);
		RefreshPanel ();

		UIController_MP.Instance.Skin_SelectSkin (_sID);

		anim.Play ("changeChar", true, true);
	}

	private void SkinBuy(string _cID, string _sID){
		UIController_MP.Instance.Skin_Buy (_sID, false);
	}

	private void SkinAD(string _cID, string _sID){
		UIController_MP.Instance.Skin_AD (_sID, false);
	}

	/***********************/
	//Callback
	public void UnlockedSkin(string _cID, string _sID){
		AudioSet.playSFX ("unlock_skin");

		//Update
		m_sID = _sID;
		InitImage (m_cID, m_sID);
		RefreshPanel ();
		anim.Play ("unlockSkin", true, true);

		MPComponent_Skin_Btn skinBtn = m_btns.Find (__x => __x.s_sID == _sID);
		skinBtn.UnlockedSkin (); //Refresh individually

		//Play effect
		if (ps_unlock_skin != null){
			ps_unlock_skin.Play ();
		}
	}

	public void WatchedAd(){
		RefreshPanel ();
	}

	/// <summary>
	/// After the character is unlocked, InitBtns rebuilds the action panels for the owned state,
	/// and the default skin is selected if a different one was showing.
	/// </summary>
	public void UnlockedChar(){
		AudioSet.playSFX ("unlock_char");
		RefreshPanel ();
		InitBtns (m_cID);
		anim.Play ("unlockSkin", true, true);

		//Play effect
		if (ps_unlock_char != null){
			ps_unlock_char.Play ();
		}

		//Select the default skin
		if (m_sID != GameUtils.DefaultSkin (m_cID)) {
			SkinSelected (m_cID, GameUtils.DefaultSkin (m_cID), false);
		}
	}

	public void CharRefilledEnergyByAd(){
		AudioSet.playSFX ("mp_refill");

		//Refresh
		InitBtns (m_cID);
	}

	/// <summary>
	/// Same refresh as CharRefilledEnergyByAd plus the first three refill particle systems, so
	/// ps_refill needs at least three entries.
	/// </summary>
	public void CharRefilledEnergyByAd_Test(){
		AudioSet.playSFX ("mp_refill");

		//Refresh
		InitBtns (m_cID);

		//Play Refill VFX
		for (int i = 0; i < 3; i++){
			ps_refill[i].Play (true);
		}
	}

	/// <summary>
	/// Shows the tutorial only while the PlayerPrefs key is absent; otherwise goes straight to the
	/// lobby with the current skin.
	/// </summary>
	public void Tutorial_Start(){
		if (!PlayerPrefs.HasKey ("tut_mp_skin_done")) {
			twn_tut.gameObject.SetActive (true);
			twn_tut.Play ("Tutorial_1", true, true);

			i_tut = 1;
			f_tut = 0f;
		} else {
			UIController_MP.Instance.Skin_ToLobby(m_sID);
		}
	}

	/// <summary>
	/// Clicks within the first second of a tutorial page are ignored. On step 1 the done key is
	/// saved first, then the end animation plays and the lobby opens when it completes; the step is
	/// reset at once so further clicks do nothing.
	/// </summary>
	public void Tutorial_Click(){
		if (f_tut < 1f) {
			return;
		}

		if (i_tut == 1){
			PlayerPrefs.SetInt ("tut_mp_skin_done", 1);

			DOTween.Sequence ()
				.Append(twn_tut.DOPlayTweenAnimation ("Tutorial_End"))
				.AppendCallback (() => {
					twn_tut.gameObject.SetActive (false);
					UIController_MP.Instance.Skin_ToLobby (m_sID);
				});

			f_tut = 0f;
			i_tut = 0;
		}
	}
		
	/***********************/
	protected override void OnBeginShowStartTweens (){
		base.OnBeginShowStartTweens ();

		// The skin panel's scroll position is reset one frame after the show tweens start.
		StartCoroutine (Utils.ResetScrollNextFrame(panel_char_btn));
	}

	void LateUpdate(){
		if (isShowing) {
			//Mouse / Keyboad
			if (UIController.Instance.LateUpdate_BackBtn (UIView.MP_Skin)) {
				UIController.Instance.Back_Simu ();
			}

			//Energy Left
			if (GameUtils.IsCharOwned (m_cID)) {
				Utils.SetActive (go_char_energy_left, true);
				CharData charData = PlayerData.Instance.GetCharData (m_cID);

				//Hearts
				if (charData.i_energyLeft == GameSettings.Instance.GetMaxCharEnergy ()) {
					Utils.SetActive (lbl_char_energy_left.gameObject, false);
				} else {
					Utils.SetActive (lbl_char_energy_left.gameObject, true);
					// Seconds until the next energy refresh, clamped to zero once that time has
					// passed.
					float _refreshSec = Mathf.Clamp ((float)(charData.d_energyRefresh - TimeController.Instance.d_currentTime), 0f, float.MaxValue);
					lbl_char_energy_left.text = Utils.SecondsToString (_refreshSec);
				}

				//Refill in Skin Page
				for (int i = 0; i < GameSettings.Instance.GetMaxCharEnergy (); i++) {
					if (charData.i_energyLeft >= i + 1) {
						// A heart going from empty to full plays its refill effect, but not on the
						// first pass while b_initPS is still false.
						if (l_char_energy_left[i].spriteName == "icon_heart_empty" && b_initPS){
							ps_refill [i].Play (true);
						}
						l_char_energy_left [i].spriteName = "icon_heart_full";
					} else {
						l_char_energy_left [i].spriteName = "icon_heart_empty";
					}
				}

				//Init PS
				if (!b_initPS){
					b_initPS = true;
				}
			} else {
				Utils.SetActive (go_char_energy_left, false);
			}

			//Sale
			if (sale_char_unlock == null) {
				lbl_char_unlock_sale_time.Enable (false);
			} else {
				// Over 24 hours shows whole days (90000 s gives 1d), otherwise whole hours (3700 s
				// gives 1hr), otherwise minutes (1800 s gives 30m). The sale block is hidden once
				// PriceController no longer reports the sale.
				TimeSpan _ts = TimeSpan.FromSeconds (sale_char_unlock.d_endTime - TimeController.Instance.d_currentTime);
				if (_ts.TotalHours > 24){
					lbl_char_unlock_sale_time.Enable (true);
					lbl_char_unlock_sale_time.text = string.Format ("{0}d", (int)_ts.TotalDays);
				}
				else if (_ts.Hours > 0){
					lbl_char_unlock_sale_time.Enable (true);
					lbl_char_unlock_sale_time.text = string.Format ("{0}hr", _ts.Hours);
				}
				else{
					lbl_char_unlock_sale_time.Enable (true);
					lbl_char_unlock_sale_time.text = string.Format ("{0}m", _ts.Minutes);
				}
				Utils.SetActive (go_char_unlock_sale, PriceController.Instance.IsOnSale(sale_char_unlock.ID));
			}

			//Tut
			if (i_tut > 0) {
				// Accumulates time so Tutorial_Click can enforce its one-second delay.
				f_tut += Time.deltaTime;
			}
		}
	}

	/***********************/
	//Debug
	[ContextMenu("Test Unlock Skin VFX")]
	private void d_unlockedSkin(){
		UnlockedSkin (m_cID, m_sID);
	}

	[ContextMenu("Test Refill VFX")]
	private void d_refill(){
		// This hook runs the refresh without particles; CharRefilledEnergyByAd_Test is the variant
		// that plays them.
		CharRefilledEnergyByAd ();
	}

	[ContextMenu("Test Unlock Char VFX")]
	private void d_unlockedChar(){
		UnlockedChar ();
	}
}
