/*
 * Acts as the scene-wide UI root, published as a static Instance. It keeps its camera hidden
 * except while the scene named loading is loaded, and each frame points every collected UIAnchor
 * at the camera currently handling input. Before entering multiplayer it checks connectivity and a
 * minimum app version, then switches the theme and hands off to UIController one frame later.
 * Theme, achievement and view listeners are added in Start and removed in OnDestroy.
 */
using Ixnonia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIController_Global : MonoBehaviour
{
	public UICamera cam;
	public Transform bannerAnchors;

	public GenericMenuViewController viewController;

	public StartComponent comp_start;
	public TopComponent comp_top;
	public AchievementComponent comp_ach;
	public SettingsComponent comp_setting;
	public ShopComponent comp_shop;
	public ThemeComponent comp_theme;
	public PopupPackageComponent comp_popup_bundle;
	public PopupGiftCodeComponent comp_gift_code;

	List<UIAnchor> l_anchors = null;

	public static UIController_Global Instance { get; private set; }

	public void Title_StartMP()
	{
		// nointernet
		if (!ConnectionTester.Instance.b_hasConnection)
		{
			// Without a connection, multiplayer entry stops here and shows a popup.
			AnalyticsController.LogEvent("game_mp_mode_no_internet");
			UIController.Instance.NewPopup(Localization.Get("no_internet"));
			return;
		}
		// min version
		if(!GameUtils.CheckVersion(PlatformSettings.currentPlatform.version, GameSettings.Instance.s_mp_min_ver_Android, GameSettings.Instance.s_mp_min_ver_iOS))
		{
			// When the version check fails, the OK choice opens this platform's store page and
			// cancel does nothing.
			AnalyticsController.LogEvent("game_mp_mode_ask_update");
			UIController.Instance.NewPopup(Localization.Get("require_update"), Localization.Get("OK"), Localization.Get("cancel"), () => { Singleton<AppstoreHandler>.Instance.openAppInStore(PlatformSettings.currentPlatform.platformID); }, null);
			return;
		}
		ThemeController.Instance.SwitchThemeByMode(true);
		// The coroutine calls UIController.Title_StartMP one frame after the theme switch above.
		StartCoroutine(_CO_Title_StartMP());
	}

	public IEnumerator _CO_Title_StartMP()
	{
		yield return null;
		UIController.Instance.Title_StartMP();
	}

	public void Title_Start()
	{
		ThemeController.Instance.SwitchThemeByMode(false);
		StartCoroutine(_CO_Title_Start());
	}

	public IEnumerator _CO_Title_Start()
	{
		yield return null;
		UIController.Instance.Title_Start();
	}

	#region Events

	public void addListeners()
	{
		// Each += here is paired with a -= in removeListeners; calling this twice without removing
		// in between would run each handler twice.
		ThemeController.OnFinishChangingTheme += _OnThemeChange;
		AchievementController.OnCompletedAchievement += _OnCompletedAchievement;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginShowView += _OnBeginShowView;
	}

	public void removeListeners()
	{
		ThemeController.OnFinishChangingTheme -= _OnThemeChange;
		AchievementController.OnCompletedAchievement -= _OnCompletedAchievement;
		GenericMenuViewControllerEnum<UIView, UIBtn>.OnBeginShowView -= _OnBeginShowView;
	}

	void _OnThemeChange()
	{
		AudioSet.playBGM("theme", false);
	}

	void _OnCompletedAchievement(string _s)
	{
		AudioSet.playSFX("achievement_done");
	}

	void _OnBeginShowView(UIView _v)
	{
		// Switches to the non-multiplayer theme whenever any view begins showing while the current
		// view is Start; the null check covers UIController not existing yet.
		if(UIController.Instance != null && UIController.Instance.currentViewEnum == UIView.Start)
		{
			ThemeController.Instance.SwitchThemeByMode(false);
		}
	}

	#endregion

	#region Init

	// Use this for initialization
	void Awake()
	{
		Instance = this;

		// The camera stays off until _OnSceneLoaded sees the loading scene.
		cam.enabled = false;
		cam.GetComponent<Camera>().enabled = false;

		viewController.tag = "Untagged";

		// Anchors under the camera and the banner root, including inactive ones, are gathered once
		// for Update to retarget.
		l_anchors = new List<UIAnchor>(cam.GetComponentsInChildren<UIAnchor>(true));
		l_anchors.AddRange(bannerAnchors.GetComponentsInChildren<UIAnchor>(true));

		// Event
		SceneManager.sceneLoaded += _OnSceneLoaded;
	}

	void _OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		// Enabled only when the scene named loading loads, and disabled on any other load.
		cam.GetComponent<Camera>().enabled = (arg0.name == "loading");
	}

	// Use this for initialization
	void Start ()
	{
		addListeners();

		ApplicationChrome.Apply();
		ASCSDKInterface.Instance.ShowBanner();
    }
	
	void OnDestroy()
	{
		removeListeners();
		// Unsubscribing from the static scene event stops it from calling into this destroyed
		// object.
		SceneManager.sceneLoaded -= _OnSceneLoaded;

		Instance = null;
	}

	// Update is called once per frame
	void Update()
	{
		if(UICamera.eventHandler != null)
		{
			for(int i = 0; i < l_anchors.Count; i++)
			{
				// Assigns only when the camera differs, so anchors are not rewritten every frame.
				if(l_anchors[i].uiCamera != UICamera.eventHandler.cachedCamera)
				{
					l_anchors[i].uiCamera = UICamera.eventHandler.cachedCamera;
				}
			}
		}
	}

	#endregion

	#region DEBUG

	[ContextMenu("Debug")]
	void d_debug()
	{
	}

	#endregion
}
