/*
 * Top bar of the menu that shows or hides its buttons according to the current UI view, and
 * advertises one discounted locked theme. Static events registered in addListeners send view
 * changes to UpdatedView. UpdatedView may replay the "start" animation, then calls _UpdateView,
 * which sets the mode flags b_sp, b_mp and b_mpMenu, the button visibility and the theme sale
 * banner. UpdateThemeSale picks the banner's theme. Update counts down its time left and refreshes
 * the banner when the sale expires, when a new sale appears, or while its store product is still
 * pending.
 */
using CN_PB;
using UnityEngine;
using System;

using DG.Tweening;
using Ixnonia;

public class TopComponent : GenericMenuViewComponent {

	[Space(20)]
	public GameObject go_gallery;
	public GenericMenuViewBtn btn_gallery;

	public GameObject go_new_building;
	public GameObject ps_new_building;

	public GameObject go_settings;
	public GenericMenuViewBtn btn_settings;

	public GameObject go_home;
	public GenericMenuViewBtn btn_home;

	public GameObject go_daily;
	public GenericMenuViewBtn btn_daily;

	public GameObject go_ach;
	public GameObject go_ach_notif;
	public GenericMenuViewBtn btn_ach;

	public GameObject ps_ach;

	public GameObject go_theme;
	public GenericMenuViewBtn btn_theme;

	public GameObject go_themeSale;
	public UISprite spr_themeSale;
	public GenericMenuViewBtn btn_themeSale;
	public UILabel lbl_themeSale_price;
	public UILabel lbl_themeSale_timeLeft;

	public GameObject go_gift;
	public GenericMenuViewBtn btn_gift;

	public GameObject go_shop;
	public GenericMenuViewBtn btn_shop;

	public UIGrid grid_top;

	/// <summary>
	/// Previous view, used to choose between playing and instantly finishing the DiscountInGame and
	/// DiscountOutGame animations. Its starting value is neither Start nor Game.
	/// </summary>
	UIView lastView = UIView.Achievement;

	/// <summary>
	/// Mode flags set by _UpdateView: b_sp for Start and Game, b_mp for Game_mp and
	/// MP_Result_Place, and b_mpMenu for MP_Main, MP_Char and MP_Skin. All three are false for any
	/// other view.
	/// </summary>
	bool b_sp = false;
	bool b_mp = false;
	bool b_mpMenu = false;

	/// <summary>
	/// b_pendingIAP is set when the chosen sale theme's store product is missing, and Update then
	/// retries UpdateThemeSale each frame. sale_update holds the shown theme's discount info, or
	/// null when no banner is shown.
	/// </summary>
	bool b_pendingIAP = false;
	ThemeDiscountInfo sale_update;

	//----------------------------------------------

	protected override void OnBeginShow () {
		base.OnBeginShow();

		btn_gallery.SetCallback(() => { UIController.Instance.AddViewOnTop(UIView.Gallery, false, false); });

		btn_settings.SetCallback(() => { UIController.Instance.AddViewOnTop(UIView.Settings, false, false); });

		go_new_building.SetActive(PlayerData.AnyUnseenBuilding(ThemeController.Instance.s_theme));

		btn_daily.SetCallback(() => { UIController.Instance.DailyReward(); });
		// Initial daily reward visibility. Update recomputes it every frame with b_sp and
		// b_playedOnce added.
		if (!DailyRewardController.Instance.b_cachedDailyReward || GameController.Instance.b_tutorial) {
			go_daily.SetActive(false);
		} else if (DailyRewardController.Instance.b_cachedDailyReward && !GameController.Instance.b_tutorial) {
			go_daily.SetActive(true);
		}

		btn_ach.SetCallback(() => { UIController.Instance.Achievement(); });

		btn_theme.SetCallback(() => { UIController.Instance.Title_Theme(); });

		btn_themeSale.SetCallback(() => { UIController.Instance.Title_Theme(); });

		// The null checks let the bar work where the gift or shop objects are not assigned. Their
		// buttons are wired only when the object exists.
		if (go_gift != null) { go_gift.SetActive(true); }

		if (go_shop != null) { go_shop.SetActive(true); }

		if (go_gift != null) {
			btn_gift.SetCallback(	() => { 
				ASCSDKBridge.Instance.GiftCode("0", UIController.Instance.Gift_Code_Done); 
			});
		}

		if (go_shop != null) {
			btn_shop.SetCallback(() => { UIController.Instance.AddViewOnTop(UIView.IAP, false, false); });
		}
	}

