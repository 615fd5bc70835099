/*
 * Runs a debug and test UI as one MonoBehaviour that holds serializable page and popup classes,
 * with their scene objects assigned in the inspector. The controller publishes itself as a static
 * Instance. The nested pages are plain objects, so they reach sibling pages, and the controller as
 * a coroutine runner, through that Instance, which must be set before any page opens. A debug
 * button shows or hides the settings page and reruns its Init, which rebuilds the slider list and
 * binds the toggle buttons; the controller's Update drives that page only while it is shown. Most
 * pages share one pattern: Open activates a root object, sets a b_open flag and binds buttons to
 * game singletons, and Close hides the root again.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking.Match;
using Purchasing = UnityEngine.Purchasing;

public partial class DebugTestUIController : MonoBehaviour {

    #region Pages
    // Global
    public TileViewController view;
    [Space(20)]
    public MPPage p_mp;
    [Space(20)]
    public SettingsPage p_settings;
    [Space(20)]
    public FPSPage p_fps;
    [Space(20)]
    public PowerPage p_power;
    [Space(20)]
    public StartPage_MP p_start;
    [Space(20)]
    public ContinuePage p_continue;
    [Space(20)]
    public GameOverPage p_gameOver;
    [Space(20)]
    public GalleryPageGroup p_galleryGroup;
    [Space(20)]
    public ResultPage p_result;
    [Space(20)]
    public ShopPage p_shop;
    [Space(20)]
    public UfoPage p_ufo;
    [Space(20)]
    public WheelPage p_wheel;
    [Space(20)]
    public UIButtonColors btn_debug;
    /// <summary>
    /// True while the settings page is shown. The debug button flips it, and Update reads it to
    /// decide whether the settings page refreshes this frame.
    /// </summary>
    bool b_debugOpened;
    #endregion
    [Space(100)]
    public UIController ui;

    // Singleton
    public static DebugTestUIController Instance { get; private set; }

    #region Navigation
    /// <summary>
    /// Once addListeners has run, this receives the new state on every GameController state change;
    /// PowerPage.CloseConfirm also calls it with the current state.
    /// </summary>
    public void UpdateState(GameState _state)
    {
    }
    /// <summary>
    /// Called at the end of Awake. StartPage_MP.Close only clears its b_open flag, so the start
    /// page's root object keeps whatever active state it has in the scene.
    /// </summary>
    public void CloseAll()
    {
        p_start.Close();
    }
    #endregion

    #region Init / Update / Destory
    public void addListeners()
    {
        // The lambda ignores the first event argument and forwards only the second one, the new
        // state, to UpdateState.
        GameController.OnStateChange += (__x, __y) => UpdateState(__y);
    }
    public void removeListeners() { }

    /// <summary>
    /// Awake runs before any Start in the scene, so Instance is published and the settings page
    /// hidden before other objects can open pages through the singleton.
    /// </summary>
    void Awake() {
        Instance = this;

        // The settings page starts hidden to match b_debugOpened, which begins false.
        p_settings.parent.SetActive(false);

        // Each press flips visibility and calls Init again, on opening and on closing alike. Init
        // clears the slider grid first, so repeated presses rebuild the rows instead of adding
        // duplicates.
        btn_debug.SetCallback(() => {
            b_debugOpened = !b_debugOpened;
            p_settings.parent.SetActive(b_debugOpened);
            p_settings.Init(this);
        });
        CloseAll();
	}

	void Start () {
    }

    void OnEnable()
    {
        addListeners();
        // Instance is assigned here as well as in Awake, so it points at this object again after a
        // disable and re-enable.
        Instance = this;
    }

    void OnDisable()
    {
        removeListeners();
    }

    /// <summary>
    /// The settings page's per-frame work (the device info label and the tint preview) runs only
    /// while that page is visible.
    /// </summary>
    void Update () {
        if (b_debugOpened)
            p_settings.Update ();
    }
    #endregion

    /// <summary>
    /// Editor helper run from the inspector context menu. It attaches a GenericMenuViewBtn to the
    /// gallery detail's close button and passes the Gallery_Info view and Generic button type as
    /// their enum names. Each run adds another component to that button.
    /// </summary>
    [ContextMenu("Debug")]
    void d_debug()
    {
        List<GenericMenuViewBtn> l_btns = new List<GenericMenuViewBtn>();
        l_btns.Add(p_galleryGroup.detail.btn_close.gameObject.AddComponent<GenericMenuViewBtn>());
        // Applies the same three settings to every button collected in the list above.
        for (int i = 0; i < l_btns.Count; i++)
        {
            l_btns[i].belongMenuView = UIView.Gallery_Info.ToString();
            l_btns[i].menuViewController = ui.viewController;
            l_btns[i].menuViewBtnType = UIBtn.Generic.ToString();
        }
    }

    #region UI Page Classes
    [Serializable]
    public partial class MPPage
    {
        [Space(20)]
        public GameObject parent;
        public GameObject parent_lobby;

        public UILabel lbl_status;
        public UIButtonColors btn_join;
        public UIButtonColors btn_force_start;
        public UIButtonColors btn_quit;

        public bool b_hosting;

        /// <summary>
        /// Read by the MP buttons on both start pages to choose between Open and Close, so it must
        /// stay in step with the page's visibility.
        /// </summary>
        public bool b_open;
        /// <summary>
        /// Open and Close always switch the page root and the lobby panel together, so the two are
        /// never shown apart.
        /// </summary>
        public void Open()
        {
            b_open = true;
            parent.SetActive(true);
            parent_lobby.SetActive(true);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
            parent_lobby.SetActive(false);
        }

        /// <summary>
        /// ListMatches runs on the lobby's matchMaker straight after StartMatchMaker. The arguments
        /// ask for page 0 with up to 6 results, no name filter, private matches filtered out, and
        /// zero skill and domain values. The answer arrives later in OnMultiplayerMatchList.
        /// </summary>
        public void OnStartMultiplayer() {
            mptest_lobby.Instance.StartMatchMaker();
            mptest_lobby.Instance.matchMaker.ListMatches(0, 6, string.Empty, true, 0, 0, OnMultiplayerMatchList);
        }

        /// <summary>
        /// On success the label shows the number of matches, e.g. three matches give "Matches: 3".
        /// On failure it shows the info text from the response.
        /// </summary>
        void OnMultiplayerMatchList(bool _success, string _info, List<MatchInfoSnapshot> _matches) {
            lbl_status.text = _success ? "Matches: " + _matches.Count : _info;
        }

        public void Update() {
        }
    }
    [Serializable]
    public class StartPage_MP {
        public GameObject parent;
        public bool b_open;
        public UIButtonColors btn_mp;

        /// <summary>
        /// The MP button is bound again each time the page opens. It toggles the shared MP page
        /// according to that page's b_open flag.
        /// </summary>
        public void Open()
        {
            parent.SetActive(true);
            b_open = true;

            btn_mp.SetCallback(() =>
            {
                if (!DebugTestUIController.Instance.p_mp.b_open)
                    DebugTestUIController.Instance.p_mp.Open();
                else
                    DebugTestUIController.Instance.p_mp.Close();
            });
        }
        /// <summary>
        /// Only clears the flag. The root object stays active.
        /// </summary>
        public void Close()
        {
            b_open = false;
        }
    }
    [Serializable]
    public class StartPage
    {
        public GameObject parent;
        public bool b_open;
        public UIButtonColors btn_start;

        public UILabel lbl_coins;
        /// <summary>
        /// Last coin total seen from PlayerData. Update compares against it to detect a change and
        /// start the counter tween.
        /// </summary>
        int i_coins;
        public TweenLabel twn_coins;

        [Space(20)]
        public UIButtonColors btn_coins;
        public UIButtonColors btn_gallery;
        public UIButtonColors btn_ufo;

        [Space(20)]
        public UIButtonColors btn_mp;

        public UIButtonColors btn_music;

        public UIButtonColors btn_tutorial;

        public UIButtonColors btn_leaderboard;

        public UIButtonColors btn_share;

        [Space(20)]
        public UITweenerAnimation anim;

        /// <summary>
        /// Binds the start-page buttons to other pages and game singletons. It also sets the coin
        /// label to the current total without a tween, so the cached value matches and Update stays
        /// idle until the coins change.
        /// </summary>
        public void Open()
        {
            parent.SetActive(true);
            b_open = true;
            btn_start.SetCallback(() => GameController.Instance.Play(false));
            i_coins = PlayerData.Instance.i_coins;
            lbl_coins.text = PlayerData.Instance.i_coins.ToString();
            btn_coins.SetCallback(DebugTestUIController.Instance.p_shop.Open);
            btn_gallery.SetCallback(DebugTestUIController.Instance.p_galleryGroup.Open);
            btn_ufo.SetCallback(DebugTestUIController.Instance.p_ufo.Open);
            btn_leaderboard.SetCallback(SocialController.Instance.ShowLeaderboard);
            btn_share.SetCallback(ShareController.Instance.ShareText);
            btn_mp.SetCallback(() =>
            {
                if (!DebugTestUIController.Instance.p_mp.b_open)
                    DebugTestUIController.Instance.p_mp.Open();
                else
                    DebugTestUIController.Instance.p_mp.Close();
            });
            anim.Play("Start", true, true);
        }
        public void Close()
        {
            parent.SetActive(false);
            b_open = false;
        }

        /// <summary>
        /// Starts a tween from the number the label shows now to the new total. Example: the label
        /// reads 1200 and the coins become 1700, so the tween runs from 1200 to 1700. If the label
        /// does not parse as an integer, TryParse sets i to 0 and the tween starts from 0.
        /// </summary>
        public void Update()
        {
            if(i_coins != PlayerData.Instance.i_coins)
            {
                i_coins = PlayerData.Instance.i_coins;
                int i = 0;
                int.TryParse(lbl_coins.text, out i);
                twn_coins.from = i;
                twn_coins.to = i_coins;
                Ixnonia.Utils.ResetAndPlay(twn_coins, true);
            }
        }
    }
    [Serializable]
    public class SettingsPage
    {
        public GameObject parent;

        // dynamic settings
        public UIGrid grid;
        /// <summary>
        /// Template row. Init hides it, and each AddSettingsItem call clones it into the grid.
        /// </summary>
        public DebugUISliderItem item;
        public GameObject item_empty;
        public GameObject item_label;
        /// <summary>
        /// Rewritten in Update with screen and hardware details.
        /// </summary>
        public UILabel lbl_dimension;

        // tint
        [Space(20)]
        public UIGradientAnimation sky;
        /// <summary>
        /// If left unassigned, Init takes the bloom component from the object tagged GameCamera.
        /// </summary>
        public UnityStandardAssets.ImageEffects.BloomOptimized bloom;

        // option
        [Space(20)]
        public UIButtonColors btn_gameover_all;
        public UIButtonColors btn_gameover_ai;
        public UIButtonColors btn_gameover;
        public UIButtonColors btn_ufo;
        public UIButtonColors btn_ufo_AD;
        public UIButtonColors btn_yt;
        public UIButtonColors btn_navi;
        public UIButtonColors btn_status;
        public UIButtonColors btn_apply;
        public UIButtonColors btn_15;

        public UIButtonColors btn_merge_toggle;
        public UIButtonColors btn_merge_reset;

        public UILabel lbl_srv_dryrun;
        public UIButtonColors btn_srv_dryrun;
        public UIButtonColors btn_srv_reset;

        [Space(20)]
        public UILabel lbl_startup;

        [Space(20)]
        public GameObject go_sky;
        public UIButtonColors btn_sky;
        public UIButtonColors btn_sky_reset;
        public UIButtonColors btn_sky_last;
        public UIButtonColors btn_sky_next;
        public DebugUISliderItem sld_sky;
        public UIWidget wid_tint;
        public DebugUISliderItem sld_sky_r;
        public DebugUISliderItem sld_sky_g;
        public DebugUISliderItem sld_sky_b;

        [Space(20)]
        public DebugUISliderItem sld_bloom_thr;
        public DebugUISliderItem sld_bloom_int;
        public DebugUISliderItem sld_bloom_size;
        public DebugUISliderItem sld_bloom_it;

        /// <summary>
        /// Groups the toggle buttons, the objects they show or hide, and one flag per toggle. The
        /// flags live here rather than in Init, so they keep their values across repeated Init
        /// calls, and the label written after each binding shows the current state.
        /// </summary>
        [Serializable]
        public class SettingsOptBtns
        {
            public UIButtonColors btn_anim;
            public UIButtonColors btn_dot;
            public UIButtonColors btn_particle;
            [Space(5)]
            public UIButtonColors btn_sky;
            public UIButtonColors btn_score;
            public UIButtonColors btn_sfx;
            [Space(5)]
            public UIButtonColors btn_gem;
            public UIButtonColors btn_save;
            public UIButtonColors btn_timestep;
            [Space(5)]
            public UIButtonColors btn_input_ai;
            public UIButtonColors btn_input_random;
            public UIButtonColors btn_input_detect;
            [Space(5)]
            public UIButtonColors btn_UI;
            public UIButtonColors btn_tile;
            public UIButtonColors btn_banner;
            [Space(5)]
            public UIButtonColors btn_reset;
            public UIButtonColors btn_ufo;
            public UIButtonColors btn_gc;
            [Space(5)]
            public UIButtonColors btn_stat;

            [Space(20)]
            public GameObject go_anim;
            public GameObject go_dot;
            public List<GameObject> l_particle;
            public List<GameObject> l_sky;
            public GameObject go_sky_off;
            public List<GameObject> l_UI;
            public GameObject go_stat;

            /// <summary>
            /// For anim, dot, AI input, random input and stat, a true flag means on. For particle,
            /// sky, score, sfx, gem, save, input detection, UI, tile, banner and ufo, a true flag
            /// means that feature is turned off. Timestep and gc choose between two modes.
            /// </summary>
            [HideInInspector]
            public bool b_anim;
            [HideInInspector]
            public bool b_dot;
            [HideInInspector]
            public bool b_particle;
            [HideInInspector]
            public bool b_sky;
            [HideInInspector]
            public bool b_score;
            [HideInInspector]
            public bool b_sfx;
            [HideInInspector]
            public bool b_gem;
            [HideInInspector]
            public bool b_save;
            [HideInInspector]
            public bool b_timestep;
            [HideInInspector]
            public bool b_input_ai;
            [HideInInspector]
            public bool b_input_rand;
            [HideInInspector]
            public bool b_input_detect;
            [HideInInspector]
            public bool b_UI;
            [HideInInspector]
            public bool b_tile;
            [HideInInspector]
            public bool b_banner;
            [HideInInspector]
            public bool b_ufo;
            [HideInInspector]
            public bool b_gc;
            [HideInInspector]
            public bool b_stat;
        }
        [Space(50)]
        public SettingsOptBtns opts;
        /// <summary>
        /// Cached object tagged GlobalUI, looked up on the first press of the UI toggle.
        /// </summary>
        GameObject go_globalUI;

        /// <summary>
        /// Called on every debug-button press. It binds the option toggles, rebuilds the slider
        /// grid from scratch, binds the remaining action buttons and fills the startup label.
        /// Slider rows read and write settings through getter and setter lambdas. Setters that
        /// write DebugSettings call DebugSettings.Save, so each change persists at once; setters
        /// that write DebugOptions, the logger or the bloom component do not save.
        /// </summary>
        public void Init(DebugTestUIController controller)
        {
            // Every toggle has the same shape. The callback flips its flag, rewrites the button
            // label and applies the change, and the label line after the binding shows the state
            // at Init time.
            opts.btn_anim.SetCallback(() =>
            {
                opts.b_anim = !opts.b_anim;
                Ixnonia.Utils.SetActive(opts.go_anim, opts.b_anim);
                opts.btn_anim.GetComponentInChildren<UILabel>().text = "anim obj:\n" + (opts.b_anim ? "on" : "off");
            });
            opts.btn_anim.GetComponentInChildren<UILabel>().text = "anim obj:\n" + (opts.b_anim ? "on" : "off");
            opts.btn_dot.SetCallback(() =>
            {
                opts.b_dot = !opts.b_dot;
                Ixnonia.Utils.SetActive(opts.go_dot, opts.b_dot);
                opts.btn_dot.GetComponentInChildren<UILabel>().text = "dotween obj:\n" + (opts.b_dot ? "on" : "off");
            });
            opts.btn_dot.GetComponentInChildren<UILabel>().text = "dotween obj:\n" + (opts.b_dot ? "on" : "off");
            opts.btn_particle.SetCallback(() =>
            {
                opts.b_particle = !opts.b_particle;
                // Particle objects are active while the flag is false, so the first press turns
                // them off.
                opts.btn_particle.GetComponentInChildren<UILabel>().text = "particles:\n" + (opts.b_particle ? "off" : "on");
                for (int i = 0; i < opts.l_particle.Count; i++)
                    Ixnonia.Utils.SetActive(opts.l_particle[i], !opts.b_particle);
            });
            opts.btn_particle.GetComponentInChildren<UILabel>().text = "particles:\n" + (opts.b_particle ? "off" : "on");
            opts.btn_sky.SetCallback(() =>
            {
                opts.b_sky = !opts.b_sky;
                opts.btn_sky.GetComponentInChildren<UILabel>().text = "sky:\n" + (opts.b_sky ? "off" : "on");
                for (int i = 0; i < opts.l_sky.Count; i++)
                    Ixnonia.Utils.SetActive(opts.l_sky[i], !opts.b_sky);
                // After each press the sky objects and the sky-off object end up in opposite
                // active states.
                Ixnonia.Utils.SetActive(opts.go_sky_off, opts.b_sky);
            });
            opts.btn_sky.GetComponentInChildren<UILabel>().text = "sky:\n" + (opts.b_sky ? "off" : "on");
            opts.btn_score.SetCallback(() =>
            {
                opts.b_score = !opts.b_score;
                opts.btn_score.GetComponentInChildren<UILabel>().text = "score:\n" + (opts.b_score ? "off" : "on");
                // A true flag sets the score component's d_disable, which is why the label reads
                // off in that case.
                GameController.Instance.gc_score.d_disable = opts.b_score;
            });
            opts.btn_score.GetComponentInChildren<UILabel>().text = "score:\n" + (opts.b_score ? "off" : "on");
            opts.btn_sfx.SetCallback(() =>
            {
                opts.b_sfx = !opts.b_sfx;
                opts.btn_sfx.GetComponentInChildren<UILabel>().text = "sfx:\n" + (opts.b_sfx ? "off" : "on");
                AudioSet.d_disableSFX = opts.b_sfx;
            });
            opts.btn_sfx.GetComponentInChildren<UILabel>().text = "sfx:\n" + (opts.b_sfx ? "off" : "on");
            opts.btn_gem.SetCallback(() =>
            {
                opts.b_gem = !opts.b_gem;
                opts.btn_gem.GetComponentInChildren<UILabel>().text = "gem:\n" + (opts.b_gem ? "off" : "on");
                EffectsController.d_disableGem = opts.b_gem;
            });
            opts.btn_gem.GetComponentInChildren<UILabel>().text = "gem:\n" + (opts.b_gem ? "off" : "on");
            opts.btn_save.SetCallback(() =>
            {
                opts.b_save = !opts.b_save;
                opts.btn_save.GetComponentInChildren<UILabel>().text = "save:\n" + (opts.b_save ? "off" : "on");
                PlayerData.d_disableSave = opts.b_save;
                // One flag drives two places: PlayerData saving and the GC_Save component's
                // disable switch.
                GC.GC_Save.d_disable = opts.b_save;
            });
            opts.btn_save.GetComponentInChildren<UILabel>().text = "save:\n" + (opts.b_save ? "off" : "on");
            opts.btn_timestep.SetCallback(() =>
            {
                opts.b_timestep = !opts.b_timestep;
                opts.btn_timestep.GetComponentInChildren<UILabel>().text = "timestep:\n" + (opts.b_timestep ? "0.02" : "0.1");
                // True selects a 0.02 s physics step (50 steps per second); false selects 0.1 s
                // (10 steps per second).
                Time.fixedDeltaTime = (opts.b_timestep ? 0.02f : 0.1f);
            });
            opts.btn_timestep.GetComponentInChildren<UILabel>().text = "timestep:\n" + (opts.b_timestep ? "0.02" : "0.1");
            opts.btn_input_ai.SetCallback(() =>
            {
                opts.b_input_ai = !opts.b_input_ai;
                opts.btn_input_ai.GetComponentInChildren<UILabel>().text = "AI input:\n" + (opts.b_input_ai ? "on" : "off");
                InputController.d_autoInput_ai = opts.b_input_ai;
            });
            opts.btn_input_ai.GetComponentInChildren<UILabel>().text = "AI input:\n" + (opts.b_input_ai ? "on" : "off");
            opts.btn_input_random.SetCallback(() =>
            {
                opts.b_input_rand = !opts.b_input_rand;
                opts.btn_input_random.GetComponentInChildren<UILabel>().text = "Random input:\n" + (opts.b_input_rand ? "on" : "off");
                InputController.d_autoInput_random = opts.b_input_rand;
            });
            opts.btn_input_random.GetComponentInChildren<UILabel>().text = "Random input:\n" + (opts.b_input_rand ? "on" : "off");
            opts.btn_input_detect.SetCallback(() =>
            {
                opts.b_input_detect = !opts.b_input_detect;
                opts.btn_input_detect.GetComponentInChildren<UILabel>().text = "input detection:\n" + (opts.b_input_detect ? "off" : "on");
                InputController.d_disableDetection = opts.b_input_detect;
            });
            opts.btn_input_detect.GetComponentInChildren<UILabel>().text = "input detection:\n" + (opts.b_input_detect ? "off" : "on");
            opts.btn_UI.SetCallback(() => {
                opts.b_UI = !opts.b_UI;
                opts.btn_UI.GetComponentInChildren<UILabel>().text = "UI:\n" + (opts.b_UI ? "off" : "on");
                for (int i = 0; i < opts.l_UI.Count; i++)
                    Ixnonia.Utils.SetActive(opts.l_UI[i], !opts.b_UI);
                // FindGameObjectWithTag only finds active objects. The reference is therefore
                // taken while the object is still active and kept, because a lookup after it is
                // deactivated would not find it.
                if (go_globalUI == null)
                    go_globalUI = GameObject.FindGameObjectWithTag("GlobalUI");
                go_globalUI.SetActive(!opts.b_UI);
            });
            opts.btn_UI.GetComponentInChildren<UILabel>().text = "UI:\n" + (opts.b_UI ? "off" : "on");
            opts.btn_tile.SetCallback(() => {
                opts.b_tile = !opts.b_tile;
                opts.btn_tile.GetComponentInChildren<UILabel>().text = "Tile update:\n" + (opts.b_tile ? "off" : "on");
                TileView.d_disableUpdate = opts.b_tile;
            });
            opts.btn_tile.GetComponentInChildren<UILabel>().text = "Tile update:\n" + (opts.b_tile ? "off" : "on");
            opts.btn_banner.SetCallback(() => {
                opts.b_banner = !opts.b_banner;
                opts.btn_banner.GetComponentInChildren<UILabel>().text = "Ads:\n" + (opts.b_banner ? "off" : "on");
                // The banner is hidden whichever way the toggle goes, and the disable flag is set
                // only after that.
                AdsController.Instance.HideBanner();
                AdsController.d_disable = opts.b_banner;
            });
            opts.btn_banner.GetComponentInChildren<UILabel>().text = "Ads:\n" + (opts.b_banner ? "off" : "on");
            opts.btn_reset.SetCallback(() =>
            {
                // On the start screen the reset goes through Title_New. In any other state the
                // game itself is reset.
                if (GameController.Instance.m_state == GameState.Start)
                    UIController.Instance.Title_New();
                else
                    GameController.Instance.Reset(true);
            });
            opts.btn_ufo.SetCallback(() => {
                opts.b_ufo = !opts.b_ufo;
                opts.btn_ufo.GetComponentInChildren<UILabel>().text = "Ufo:\n" + (opts.b_ufo ? "off" : "on");
                UfoController.d_disable = opts.b_ufo;
            });
            opts.btn_ufo.GetComponentInChildren<UILabel>().text = "Ufo:\n" + (opts.b_ufo ? "off" : "on");
            opts.btn_gc.SetCallback(() => {
                opts.b_gc = !opts.b_gc;
                opts.btn_gc.GetComponentInChildren<UILabel>().text = "GC:\n" + (opts.b_gc ? "frequent" : "non-frequent");
                FrameRateController.d_frequentGCroutine = opts.b_gc;
            });
            opts.btn_gc.GetComponentInChildren<UILabel>().text = "GC:\n" + (opts.b_gc ? "frequent" : "non-frequent");
            opts.btn_stat.SetCallback(() => {
                opts.b_stat = !opts.b_stat;
                opts.btn_stat.GetComponentInChildren<UILabel>().text = "Stat:\n" + (opts.b_stat ? "on" : "off");
                Ixnonia.Utils.SetActive(opts.go_stat, opts.b_stat);
            });
            opts.btn_stat.GetComponentInChildren<UILabel>().text = "Stat:\n" + (opts.b_stat ? "on" : "off");

            // Seeds the editable tints from the sky's tile tints when none are stored or the
            // stored list is empty. Only r, g and b are copied from each colour.
            if (DebugSettings.Instance.tints == null || DebugSettings.Instance.tints.Count == 0)
            {
                DebugSettings.Instance.tints = new List<DebugSettings._Color>();
                DebugSettings.Instance.tints = sky.tints_tile.ConvertAll(__x => new DebugSettings._Color() { r = __x.r, g = __x.g, b = __x.b });
            }
            // Removes rows left by an earlier Init, so each call rebuilds the list instead of
            // appending to it.
            NGUITools.DestroyChildren(grid.transform);
            // The template stays hidden. Instantiate copies its inactive state, so AddSettingsItem
            // activates each clone itself.
            item.gameObject.SetActive(false);

            // sky settings
            go_sky.SetActive(DebugSettings.Instance.b_sky);
            // Flips the sky-panel flag in DebugSettings and shows or hides the panel to match.
            btn_sky.SetCallback(() =>
            {
                DebugSettings.Instance.b_sky = !DebugSettings.Instance.b_sky;
                go_sky.SetActive(DebugSettings.Instance.b_sky);
            });
            // Replaces edited tints with fresh copies of the sky defaults, pushes the current
            // cycle position and its colour into the four sliders, and saves. f_sky is left
            // unchanged, so its rounded value must still be a valid index into the new list.
            btn_sky_reset.SetCallback(() =>
            {
                DebugSettings.Instance.tints = sky.tints_tile.ConvertAll(__x => new DebugSettings._Color() { r = __x.r, g = __x.g, b = __x.b });
                sld_sky.UpdateExactValue(DebugSettings.Instance.f_sky, false);
                // Channels are stored from 0 to 1 and shown on 0 to 255 sliders, so a stored 0.5
                // shows as 127.5.
                sld_sky_r.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r * 255f, false);
                sld_sky_g.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g * 255f, false);
                sld_sky_b.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b * 255f, false);
                DebugSettings.Save();
            });
            btn_sky_last.SetCallback(() =>
            {
                // Steps back to the previous whole index: the ceiling minus one, clamped at 0.
                // Example: 2.4 gives 3 - 1 = 2, and 2.0 gives 1.
                DebugSettings.Instance.f_sky = Mathf.Max(0, Mathf.CeilToInt(DebugSettings.Instance.f_sky) - 1);
                sld_sky.UpdateExactValue(DebugSettings.Instance.f_sky, false);
                sld_sky_r.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r * 255f, false);
                sld_sky_g.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g * 255f, false);
                sld_sky_b.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b * 255f, false);
            });
            btn_sky_next.SetCallback(() =>
            {
                // Steps forward to the next whole index: the floor plus one, capped at the last
                // tint. Example with 5 tints: 2.4 gives 3, and 4.0 stays at 4.
                DebugSettings.Instance.f_sky = Mathf.Min(DebugSettings.Instance.tints.Count - 1, Mathf.FloorToInt(DebugSettings.Instance.f_sky) + 1);
                sld_sky.UpdateExactValue(DebugSettings.Instance.f_sky, false);
                sld_sky_r.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r * 255f, false);
                sld_sky_g.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g * 255f, false);
                sld_sky_b.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b * 255f, false);
            });
            // The cycle slider spans 0 to the last tint index with two decimals, so it can rest
            // between stops. Moving it only refreshes the channel sliders to the nearest (rounded)
            // stop; the blended preview is drawn in Update.
            sld_sky.Init("Sky Cycle", () => DebugSettings.Instance.f_sky, __x =>
            {
                DebugSettings.Instance.f_sky = __x;
                sld_sky_r.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r * 255f, false);
                sld_sky_g.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g * 255f, false);
                sld_sky_b.UpdateExactValue(DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b * 255f, false);
            }, 0, (float)DebugSettings.Instance.tints.Count - 1, 2);
            // Each channel slider edits the tint at the rounded cycle position. It divides the 0
            // to 255 value back to 0 to 1 before saving, e.g. 255 stores 1.0.
            sld_sky_r.Init("Tint (RGB)", () => DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r * 255f, __x =>
            {
                DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].r = __x / 255f;
                DebugSettings.Save();
            }, 0, 255, 0);
            sld_sky_g.Init("Tint G", () => DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g * 255f, __x =>
            {
                DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].g = __x / 255f;
                DebugSettings.Save();
            }, 0, 255, 0);
            sld_sky_b.Init("Tint B", () => DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b * 255f, __x =>
            {
                DebugSettings.Instance.tints[Mathf.RoundToInt(DebugSettings.Instance.f_sky)].b = __x / 255f;
                DebugSettings.Save();
            }, 0, 255, 0);
            sld_sky_r.f_dragDelta = sld_sky_g.f_dragDelta = sld_sky_b.f_dragDelta = 0.05f;

            // bloom
            if (bloom == null)
                bloom = GameObject.FindGameObjectWithTag("GameCamera").GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
            // Row arguments are name, minimum, maximum, getter, setter and decimal places.
            // Downsize is rounded to an int and written straight to the bloom component without
            // saving. The tag lookup above only finds an active GameCamera object, so one must
            // exist when Init runs.
            AddSettingsItem("Bloom downsize", 1, 4, () => bloom.downsize, __x =>
            {
                bloom.downsize = Mathf.RoundToInt(__x);
            }, 0);
            // The iteration count is rounded and saved to DebugSettings only; the bloom component
            // is not touched here.
            AddSettingsItem("Bloom Iterations", 1, 4, () => DebugSettings.Instance.i_bloomIteration, __x =>
            {
                DebugSettings.Instance.i_bloomIteration = Ixnonia.Utils.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);

            // survive
            AddSettingsItem("Pass direction reverse time", 1, 30, () => DebugSettings.Instance.f_surv_direction_duration, __x =>
            {
                DebugSettings.Instance.f_surv_direction_duration = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Building lvl to Pass Stone", 1, 10, () => DebugSettings.Instance.i_surv_building2stone_lvl, __x =>
            {
                DebugSettings.Instance.i_surv_building2stone_lvl = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Building merge lvl to Reduce stone lvl", 2, 10, () => DebugSettings.Instance.i_surv_building2stone_reduce_lvl, __x =>
            {
                DebugSettings.Instance.i_surv_building2stone_reduce_lvl = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Idle time to add building", 2, 10, () => DebugSettings.Instance.f_surv_idle2building, __x =>
            {
                DebugSettings.Instance.f_surv_idle2building = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Idle add building count", 1, 3, () => DebugSettings.Instance.i_surv_idle2building_count, __x =>
            {
                DebugSettings.Instance.i_surv_idle2building_count = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddEmpty();
            AddSettingsItem("Stone starting lvl", 5, 20, () => DebugSettings.Instance.i_surv_stone_init_lvl, __x =>
            {
                DebugSettings.Instance.i_surv_stone_init_lvl = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Stone lvl to Diamond", 10, 50, () => DebugSettings.Instance.i_surv_stone2dia_lvl, __x =>
            {
                DebugSettings.Instance.i_surv_stone2dia_lvl = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddEmpty();
            AddSettingsItem("Drop stone start time", 60, 240, () => DebugSettings.Instance.f_surv_drop_start, __x =>
            {
                DebugSettings.Instance.f_surv_drop_start = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Drop stone start frequency / min", 0, 10, () => DebugSettings.Instance.f_surv_drop_freq_per_min, __x =>
            {
                DebugSettings.Instance.f_surv_drop_freq_per_min = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Drop stone start +frequency / min", 0, 10, () => DebugSettings.Instance.f_surv_drop_freq_inc_per_min, __x =>
            {
                DebugSettings.Instance.f_surv_drop_freq_inc_per_min = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddEmpty();
            AddSettingsItem("Catwoman skill charge", 1, 30, () => DebugSettings.Instance.i_surv_cwm_charge_total, __x =>
            {
                // Casts instead of rounding, so 4.9 stores 4, unlike the rounded rows around it.
                DebugSettings.Instance.i_surv_cwm_charge_total = (int)__x;
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Flash switch time", 0, 10, () => DebugSettings.Instance.f_surv_flh_rev_time, __x =>
            {
                // Kept as a float with one decimal, while the neighbouring survival rows round to
                // whole numbers.
                DebugSettings.Instance.f_surv_flh_rev_time = __x;
                DebugSettings.Save();
            }, 1);
            AddSettingsItem("Joker bomb pass cooldown (no. of swipes)", 1, 20, () => DebugSettings.Instance.i_surv_bomb_pass_swipes, __x =>
            {
                DebugSettings.Instance.i_surv_bomb_pass_swipes = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("Joker bomb timer", 10, 120, () => DebugSettings.Instance.f_surv_bomb_interval, __x =>
            {
                DebugSettings.Instance.f_surv_bomb_interval = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddEmpty();
            AddSettingsItem("Max No. of AIs", 0, 3, () => DebugSettings.Instance.i_maxAI, __x =>
            {
                DebugSettings.Instance.i_maxAI = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);

            AddSettingsItem("AI response interval", 0.1f, 2f, () => DebugSettings.Instance.f_AIResponseTime, __x =>
            {
                DebugSettings.Instance.f_AIResponseTime = __x;
                DebugSettings.Save();
            }, 1);

            // AI character
            AddEmpty();
            // Text-only row that explains the index values the AI character sliders take.
            AddLabel("AI Characters: -1 = Random, 0 = Wolverine, 1 = Flash, 2 = Catwoman, 3 = Joker");
            AddSettingsItem("AI 0 Character", -1, 8, () => DebugSettings.Instance.i_AI_0, __x =>
            {
                DebugSettings.Instance.i_AI_0 = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("AI 1 Character", -1, 8, () => DebugSettings.Instance.i_AI_1, __x =>
            {
                DebugSettings.Instance.i_AI_1 = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);
            AddSettingsItem("AI 2 Character", -1, 8, () => DebugSettings.Instance.i_AI_2, __x =>
            {
                DebugSettings.Instance.i_AI_2 = Mathf.RoundToInt(__x);
                DebugSettings.Save();
            }, 0);

            // log
            AddEmpty();
            // Boolean settings use a 0 to 1 slider. The getter maps true to 1, and the setter
            // treats 0.5 or more as true. Example: 0.4 keeps logging off, and 0.5 turns it on.
            AddSettingsItem("Log (T/F)", 0, 1, () => Debug.logger.logEnabled ? 1 : 0, __x =>
            {
                Debug.logger.logEnabled = __x >= 0.5f ? true : false;
            }, 1);
            AddSettingsItem("Multiplayer log (T/F)", 0, 1, () => DebugOptions.b_mpLog ? 1 : 0, __x =>
            {
                DebugOptions.b_mpLog = __x >= 0.5f ? true : false;
            }, 1);

            // stress test
            AddEmpty();
            AddSettingsItem("Stress test (T/F)", 0, 1, () => DebugOptions.b_stressTest ? 1 : 0, __x =>
            {
                DebugOptions.b_stressTest = __x >= 0.5f ? true : false;
            }, 1);
            // Shown with two decimals between 0.05 and 1, and written to DebugOptions without
            // saving.
            AddSettingsItem("Stress test input interval", 0.05f, 1f, () => DebugOptions.f_stressTestInputInterval, __x =>
            {
                DebugOptions.f_stressTestInputInterval = __x;
            }, 2);
            AddSettingsItem("Stress test always retry (T/F)", 0, 1, () => DebugOptions.b_stressTestAlwaysRetry ? 1 : 0, __x =>
            {
                DebugOptions.b_stressTestAlwaysRetry = __x >= 0.5f ? true : false;
            }, 1);

            btn_gameover_all.SetCallback(() =>
            {
                AdMediationController.GetInstance().showBannerAd(AdNetworkController.BannerPosition.Top, "default");
            });
            // Bound directly to GameController's debug methods as method groups, so no state is
            // captured here.
            btn_gameover_ai.SetCallback(GameController.Instance.d_FinishAI);
            btn_gameover.SetCallback(GameController.Instance.d_gameover);
            btn_yt.SetCallback(() =>
            {
                Singleton<NativeWebViewHandler>.Instance.openVideo("53NcDOliCiM");
            });
            // Sets the next UFO reward to gems and moves its elapsed timer up to the current
            // interval value.
            btn_ufo.SetCallback(() =>
            {
                UfoController.Instance.SetRewardAsGem();
                UfoController.Instance.f_elasped = UfoController.Instance.f_currentInterval;
            });
            // The ad-reward UFO button may be left unassigned in the scene, so it is bound only
            // when present.
            if (btn_ufo_AD != null)
                btn_ufo_AD.SetCallback(() =>
                {
                    UfoController.Instance.SetRewardAsAD();
                    UfoController.Instance.f_elasped = UfoController.Instance.f_currentInterval;
                });
            btn_merge_toggle.SetCallback(() =>
            {
                AdsController.Instance.ShowBanner();
            });
            btn_merge_reset.SetCallback(() =>
            {
                AdsController.Instance.HideBanner();
            });
            // Lays out the grid once, after every row has been added.
            grid.Reposition();

            // Schedules a notification whose title and text come from the localized game name and
            // message entries.
            btn_navi.SetCallback(() => {
                NotificationController.Instance.setNotification(15,
                    Localization.Get("game_name"),
                    Localization.Get("long_time_no_login_notification"),
                    "notif_TEST",
                    8);
            });

            // Flips the status bar's hide flag and calls its OnEnable directly, so its enable
            // logic runs again with the new flag.
            btn_status.SetCallback(() =>
            {
                UIController.Instance.statusBar.HideStatusBar = !UIController.Instance.statusBar.HideStatusBar;
                UIController.Instance.statusBar.OnEnable();
            });

            // Flips the same hide flag, then applies it through ApplicationChrome.Apply.
            btn_apply.SetCallback(() =>
            {
                UIController.Instance.statusBar.HideStatusBar = !UIController.Instance.statusBar.HideStatusBar;
                ApplicationChrome.Apply();
            });

            // Asks the server to reset the account. On success it returns to the title, clears the
            // local character list and saves through SaveAndWrite. On failure the error code and
            // message go to the MP error popup.
            btn_srv_reset.SetCallback(() => {
                ClientServerController.Instance.ResetAccount(
                    () => {
                        UIController_MP.Instance.Game_ReturnTitle();
                        PlayerData.Instance.l_charData.Clear();
                        PlayerData.SaveAndWrite();
                    },
                    (___i, ___s) => UIController_MP.Instance.Popup_Error(___i, ___s));
            });
            btn_srv_dryrun.SetCallback(() =>
            {
                sky.twn.enabled = true;
            });

            // Startup timings are shown only when a StartupTest instance exists.
            if(StartupTest.Instance != null)
            {
                // Joins the custom timings with commas, e.g. 1.2 and 3.4 give "Start Other: 1.2,
                // 3.4". An empty list leaves just the prefix.
                string s_startOther = "Start Other: ";
                for (int i = 0; i < StartupTest.Instance.f_time_atStartup_Custom.Count; i++)
                {
                    if (i > 0)
                        s_startOther += ", ";
                    s_startOther += StartupTest.Instance.f_time_atStartup_Custom[i];
                }
                lbl_startup.text = "Start Up: " + StartupTest.Instance.f_time_atStartup +
                    "\nStart: " + StartupTest.Instance.f_time_atStartup_Start +
                    "\n" + s_startOther +
                    "\nGet App Config: " + StartupTest.Instance.f_time_atStartup_GetAppConfig +
                    "\nFinish App Config: " + StartupTest.Instance.f_time_atStartup_FinishGetAppConfig +
                    "\nFinish Loading: " + StartupTest.Instance.f_time_atGame;
            }

            btn_15.SetCallback(() => {
                GameController.Instance.d_15();
            });
        }
        /// <summary>
        /// Clones the hidden template under the grid, resets its local transform so it sits at the
        /// grid origin until the next reposition, activates it and initialises it with the label,
        /// range, getter, setter and decimal places. The default is two decimals; the rounded
        /// settings pass 0.
        /// </summary>
        void AddSettingsItem(string _name, float _from, float _to, Func<float> _getter, Action<float> _setter, int _decPlace = 2)
        {
            DebugUISliderItem entry = Instantiate(item);
            Ixnonia.Utils.SetParentAndResetLocalTransform(grid.transform, entry.transform);
            entry.gameObject.SetActive(true);
            entry.Init(_name, _getter, _setter, _from, _to, _decPlace);
        }
        /// <summary>
        /// Adds a blank spacer row that separates groups of sliders.
        /// </summary>
        void AddEmpty()
        {
            GameObject entry = Instantiate(item_empty);
            Ixnonia.Utils.SetParentAndResetLocalTransform(grid.transform, entry.transform);
            entry.gameObject.SetActive(true);
        }
        /// <summary>
        /// Adds a text-only row; its text is set before the row is parented and activated.
        /// </summary>
        void AddLabel(string _lbl)
        {
            GameObject entry = Instantiate(item_label);
            entry.GetComponentInChildren<UILabel>().text = _lbl;
            Ixnonia.Utils.SetParentAndResetLocalTransform(grid.transform, entry.transform);
            entry.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs every frame while the settings page is open, so it refreshes the device details and
        /// the tint preview.
        /// </summary>
        public void Update()
        {
            // Screen.dpi is 0 when the platform cannot report it, so the product is 0 then and the
            // label update is skipped.
            float _inch = Ixnonia.Utils.dpi2pcm * Screen.dpi;
            if (_inch > 0)
            {
                lbl_dimension.text = "Width: " + Screen.width + ", Height: " + Screen.height +
                ",DPI: " + Screen.dpi + ", MT: " + SystemInfo.graphicsMultiThreaded +
                "\nVRAM: " + SystemInfo.graphicsMemorySize + ",CPU: " + SystemInfo.processorFrequency +
                ",CPUs: " + SystemInfo.processorCount + ",s: " + SystemInfo.supportedRenderTargetCount;
            }

            // Previews the tint at a fractional cycle position by blending the stops on either
            // side. Example: f_sky 1.3 blends tints[1] and tints[2] at 0.3. At a whole value such
            // as 2, both indices are 2 and that stop shows unchanged.
            if (DebugSettings.Instance.tints.Count > 0)
                wid_tint.color = Color.Lerp(
                    DebugSettings.Instance.tints[Mathf.FloorToInt(DebugSettings.Instance.f_sky)].ToColor(),
                    DebugSettings.Instance.tints[Mathf.CeilToInt(DebugSettings.Instance.f_sky)].ToColor(),
                    DebugSettings.Instance.f_sky - Mathf.FloorToInt(DebugSettings.Instance.f_sky));
        }
    }
    [Serializable]
    public class FPSPage
    {
        /// <summary>
        /// Text meshes for recent frame times, one entry per label slot.
        /// </summary>
        public List<TextMesh> lbl_deltaTime;
        /// <summary>
        /// Rolling buffer of frame times in seconds. It is serialized, so its contents can be
        /// watched in the inspector.
        /// </summary>
        public List<float> f_deltaTime;

        public void Update()
        {
            // Appends this frame. Once the buffer passes 20 entries the 10 oldest are dropped, so
            // from an empty start it cycles between 11 and 20 entries.
            f_deltaTime.Add(Time.deltaTime);
            if(f_deltaTime.Count > 20)
            {
                for (int i = 0; i < 10; i++)
                    f_deltaTime.RemoveAt(0);
            }

            for (int i = 0; i < lbl_deltaTime.Count; i++)
            {
                // Each label keeps a fixed slot i within blocks of ten. Integer division rounds
                // the block start down to a multiple of 10. Example with 15 entries: labels 0 to 4
                // read indices 10 to 14, label 5 maps to 15 and is blanked, and label 6 gets (9 /
                // 10) * 10 + 6 = 6.
                int _index = (f_deltaTime.Count - i) / 10 * 10 + i;
                if (_index >= f_deltaTime.Count)
                    lbl_deltaTime[i].text = string.Empty;
                else
                {
                    float f_dtTime = f_deltaTime[_index];
                    // Thresholds are 1/50 s (20 ms) and 1/58 s (about 17.2 ms): above 20 ms is
                    // red, above 17.2 ms is yellow, and anything else is green.
                    if (f_dtTime > 1f / 50f)
                        lbl_deltaTime[i].color = Color.red;
                    else if (f_dtTime > 1f / 58f)
                        lbl_deltaTime[i].color = Color.yellow;
                    else lbl_deltaTime[i].color = Color.green;

                    // Shown in whole milliseconds, e.g. 0.0166 s reads 17.
                    lbl_deltaTime[i].text = (f_dtTime * 1000).ToString("N0");
                }
            }
        }
    }
    [Serializable]
    public class PowerPage
    {
        /// <summary>
        /// Shows the level image while the level button is held, and closes the cell selection when
        /// a confirm panel finishes.
        /// </summary>
        public TileViewController view;
        [Space(20)]
        public bool b_open;
        public GameObject go_parent;
        public UIButtonColors btn_quit;
        public UIButtonColors btn_gallery;

        [Space(20)]
        public UILabel lbl_score;
        public TweenLabel twn_score;

        public UILabel lbl_hscore;
        public TweenLabel twn_hscore;

        public UILabel lbl_coins;
        public UIButtonColors btn_coins;
        public TweenLabel twn_coins;
        /// <summary>
        /// Last coin total seen; Update tweens the label when PlayerData differs from it.
        /// </summary>
        public int i_coins;

        public UILabel lbl_score_ss;

        [Space(20)]
        public UIButtonColors btn_showLevel;

        [Space(20)]
        public GameObject go_tutorial;
        public UILabel lbl_tutorial;

        [Space(20)]
        public GameObject go_power;
        public DebugTestUIPowerBtn btn_rewind;
        public DebugTestUIPowerBtn btn_remove;
        public DebugTestUIPowerBtn btn_remove2;
        public DebugTestUIPowerBtn btn_upgrade;

        /// <summary>
        /// True while the yes/no confirm panel is shown in place of the power buttons.
        /// </summary>
        [Space(20)]
        public bool b_confirm;
        public GameObject go_confirm;
        public UIButtonColors btn_confirm;
        public UIButtonColors btn_confirm_cancel;

        [Space(20)]
        public GameObject go_desc_remove;
        public GameObject go_desc_upgrade;

        /// <summary>
        /// currentType and currentFree record which selection power is in progress and whether it
        /// was free; the confirm callbacks pass currentFree on to FinishSelection.
        /// </summary>
        [Space(20)]
        public GC.GC_Power.Type currentType;
        public bool currentFree;
        /// <summary>
        /// Hides the confirm panel and both power descriptions before binding the buttons. The
        /// level button uses press and release callbacks, so the level image shows only while it is
        /// held.
        /// </summary>
        public void Open()
        {
            b_open = true;
            go_parent.SetActive(true);

            // confirm yes/no
            b_confirm = false;
            go_confirm.SetActive(false);
            go_desc_remove.SetActive(false);
            go_desc_upgrade.SetActive(false);

            // power buttons
            btn_rewind.btn.SetCallback(Rewind);
            btn_remove.btn.SetCallback(Remove);
            btn_remove2.btn.SetCallback(Remove2);
            btn_upgrade.btn.SetCallback(Upgrade);


            // quit/gallery/show level image
            btn_quit.SetCallback(() => GameController.Instance.Quit(true));
            btn_showLevel.SetOnPress(() => view.ShowLevel(true));
            btn_showLevel.SetOnRelease(() => view.ShowLevel(false));
            btn_gallery.SetCallback(DebugTestUIController.Instance.p_galleryGroup.Open);
            btn_coins.SetCallback(DebugTestUIController.Instance.p_shop.Open);

            go_tutorial.SetActive(false);

            // Fills the cost labels as the page opens.
            UpdatePower();
        }

        /// <summary>
        /// Costs are read from gc_power and refreshed after each power use and when the confirm
        /// panel closes, so the labels follow whatever gc_power reports.
        /// </summary>
        public void UpdatePower()
        {
            btn_rewind.lbl_cost.text = GameController.Instance.gc_power.Cost_Rewind().ToString();
            btn_remove.lbl_cost.text = GameController.Instance.gc_power.Cost_Remove().ToString();
            btn_remove2.lbl_cost.text = GameController.Instance.gc_power.Cost_Remove2().ToString();
            btn_upgrade.lbl_cost.text = GameController.Instance.gc_power.Cost_Upgrade().ToString();
        }

        /// <summary>
        /// Swaps the power buttons for the confirm panel, binds yes and no to the given actions,
        /// and closes the continue page if it is open.
        /// </summary>
        public void OpenConfirm(Action _yes, Action _no)
        {
            b_confirm = true;
            go_confirm.SetActive(true);
            go_power.SetActive(false);
            btn_confirm.SetCallback(_yes);
            btn_confirm_cancel.SetCallback(_no);

            if(DebugTestUIController.Instance.p_continue.b_open)
                DebugTestUIController.Instance.p_continue.Close();
        }
        /// <summary>
        /// Undoes OpenConfirm, hides both descriptions and refreshes the costs.
        /// </summary>
        public void CloseConfirm()
        {
            b_confirm = false;
            go_confirm.SetActive(false);
            go_power.SetActive(true);

            // confirm yes/no
            go_desc_remove.SetActive(false);
            go_desc_upgrade.SetActive(false);

            // reopen continue
            DebugTestUIController.Instance.UpdateState(GameController.Instance.m_state);

            // update power button state
            UpdatePower();
        }

        public void Close()
        {
            b_open = false;
            go_parent.SetActive(false);
        }

        /// <summary>
        /// Applies the rewind, resumes the game at once and refreshes the costs. The overload
        /// without arguments is the paid version bound to the button.
        /// </summary>
        public void Rewind(bool _b_isFree)
        {
            GameController.Instance.gc_power.Rewind(_b_isFree);
            GameController.Instance.Resume();
            UpdatePower();
        }
        public void Rewind()
        {
            Rewind(false);
        }

        /// <summary>
        /// Two-step power. gc_power.Remove reports whether the power could start, and only then is
        /// selection entered. The handler is subscribed to cell selection and called once with (0,
        /// 0) to show the confirm panel, and the confirm button is then hidden until a real cell is
        /// picked. Cancel is shown only for paid uses, so a free use cannot be backed out from this
        /// panel.
        /// </summary>
        public void Remove(bool _b_isFree)
        {
            if (GameController.Instance.gc_power.Remove(_b_isFree))
            {
                currentType = GC.GC_Power.Type.Remove;
                currentFree = _b_isFree;
                InputController.OnCellSelected += _RemoveConfirm;
                // _RemoveConfirm ends by activating the confirm button, so hiding it on the next
                // line must come after this call.
                _RemoveConfirm(0, 0);
                btn_confirm.gameObject.SetActive(false);
                btn_confirm_cancel.gameObject.SetActive(!_b_isFree);
                go_desc_remove.SetActive(true);
                UpdatePower();
            }
        }
        public void Remove()
        {
            Remove(false);
        }
        /// <summary>
        /// Runs for the first (0, 0) call and again for each selected cell, capturing that call's x
        /// and y in new yes and no closures. Yes finishes the selection at that cell with the
        /// stored free flag, closes the selection and the panel, and resumes play. No cancels and
        /// closes without resuming. Both unsubscribe first, so later cell taps stop reaching this
        /// handler.
        /// </summary>
        public void _RemoveConfirm(int x, int y)
        {
            OpenConfirm(() => {
                InputController.OnCellSelected -= _RemoveConfirm;
                GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Remove, currentFree);
                view.CloseSelection();
                CloseConfirm();
                GameController.Instance.Resume();
            }, () => {
                InputController.OnCellSelected -= _RemoveConfirm;
                GameController.Instance.gc_power.CancelSelection();
                view.CloseSelection();
                CloseConfirm();
            });
            btn_confirm.gameObject.SetActive(true);
        }

        /// <summary>
        /// Single-step power like Rewind: there is no cell selection, and the game resumes at once.
        /// </summary>
        public void Remove2(bool _b_isFree)
        {
            GameController.Instance.gc_power.Remove2(_b_isFree);
            GameController.Instance.Resume();
            UpdatePower();
        }
        public void Remove2()
        {
            Remove2(false);
        }

        /// <summary>
        /// Same two-step flow as Remove, but it shows the upgrade description and uses
        /// _UpgradeConfirm.
        /// </summary>
        public void Upgrade(bool _b_isFree)
        {
            if (GameController.Instance.gc_power.Upgrade(_b_isFree))
            {
                currentType = GC.GC_Power.Type.Upgrade;
                currentFree = _b_isFree;
                InputController.OnCellSelected += _UpgradeConfirm;
                _UpgradeConfirm(0, 0);
                btn_confirm.gameObject.SetActive(false);
                btn_confirm_cancel.gameObject.SetActive(!_b_isFree);
                go_desc_upgrade.SetActive(true);
                UpdatePower();
            }
        }
        public void Upgrade()
        {
            Upgrade(false);
        }
        /// <summary>
        /// Mirror of _RemoveConfirm that finishes the selection as an Upgrade.
        /// </summary>
        public void _UpgradeConfirm(int x, int y)
        {
            OpenConfirm(() => {
                InputController.OnCellSelected -= _UpgradeConfirm;
                GameController.Instance.gc_power.FinishSelection(x, y, GC.GC_Power.Type.Upgrade, currentFree);
                view.CloseSelection();
                CloseConfirm();
                GameController.Instance.Resume();
            }, () => {
                InputController.OnCellSelected -= _UpgradeConfirm;
                GameController.Instance.gc_power.CancelSelection();
                view.CloseSelection();
                CloseConfirm();
            });
            btn_confirm.gameObject.SetActive(true);
        }

        /// <summary>
        /// Each frame, enables or greys each power button from gc_power's paid-use checks (argument
        /// false), then tweens the coin label when the total changes, as StartPage does.
        /// </summary>
        public void Update()
        {
            btn_rewind.Active(GameController.Instance.gc_power.b_canRewind(false));
            btn_remove.Active(GameController.Instance.gc_power.b_canRemove(false));
            btn_remove2.Active(GameController.Instance.gc_power.b_canRemove2(false));
            btn_upgrade.Active(GameController.Instance.gc_power.b_canUpgrade(false));

            if(i_coins != PlayerData.Instance.i_coins)
            {
                i_coins = PlayerData.Instance.i_coins;
                int i = 0;
                int.TryParse(lbl_coins.text, out i);
                twn_coins.from = i;
                twn_coins.to = i_coins;
                Ixnonia.Utils.ResetAndPlay(twn_coins, true);
            }
        }

        /// <summary>
        /// Marks the continue as used before applying the power, then dispatches on the type.
        /// Shuffle goes to GameController, and Remove, Remove2, Rewind and Upgrade go to their free
        /// (true) overloads. Any other type only marks the continue as used.
        /// </summary>
        public void UsePowerForFree(GC.GC_Power.Type _type)
        {
            GameController.Instance.UsedContinue();
            if (_type == GC.GC_Power.Type.Shuffle)
            {
                GameController.Instance.Shuffle();
                return;
            }
            else if (_type == GC.GC_Power.Type.Remove)
            {
                Remove(true);
                return;
            }
            else if (_type == GC.GC_Power.Type.Remove2)
            {
                Remove2(true);
                return;
            }
            else if (_type == GC.GC_Power.Type.Rewind)
            {
                Rewind(true);
                return;
            }
            else if (_type == GC.GC_Power.Type.Upgrade)
            {
                Upgrade(true);
                return;
            }
        }
    }
    [Serializable]
    public class ContinuePage
    {
        public GameObject parent;
        public bool b_open;
        public UIButtonColors btn_continue;
        public UIButtonColors btn_finish;

        public void Open()
        {
            b_open = true;
            parent.SetActive(true);
            btn_continue.SetCallback(Continue);
            btn_finish.SetCallback(Finish);
            // The continue button shows when a rewarded ad is available (or in the editor) and
            // continue is unused, or whenever the always-continue setting is on. Example: in the
            // editor with b_used false it shows; on a device with no ad it stays hidden unless
            // always-continue is set.
            btn_continue.gameObject.SetActive(((AdsController.Instance.CanShowIncentivizedAd() || Application.isEditor) && !GameController.Instance.gc_continue.b_used) || DebugSettings.Instance.b_alwaysContinue);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }

        /// <summary>
        /// With an ad available, the page closes only after the ad reports back through Continued.
        /// Otherwise Continued runs at once, which covers the editor and always-continue cases.
        /// </summary>
        public void Continue()
        {
            if (AdsController.Instance.CanShowIncentivizedAd())
            {
                AdsController.Instance.ShowIncentivizedAd(Continued);
            }
            else
            {
                Continued();
            }
        }
        public void Continued()
        {
            Close();
        }

        public void Finish()
        {
            GameController.Instance.Finish();
        }
    }
    [Serializable]
    public class GameOverPage
    {
        public bool b_open;
        public GameObject parent;
        public UIButtonColors btn_return;
        public UIButtonColors btn_shareScreenshot;

        public void Open()
        {
            b_open = true;
            parent.SetActive(true);
            // Return closes this page before it opens the result page.
            btn_return.SetCallback(() =>
            {
                Close();
                DebugTestUIController.Instance.p_result.Open();
            });
            btn_shareScreenshot.SetCallback(ShareController.Instance.ShareScreenshot);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }
    }
    [Serializable]
    public class GalleryPageGroup
    {
        public GameObject go_parent;
        public bool b_open;
        public Color col_locked;

        // preview
        [Space(20)]
        public Preview preview;
        // detail
        [Space(20)]
        public Detail detail;

        /// <summary>
        /// Coroutines need a MonoBehaviour, so the cross-promotion state change is started on the
        /// controller instance. Opening switches cross promotion to HideToShowCP and passes this
        /// group to the preview.
        /// </summary>
        public void Open()
        {
            DebugTestUIController.Instance.StartCoroutine(CrossPromotionViewController.GetInstance().setCPState(CrossPromotionViewState.HideToShowCP, false, false));
            b_open = true;
            go_parent.SetActive(true);
            preview.Open(this);
        }

        /// <summary>
        /// Closing switches cross promotion to HideCP, again through the controller's coroutine
        /// runner.
        /// </summary>
        public void Close()
        {
            DebugTestUIController.Instance.StartCoroutine(CrossPromotionViewController.GetInstance().setCPState(CrossPromotionViewState.HideCP, false, false));
            b_open = false;
            go_parent.SetActive(false);
        }

        [Serializable]
        public class Preview {

            public GameObject go_parent;
            public bool b_open;
            public List<UIButtonColors> l_btns;
            public List<TileView> l_tiles;

            [Space(20)]
            public UIButtonColors btn_close;

            /// <summary>
            /// Owning group; Preview.Close closes it through this reference.
            /// </summary>
            DebugTestUIController.GalleryPageGroup UI;

            public void Open(DebugTestUIController.GalleryPageGroup _UI)
            {
            }

            /// <summary>
            /// Closing the preview also closes the whole gallery group.
            /// </summary>
            public void Close()
            {
                go_parent.SetActive(false);
                b_open = false;
                UI.Close();
            }
        }

        [Serializable]
        public class Detail
        {
            public GameObject go_parent;
            public bool b_open;
            public TileViewController view;
            [Space(5)]
            public UITable table;
            public UILabel lbl_name;
            public UILabel lbl_desc;

            [Space(20)]
            public UIButtonColors btn_close;

            /// <summary>
            /// Set in Open; Close uses it to return to the preview.
            /// </summary>
            DebugTestUIController.GalleryPageGroup UI;

            /// <summary>
            /// Rebuilds the detail for one level. It clears the table, adds a single building tile
            /// from the view's prefab in day mode, and labels name and description with the level
            /// number, e.g. level 3 gives "Name 3" and "Desc 3".
            /// </summary>
            public void Open(DebugTestUIController.GalleryPageGroup _UI, int _level)
            {
                b_open = true;
                go_parent.SetActive(true);
                UI = _UI;

                // create new
                NGUITools.DestroyChildren(table.transform);
                TileView tileView = GameObject.Instantiate(view.prefab_tile_building);
                Ixnonia.Utils.SetParentAndResetLocalTransform(table.transform, tileView.transform);
                tileView.SetNight(false);
                // repositionNow makes the table lay out the new child on its next update.
                table.repositionNow = true;

                lbl_desc.text = "Desc " + _level;
                lbl_name.text = "Name " + _level;
                btn_close.SetCallback(Close);
            }

            /// <summary>
            /// Closing goes back to the preview rather than closing the gallery.
            /// </summary>
            public void Close()
            {
                go_parent.SetActive(false);
                b_open = false;
                UI.preview.Open(UI);
            }
        }
    }
    [Serializable]
    public class GalleryPage
    {
        public GameObject go_parent;
        public bool b_open;

        [Space(20)]
        public UIGrid grid;
        public TileViewController view;
        
        public UIPanel panel;
        public UIEventTrigger dragger;
        public UILabel lbl_desc;
        public UIButtonColors btn_left;
        public UIButtonColors btn_right;
        public Color col_locked;

        [Space(20)]
        public UIButtonColors btn_close;

        public void Open()
        {
        }

        public void Close()
        {
            DebugTestUIController.Instance.StartCoroutine(CrossPromotionViewController.GetInstance().setCPState(CrossPromotionViewState.HideCP, false, false));
            b_open = false;
            go_parent.SetActive(false);
        }

        /// <summary>
        /// Finds the centred level from the scroll panel's clip offset: the offset divided by the
        /// cell width, plus 0.5, then truncated, which picks the nearest cell for positive offsets.
        /// Example: offset 250 with 200-wide cells gives 1.75, so index 1; offset 300 gives index
        /// 2. The result is clamped to the level range.
        /// </summary>
        public void Update() {
            int index = (int)(panel.clipOffset.x / grid.cellWidth + 0.5f);
            index = Mathf.Max(0, Mathf.Min(index, GameSettings.Instance.i_levels - 1));
            // Levels above the highest reached are shown as locked. Example: with i_hLevel 4,
            // indices 0 to 4 show "Desc 1" to "Desc 5", and index 5 is locked. The arrows hide at
            // the first and last level.
            if (index > PlayerData.Instance.i_hLevel)
                lbl_desc.text = "LOCKED CONTENT";
            else
                lbl_desc.text = "Desc " + (index + 1);
            btn_left.gameObject.SetActive(index > 0);
            btn_right.gameObject.SetActive(index < GameSettings.Instance.i_levels - 1);
        }
    }
    [Serializable]
    public class ResultPage
    {
        public bool b_open;
        public GameObject go_parent;
        public TileViewController view;
        [Space(20)]
        public UILabel lbl_score;
        public GameObject go_newRecord;

        [Space(20)]
        public UIButtonColors btn_home;
        public UIButtonColors btn_retry;

        public UIButtonColors btn_share;

        private int i_games;

        /// <summary>
        /// Fills in the score and the new-record badge from gc_score and binds the buttons. It then
        /// hides the game's tile view, counts one more finished game on AdsController and asks it
        /// for an interstitial.
        /// </summary>
        public void Open()
        {
            b_open = true;
            go_parent.SetActive(true);

            lbl_score.text = GameController.Instance.gc_score.score.ToString();
            go_newRecord.SetActive(GameController.Instance.gc_score.b_newHighscore);
            btn_home.SetCallback(() =>
            {
                Close();
                GameController.Instance.Reset(true);
            });
            // Retry resets before it calls Play, so the new round starts from a reset game. Home
            // only resets.
            btn_retry.SetCallback(() =>
            {
                Close();
                GameController.Instance.Reset(true);
                GameController.Instance.Play(false);
            });
            btn_share.SetCallback(() => {
                ShareController.Instance.ShareText_Score(GameController.Instance.gc_score.score);
            });
            view.go_parent.SetActive(false);
            AdsController.Instance.i_games++;
            AdsController.Instance.ShowInterstitialAd();
        }
        public void Close()
        {
            b_open = false;
            go_parent.SetActive(false);
        }
    }
    [Serializable]
    public class ShopPage
    {
        public GameObject go_parent;
        [Space(20)]
        public UIButtonColors btn_1;
        public UIButtonColors btn_2;
        public UIButtonColors btn_3;
        public UIButtonColors btn_4;
        public UIButtonColors btn_AD;
        public GameObject go_AD;
        [Space(20)]
        public UIButtonColors btn_close;

        /// <summary>
        /// Buttons 1 to 4 buy entries 0 to 3 of the current platform's purchase list, one unit each
        /// with no callbacks passed, so that list must hold at least four entries.
        /// </summary>
        public void Open()
        {
            go_parent.SetActive(true);
            btn_1.SetCallback(() => IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[0].productIdentifier, 1, null, null, null, null));
            btn_2.SetCallback(() => IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[1].productIdentifier, 1, null, null, null, null));
            btn_3.SetCallback(() => IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[2].productIdentifier, 1, null, null, null, null));
            btn_4.SetCallback(() => IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[3].productIdentifier, 1, null, null, null, null));

            // The ad option shows in the editor or when a rewarded ad is available.
            go_AD.SetActive(Application.isEditor || AdsController.Instance.CanShowIncentivizedAd());
            btn_AD.SetCallback(WatchAds);

            btn_close.SetCallback(() => {
                Close();
            });
        }
        public void Close()
        {
            go_parent.SetActive(false);
        }

        public void WatchAds()
        {
            AdsController.Instance.ShowIncentivizedAd(WatchedAds);
        }
        /// <summary>
        /// Rewarded-ad callback that grants 500 coins and saves. StartPage and PowerPage notice the
        /// new total in Update and tween their labels.
        /// </summary>
        public void WatchedAds()
        {
            PlayerData.Instance.i_coins += 500;
            PlayerData.Save();
        }
    }
    [Serializable]
    public class UfoPage
    {
        public GameObject go_parent;
        [Space(20)]
        public UIButtonColors btn_1;
        public UIButtonColors btn_2;
        public UIButtonColors btn_3;
        public UIButtonColors btn_AD;
        [Space(20)]
        public UIButtonColors btn_close;

        /// <summary>
        /// Restarts the UFO controller on open. Buttons 1 to 3 use purchase entries 4 to 6: in the
        /// editor they go through purchaseProduct, and elsewhere they invoke OnPurchaseSuccess
        /// directly with the entry.
        /// </summary>
        public void Open()
        {
            UfoController.Instance.Restart();
            go_parent.SetActive(true);
            btn_1.SetCallback(() =>
            {
                if (Application.isEditor)
                    IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[4].productIdentifier, 1, null, null, null, null);
                else
                    IAPController.OnPurchaseSuccess.Invoke(PlatformSettings.currentPlatform.inAppPurchaseInfo[4]);
            });
            btn_2.SetCallback(() =>
            {
                if (Application.isEditor)
                    IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[5].productIdentifier, 1, null, null, null, null);
                else
                    IAPController.OnPurchaseSuccess.Invoke(PlatformSettings.currentPlatform.inAppPurchaseInfo[5]);
            });
            btn_3.SetCallback(() =>
            {
                if (Application.isEditor)
                    IAPController.GetInstance().purchaseProduct(PlatformSettings.currentPlatform.inAppPurchaseInfo[6].productIdentifier, 1, null, null, null, null);
                else
                    IAPController.OnPurchaseSuccess.Invoke(PlatformSettings.currentPlatform.inAppPurchaseInfo[6]);
            });
            btn_AD.gameObject.SetActive(Application.isEditor || AdsController.Instance.CanShowIncentivizedAd());
            btn_AD.SetCallback(WatchAds);

            btn_close.SetCallback(() => {
                Close();
            });
        }
        public void Close()
        {
            go_parent.SetActive(false);
        }

        public void WatchAds()
        {
            AdsController.Instance.ShowIncentivizedAd(WatchedAds);
        }
        /// <summary>
        /// Rewarded-ad callback that grants 1000 coins and saves.
        /// </summary>
        public void WatchedAds()
        {
            PlayerData.Instance.i_coins += 1000;
            PlayerData.Save();
        }
    }
    [Serializable]
    public class WheelPage
    {
        /// <summary>
        /// Holds references only: a wheel, its button and an OnDone action for callers to set.
        /// </summary>
        public WheelController wheel;
        public UIButtonColors btn;
        public System.Action OnDone;
    }
    #endregion

    #region Popups Classes
    [Serializable]
    public class UFOIAPPopup
    {
        public GameObject parent;
        public bool b_open;

        public UILabel lbl_coins;
        public UILabel lbl_price;
        public UILabel lbl_originalPrice;

        public UILabel lbl_discount;

        public UIButtonColors btn_close;
        public UIButtonColors btn_buy;

        public void Open(InAppPurchaseInfo _info, Purchasing.Product _product, Purchasing.Product _orgProduct, System.Action _a_buy)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_coins.text = _info.amount.ToString();
            lbl_price.text = _product.metadata.localizedPriceString;
            lbl_originalPrice.text = _orgProduct.metadata.localizedPriceString;

            // Shows the sale price as a rounded percentage of the original price. Example: 2.99
            // against 4.99 gives 59.9, shown as 60. Both decimal prices are cast to float before
            // dividing.
            int discount = Ixnonia.Utils.RoundToInt((float)_product.metadata.localizedPrice / (float) _orgProduct.metadata.localizedPrice * 100);
            lbl_discount.text = string.Format(Localization.Get("{0}"), discount);

            btn_buy.SetCallback(_a_buy);

            btn_close.SetCallback(Close);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }
    }
    [Serializable]
    public class UFOGemPopup
    {
        public GameObject parent;
        public bool b_open;

        public UILabel lbl_coins;
        public UILabel lbl_adMul;

        public UIButtonColors btn_noAD;
        public UIButtonColors btn_AD;

        /// <summary>
        /// Shows the coin amount and the multiplier as "x", the number and "!", e.g. 3 gives "x3!".
        /// Both buttons run caller-supplied actions and neither closes the popup here, so closing
        /// is up to those actions.
        /// </summary>
        public void Open(int _coins, int _AdMultiply, System.Action _noAD, System.Action _AD)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_coins.text = _coins.ToString();
            lbl_adMul.text = "x" + _AdMultiply + "!";

            btn_noAD.SetCallback(_noAD);
            btn_AD.SetCallback(_AD);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }
    }
    [Serializable]
    public class GemPopup
    {
        public GameObject parent;
        public bool b_open;

        public UILabel lbl_msg;
        public UILabel lbl_gem;
        public UILabel lbl_yes;
        public UILabel lbl_no;

        public GameObject go_AD;
        public GameObject go_Yes;

        public UIButtonColors btn_yes;
        public UIButtonColors btn_AD;
        public UIButtonColors btn_no;

        /// <summary>
        /// Yes/no form: shows the yes group and hides the ad group. When no "no" action is given,
        /// the no button just closes the popup.
        /// </summary>
        public void Open(string _msg, int _coins, string _yes, string _no, System.Action _a_yes, System.Action _a_no = null)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_msg.text = _msg;
            lbl_gem.text = _coins.ToString();
            lbl_yes.text = _yes;
            lbl_no.text = _no;

            go_Yes.SetActive(true);
            go_AD.SetActive(false);

            btn_yes.SetCallback(_a_yes);
            if (_a_no == null)
                _a_no = Close;
            btn_no.SetCallback(_a_no);
        }
        /// <summary>
        /// Ad form of the same popup: the ad group replaces the yes group, and the yes label keeps
        /// its earlier text. No defaults to Close as well.
        /// </summary>
        public void Open(string _msg, int _coins, string _no, System.Action _a_AD, System.Action _a_no = null)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_msg.text = _msg;
            lbl_gem.text = _coins.ToString();
            lbl_no.text = _no;

            go_Yes.SetActive(false);
            go_AD.SetActive(true);

            btn_AD.SetCallback(_a_AD);
            if (_a_no == null)
                _a_no = Close;
            btn_no.SetCallback(_a_no);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }
    }
    [Serializable]
    public class Popup
    {
        public GameObject parent;
        public bool b_open;

        public UILabel lbl_msg;
        public UILabel lbl_yes;
        public UILabel lbl_no;
        public UILabel lbl_ok;

        public GameObject go_single;
        public GameObject go_double;

        public UIButtonColors btn_yes;
        public UIButtonColors btn_no;
        public UIButtonColors btn_ok;

        /// <summary>
        /// Two-button form: shows the double group and hides the single one. No defaults to Close
        /// when no action is given.
        /// </summary>
        public void Open(string _msg, string _yes, string _no, System.Action _a_yes, System.Action _a_no = null)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_msg.text = _msg;
            lbl_yes.text = _yes;
            lbl_no.text = _no;

            go_double.SetActive(true);
            go_single.SetActive(false);

            btn_yes.SetCallback(_a_yes);
            if (_a_no == null)
                _a_no = Close;
            btn_no.SetCallback(_a_no);
        }
        /// <summary>
        /// One-button form: shows the single group. Ok defaults to Close when no action is given.
        /// </summary>
        public void Open(string _msg, string _ok, System.Action _a_ok = null)
        {
            b_open = true;
            parent.SetActive(true);

            lbl_msg.text = _msg;
            lbl_ok.text = _ok;

            go_double.SetActive(false);
            go_single.SetActive(true);
            if (_a_ok == null)
                _a_ok = Close;
            btn_ok.SetCallback(_a_ok);
        }
        public void Close()
        {
            b_open = false;
            parent.SetActive(false);
        }
    }
    #endregion
}