	//----------------------------------------------

	public override void addListeners () {
		base.addListeners();
		// Each subscription is mirrored in removeListeners, so the static events stop calling this
		// component once it is removed.
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView += UpdatedView;
		GameController.OnInitFromProgress += InitFromProgress;
		PlayerData.OnNewHighestLevel += NewHighestLevel;
		AchievementController.OnCompletedAchievement += NewAchievement;
		TimeController.OnRefreshed += RefreshedTime;
	}
	public override void removeListeners () {
		base.removeListeners();
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnUpdatedView -= UpdatedView;
		GameController.OnInitFromProgress -= InitFromProgress;
		PlayerData.OnNewHighestLevel -= NewHighestLevel;
		AchievementController.OnCompletedAchievement -= NewAchievement;
		TimeController.OnRefreshed -= RefreshedTime;
	}

	void NewHighestLevel () {
		Ixnonia.Utils.PlayPS(ps_new_building);
	}

	void NewAchievement (string _s) {
		Ixnonia.Utils.PlayPS(ps_ach);
	}

	/// <summary>
	/// The intro sequence runs only when the bar is showing, is part of the current view, and the
	/// new view enters a mode group that was not already active, for example moving from Game to
	/// Game_mp. Otherwise the buttons update immediately.
	/// </summary>
	void UpdatedView (UIView _view) {
		bool b = false;

		if (UIController.Instance.viewController.getExistingShowingComponentsOfCurrentView().Contains("Top") && this.isShowing) {
			if (UIController.Instance.currentViewEnum == UIView.Game_mp || UIController.Instance.currentViewEnum == UIView.MP_Result_Place) {
				if (!b_mp) {
					b = true;
				}
			} else if (UIController.Instance.currentViewEnum == UIView.Start) {
				if (!b_sp) {
					b = true;
				}
			} else if (UIController.Instance.currentViewEnum == UIView.MP_Main || UIController.Instance.currentViewEnum == UIView.MP_Char || UIController.Instance.currentViewEnum == UIView.MP_Skin) {
				if (!b_mpMenu) {
					b = true;
				}
			}
		}

		if (b) {
			// Tagged "top". The "start" animation runs first through DOTweenUtil, then the view is
			// applied and "start" plays again.
			DOTween.Sequence()
				.SetId("top")
				.Append(DOTweenUtil.DOPlayTweenAnimation(anim, "start", false, true, false))
				.AppendCallback(() => {
					_UpdateView(_view);

					anim.Play("start", true, true);
				});
		} else {
			_UpdateView(_view);
		}
	}

	/// <summary>
	/// Flags are cleared and set again on every call. Entering Game from Start plays DiscountInGame
	/// and shows home, while entering Game from another view finishes that animation instantly.
	/// DiscountOutGame works the same way for Start after Game.
	/// </summary>
	void _UpdateView (UIView _view) {
		if (UIController.Instance.viewController.getExistingShowingComponentsOfCurrentView().Contains("Top")) {
			b_sp = false;
			b_mpMenu = false;
			b_mp = false;
			if (UIController.Instance.currentViewEnum == UIView.Game_mp || UIController.Instance.currentViewEnum == UIView.MP_Result_Place) {
				b_mp = true;
			} else if (UIController.Instance.currentViewEnum == UIView.Game) {
				b_sp = true;
				if (lastView == UIView.Start) {
					anim.Play("DiscountInGame", true, true);
					go_home.SetActive(true);
					grid_top.repositionNow = true;
				} else {
					anim.Finish("DiscountInGame", true);
				}
			} else if (UIController.Instance.currentViewEnum == UIView.Start) {
				b_sp = true;
				if (lastView == UIView.Game)
					anim.Play("DiscountOutGame", true, true);
				else
					anim.Finish("DiscountOutGame", true);
			} else if (UIController.Instance.currentViewEnum == UIView.MP_Main || UIController.Instance.currentViewEnum == UIView.MP_Char || UIController.Instance.currentViewEnum == UIView.MP_Skin) {
				b_mpMenu = true;
			}

			// Home is shown in multiplayer games and in single player except on Start. Gallery and
			// theme buttons appear only in single player.
			Utils.SetActive(go_home, b_mp || (b_sp && UIController.Instance.currentViewEnum != UIView.Start));
			Utils.SetActive(go_gallery, b_sp);
			Utils.SetActive(go_theme, b_sp);
			Utils.SetActive(go_ach, b_sp || b_mpMenu);
			Utils.SetActive(go_settings, b_sp || b_mpMenu);

			UpdateThemeSale();
		}

		// lastView is recorded even when the bar is not part of the view.
		lastView = _view;
		grid_top.repositionNow = true;
	}

	/// <summary>
	/// Scans GameSettings.themes in order and stops at the first locked theme that has an IAP sale.
	/// If that theme's sale product is missing, it sets pending and shows nothing, without moving
	/// on to later themes. Only single player mode shows the banner.
	/// </summary>
	void UpdateThemeSale () {
		b_pendingIAP = false;
		sale_update = null;
		Utils.SetActive(go_themeSale, false);

		if (b_sp) {
			for (int i = 0; i < GameSettings.themes.Count; i++) {
				string s_theme = GameSettings.themes[i];
				if (!PlayerData.Instance.IsThemeUnlocked(s_theme) && PriceController.Instance.IsThemeOnSale_IAP(s_theme)) {
					if (!IAPController.GetInstance().hasStoreKitProductByID("theme_"+s_theme+"_sale")) {
						b_pendingIAP = true;
						break;
					}
					spr_themeSale.spriteName = "themeflag_"+s_theme.ToLower();
					lbl_themeSale_price.text = IAPController.GetInstance().getStoreKitProductByID("theme_"+s_theme+"_sale").metadata.localizedPriceString;
					Utils.SetActive(go_themeSale, true);
					sale_update = PriceController.Instance.GetThemeDiscountInfo_IAP(s_theme);
					break;
				}
			}
		}
	}

	/// <summary>
	/// When TimeController refreshes, sale state may have changed, so the banner is rebuilt while
	/// the bar is visible.
	/// </summary>
	void RefreshedTime () {
		if (isShowing) {
			UpdateThemeSale();
		}
	}

	void InitFromProgress (Progress _prog) {
		anim.Finish("DiscountInGame", true);
	}

	//----------------------------------------------

	public override void Update () {
		base.Update();

		if (!isShowing) { return; }

		// Overrides the visibility set in OnBeginShow. The daily button needs single player mode,
		// a cached reward and at least one finished play.
		Utils.SetActive(go_daily, b_sp && DailyRewardController.Instance.b_cachedDailyReward && PlayerData.Instance.b_playedOnce);
		Utils.SetActive(go_ach_notif, AchievementController.Instance.b_available);

		Utils.SetActive(go_new_building, PlayerData.AnyUnseenBuilding(ThemeController.Instance.s_theme));

		if (go_themeSale.activeInHierarchy) {
			if (sale_update != null) {
				// Formats days, hours or minutes the same way as the theme buttons, for example
				// 7200 s gives "・2 hr・".
				var diff = TimeSpan.FromSeconds(sale_update.d_to - TimeController.Instance.d_currentTime);
				if (diff.TotalHours > 24f) {
					Utils.Enable(lbl_themeSale_timeLeft, true);
					lbl_themeSale_timeLeft.text = string.Format("・{0} d・", (int)diff.TotalDays);
				} else if (diff.Hours > 0) {
					Utils.Enable(lbl_themeSale_timeLeft, true);
					lbl_themeSale_timeLeft.text = string.Format("・{0} hr・", diff.Hours);
				} else {
					Utils.Enable(lbl_themeSale_timeLeft, true);
					lbl_themeSale_timeLeft.text = string.Format("・{0} m・", diff.Minutes);
				}

				// Once the sale has passed, the whole view is rebuilt, which re-runs
				// UpdateThemeSale and hides or replaces the banner.
				if (diff.TotalSeconds < 0f) {
					_UpdateView(UIController.Instance.currentViewEnum);
				}
			}
		} else if (b_sp) {
			// No banner is showing, so a newly started sale on a locked theme is detected here and
			// the banner is built.
			for (int i = 0; i < GameSettings.themes.Count; i++) {
				string s_theme = GameSettings.themes[i];
				if (!PlayerData.Instance.IsThemeUnlocked(s_theme) && PriceController.Instance.IsThemeOnSale_IAP(s_theme)) {
					UpdateThemeSale();
					break;
				}
			}
		}

		if (b_pendingIAP) {
			UpdateThemeSale();
		}
	}

	//----------------------------------------------

	[ContextMenu("Debug")]
	void d_debug () {}
}
