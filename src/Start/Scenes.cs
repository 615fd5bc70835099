// The start: what each scene of the game holds, built in code (there are no scene files). Each scene is a method that
// creates its root objects with the real components and sets the references and the few inspector values that the
// jobs need; the rest gets blank placeholders (Placeholders.Fill).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Scenes
{
    public static readonly string[] Themes = { "US", "RU", "UK" };

    public static void Register()
    {
        Host.RegisterScene("boot", Boot);
        Host.RegisterScene("start", StartScene);
        Host.RegisterScene("loading", Loading);
        foreach (string t in Themes)
        {
            string theme = t;
            Host.RegisterScene("game_" + theme, () => Game(theme));
        }
    }

    // ---- boot: the splash and the persistent singletons, PlayerDataController first ----
    static void Boot()
    {
        Transform root = new GameObject("Singletons").transform;
        root.gameObject.AddComponent<DontDestoryObj>();
        Fill(Add<AchievementController>(root));
        Fill(Add<PlayerDataController>(root));
        ResourceController res = Add<ResourceController>(root);
        foreach (string t in Themes) res.l_themes.Add(Theme(t));
        for (int i = 1; i <= 8; i++) res.l_chars.Add(Char(i));
        res.tex_US = new Texture2D(1, 1) { name = "US" };
        res.tex_UK = new Texture2D(1, 1) { name = "UK" };
        Fill(res);
        Fill(Add<AdsController>(root));
        Fill(Add<ASCSDKBridge>(root));
        Fill(Add<ClientServerController>(root));
        Fill(Add<DailyRewardController>(root));
        Fill(Add<NotificationController>(root));
        LocalizationController loc = Add<LocalizationController>(root);
        loc.csv = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Localization.csv")));
        Fill(loc);
        Fill(Add<AudioSet>(root));
        Fill(Add<PriceController>(root));
        Fill(Add<EnergyController>(root));
        Fill(Add<SessionController>(root));
        Fill(Add<PUNConnection>(root));
        Fill(Add<PUNRoomHandler>(root));
        Fill(Add<PUNConnectionTester>(root));
        Fill(Add<StartupTest>(root));
        Fill(Add<GameController>(root));
        Fill(Add<InputController>(root));

        Fill(new GameObject("InitializationController").AddComponent<InitializationController>());
    }

    static ResourceController.ThemeEntry Theme(string _theme)
    {
        ResourceController.ThemeEntry e = new ResourceController.ThemeEntry { s_ID = _theme, color_gem_trail = Color.white };
        e.l_tile = Sprites(_theme + "_tile_", 16);
        e.l_building = Sprites(_theme + "_building_", 16);
        e.l_light = Sprites(_theme + "_light_", 16);
        e.tile_empty = e.tile_empty2 = Placeholders.BlankSprite(_theme + "_tile_empty");
        e.l_spr_stone = Sprites(_theme + "_stone_", 5);
        e.l_spr_bomb = Sprites(_theme + "_bomb_", 5);
        e.l_spr_indicator_highlight = Sprites(_theme + "_highlight_", 5);
        e.l_spr_indicator_tag = Sprites(_theme + "_tag_", 5);
        return e;
    }

    static ResourceController.CharEntry Char(int _id)
    {
        ResourceController.CharEntry e = new ResourceController.CharEntry { i_ID = _id };
        e.l_basic = Textures("c" + _id + "_basic_", 3);
        e.l_full = Textures("c" + _id + "_full_", 3);
        e.l_circle = Textures("c" + _id + "_circle_", 3);
        e.l_small = Textures("c" + _id + "_small_", 3);
        return e;
    }

    static List<Sprite> Sprites(string _name, int _count)
    {
        List<Sprite> l = new List<Sprite>();
        for (int i = 1; i <= _count; i++) l.Add(Placeholders.BlankSprite(_name + i));
        return l;
    }

    static List<Texture2D> Textures(string _name, int _count)
    {
        List<Texture2D> l = new List<Texture2D>();
        for (int i = 1; i <= _count; i++) l.Add(new Texture2D(1, 1) { name = _name + i });
        return l;
    }

    // ---- "start": the theme switch, the scene loader, the global UI and the game logic, kept across loads ----
    static void StartScene()
    {
        Transform root = new GameObject("Start").transform;
        root.gameObject.AddComponent<DontDestoryObj>();
        Fill(Add<ThemeController>(root));
        Fill(Add<SceneLoader>(root));

        UIController_Global glob = Add<UIController_Global>(root);
        GenericMenuViewController vc = Add<GenericMenuViewController>(glob.transform, "viewController");
        glob.viewController = vc;
        glob.cam = Add<UICamera>(glob.transform, "cam");
        glob.cam.gameObject.AddComponent<Camera>();
        glob.comp_start = View<StartComponent>(glob.transform, "Start", vc, "TitleStartOpen", "TitleStartClose", "StartOpen", "StartClose");
        glob.comp_top = View<TopComponent>(glob.transform, "Top", vc);
        glob.comp_ach = View<AchievementComponent>(glob.transform, "Achievement", vc);
        glob.comp_setting = View<SettingsComponent>(glob.transform, "Settings", vc);
        View<SettingsLanguageComponent>(glob.transform, "Settings_Language", vc);
        glob.comp_shop = View<ShopComponent>(glob.transform, "IAP", vc);
        glob.comp_theme = View<ThemeComponent>(glob.transform, "Theme", vc);
        foreach (string t in Themes)
        {
            ThemeComponent_Btn b = Add<ThemeComponent_Btn>(glob.comp_theme.go_root.transform, "theme_" + t);
            b.s_theme = t;
            glob.comp_theme.l_btns.Add(Fill(b));
        }
        glob.comp_theme.btn_buyAll = Fill(Add<ThemeComponent_Btn>(glob.comp_theme.go_root.transform, "theme_ALL"));
        glob.comp_popup_bundle = View<PopupPackageComponent>(glob.transform, "Popup_Bundle", vc);
        glob.comp_gift_code = View<PopupGiftCodeComponent>(glob.transform, "Gift_Code", vc);
        Fill(glob);
    }

    // ---- "loading" ----
    static void Loading()
    {
        Fill(new GameObject("LoadController").AddComponent<LoadController>());
    }

    // ---- "game_<theme>": the city, its boards and the theme's views ----
    static void Game(string _theme)
    {
        Transform root = new GameObject("game_" + _theme).transform;
        GenericMenuViewController vc = Add<GenericMenuViewController>(root, "viewController");
        vc.gameObject.tag = "MenuViewController";
        vc.l_menuViews = ViewTable();

        TileViewController tiles = Board(root, "tileView_self", 4);
        List<TileViewController_Ghost> ghosts = new List<TileViewController_Ghost>();
        for (int i = 0; i < 3; i++) ghosts.Add(Ghost(root, tiles, i));
        PassViewController pass = Placeholders.FillLists(Fill(Add<PassViewController>(root)), 8);

        ViewController view = Add<ViewController>(root);
        view.tileView_self = tiles;
        view.l_tileView_ghost = ghosts;
        view.passView = pass;
        Fill(view);

        UIController ui = Add<UIController>(root);
        ui.viewController = vc;
        ui.tileView = tiles;
        Transform views = Placeholders.Child(root, "Views").transform;
        ui.comp_game = View<GameComponent>(views, "Game", vc);
        ui.comp_game.view = tiles;
        ui.comp_wheel = View<WheelComponent>(views, "Wheel", vc);
        ui.comp_gallery_info = View<GalleryInfoComponent>(views, "Gallery_Info", vc);
        ui.comp_popup = View<PopupComponent>(views, "Popup", vc);
        ui.comp_popup_gem = View<PopupGemComponent>(views, "Popup_Gem", vc);
        ui.comp_daily_reward = View<UFOGemComponent>(views, "Daily_Reward", vc);
        ui.comp_ufo_gem = View<UFOGemComponent>(views, "UFO_Gem", vc);
        ui.comp_ufo_iap = View<UFOIAPComponent>(views, "UFO_IAP", vc);
        ui.comp_popup_rating = View<PopupRatingComponent>(views, "Popup_Rating", vc);
        ui.comp_popup_comment = View<PopupCommentComponent>(views, "Popup_Comment", vc);
        ui.comp_surv = View<MPComponent_Surv>(views, "Surv", vc);
        ui.comp_mp_top = View<MPComponent_Top>(views, "MP_Top", vc);
        ui.comp_popup_mp = View<MPComponent_Popup>(views, "Popup_MP", vc);
        ui.comp_headstart_up = View<HeadstartComponent_Upgrade>(views, "Headstart_Upgrade", vc);
        ui.comp_headstart_dc = View<HeadstartComponent_DC>(views, "Headstart_DC", vc);
        View<GalleryComponent>(views, "Gallery", vc);
        View<GameOverComponent>(views, "GameOver", vc);
        View<ResultComponent>(views, "Result", vc);
        View<GenericMenuViewComponent>(views, "Connecting", vc);
        View<GenericMenuViewComponent>(views, "Logging_In", vc);
        View<GenericMenuViewComponent>(views, "Theme_Loading_Game", vc);
        Fill(ui);
        Wheel(ui.comp_wheel);
        // The result's "new record" badge (art in the scene), as a label that the screen shows.
        Add<UILabel>(views.GetComponentInChildren<ResultComponent>(true).go_newRecord.transform, "lbl_newRecord").text = "New record";

        UIController_MP mp = Add<UIController_MP>(root);
        mp.comp_top = ui.comp_mp_top;
        mp.comp_surv = ui.comp_surv;
        mp.comp_main = View<MPComponent_Main>(views, "MP_Main", vc);
        mp.comp_char = View<MPComponent_Char>(views, "MP_Char", vc);
        mp.comp_skin = View<MPComponent_Skin>(views, "MP_Skin", vc);
        mp.comp_join = View<MPComponent_Join>(views, "MP_Join", vc);
        mp.comp_lobby = View<MPComponent_Lobby>(views, "MP_Lobby", vc);
        mp.comp_result = View<MPComponent_Result>(views, "MP_Result", vc);
        mp.comp_result_place = View<MPComponent_Result_Place>(views, "MP_Result_Place", vc);
        mp.comp_result_lvl = View<MPComponent_Result_Lvl>(views, "MP_Result_Lvl", vc);
        mp.comp_result_char = View<MPComponent_Result_Char>(views, "MP_Result_Char", vc);
        mp.comp_web = View<WebviewComponent>(views, "Webview", vc);
        Fill(mp);

        Fill(Add<UfoController>(root));
        EffectsController eff = Add<EffectsController>(root);
        eff.view = view;
        Placeholders.FillLists(Fill(eff).eff, 4);
        Fill(Add<EnvironmentController>(root));
        DebugTestUIController debug = Add<DebugTestUIController>(root);
        debug.view = tiles;
        debug.ui = ui;
        Fill(debug);
    }

    // Which components each view shows (the scene data of the view stack).
    static List<GenericMenuViewClass> ViewTable()
    {
        string[][] table =
        {
            new[] { "INTRO" },
            new[] { "Start", "Start", "Top" },
            new[] { "Game", "Game", "Top" },
            new[] { "Game_mp", "Game", "Surv", "Top" },
            new[] { "Wheel", "Wheel" }, new[] { "GameOver", "GameOver" }, new[] { "Result", "Result", "Top" },
            new[] { "Gallery", "Gallery", "Top" }, new[] { "Gallery_Info", "Gallery_Info" },
            new[] { "Achievement", "Achievement" }, new[] { "Settings", "Settings" }, new[] { "Settings_Language", "Settings_Language" },
            new[] { "IAP", "IAP" }, new[] { "Theme", "Theme" }, new[] { "Theme_Loading_Game", "Theme_Loading_Game" },
            new[] { "Popup", "Popup" }, new[] { "Popup_Gem", "Popup_Gem" }, new[] { "Popup_Bundle", "Popup_Bundle" },
            new[] { "Popup_Rating", "Popup_Rating" }, new[] { "Popup_Comment", "Popup_Comment" }, new[] { "Popup_MP", "Popup_MP" },
            new[] { "Daily_Reward", "Daily_Reward" }, new[] { "UFO_Gem", "UFO_Gem" }, new[] { "UFO_IAP", "UFO_IAP" },
            new[] { "Headstart_DC", "Headstart_DC" }, new[] { "Headstart_Upgrade", "Headstart_Upgrade" },
            new[] { "Gift_Code", "Gift_Code" }, new[] { "Connecting", "Connecting" }, new[] { "Logging_In", "Logging_In" },
            new[] { "MP_Main", "MP_Main", "MP_Top" }, new[] { "MP_Char", "MP_Char", "MP_Top" }, new[] { "MP_Skin", "MP_Skin", "MP_Top" },
            new[] { "MP_Join", "MP_Join", "MP_Top" }, new[] { "MP_Lobby", "MP_Lobby" }, new[] { "MP_Result", "MP_Result" },
            new[] { "MP_Result_Place", "MP_Result_Place" }, new[] { "MP_Result_Lvl", "MP_Result_Lvl" },
            new[] { "MP_Result_Char", "MP_Result_Char" }, new[] { "Webview", "Webview" },
        };
        List<GenericMenuViewClass> l = new List<GenericMenuViewClass>();
        foreach (string[] row in table)
        {
            GenericMenuViewClass c = new GenericMenuViewClass { menuView = row[0] };
            for (int i = 1; i < row.Length; i++) c.l_components.Add(row[i]);
            l.Add(c);
        }
        return l;
    }

    // The player's board: cells, pools of tiles, the selector and indicators.
    static TileViewController Board(Transform _parent, string _name, int _size)
    {
        TileViewController tv = Add<TileViewController>(_parent, _name);
        tv.size_x = tv.size_y = _size;
        tv.go_parent = Placeholders.Child(tv.transform, "go_parent");
        for (int y = 0; y < _size; y++)
            for (int x = 0; x < _size; x++)
            {
                Transform cell = Placeholders.Child(tv.go_parent.transform, "cell_" + x + "_" + y).transform;
                cell.localPosition = new Vector3(x * 100, -y * 100, 0);
                tv.trans_tiles.Add(cell);
            }
        tv.pool_buildings = Pool(tv.go_parent.transform, "pool_buildings", 24);
        tv.pool_stones = Pool(tv.go_parent.transform, "pool_stones", 8);
        tv.pool_diamonds = Pool(tv.go_parent.transform, "pool_diamonds", 8);
        tv.pool_bombs = Pool(tv.go_parent.transform, "pool_bombs", 8);
        for (int i = 0; i < 16; i++)
            tv.l_lightSch.Add(new TileViewController.LightSchedule { range_night_start = new Range_Float(), range_night_end = new Range_Float() });
        tv.shadow_mover = Add<SpriteRenderer>(tv.transform, "shadow_mover").gameObject.AddComponent<TestSpriteLogger>();
        tv.shadow_mover.spr.sprite = Placeholders.BlankSprite("shadow");
        tv.anim = Fill(Add<UITweenerAnimation>(tv.transform, "anim"));
        Clips(tv.anim, "Start", "Start_MP");
        Fill(tv);
        return tv;
    }

    static TileViewController.TileViewPool Pool(Transform _parent, string _name, int _count)
    {
        TileViewController.TileViewPool pool = new TileViewController.TileViewPool { parent = Placeholders.Child(_parent, _name).transform, items = new List<TileView>() };
        for (int i = 0; i < _count; i++)
        {
            TileView v = Fill(Add<TileView>(pool.parent, "tile"));
            Clips(v.anim, "Create", "CreateBySkill", "Destroy", "DestroyBySkill", "Merged", "Move", "Swap");
            pool.items.Add(v);
        }
        return pool;
    }

    static TileViewController_Ghost Ghost(Transform _parent, TileViewController _self, int _i)
    {
        TileViewController_Ghost g = Add<TileViewController_Ghost>(_parent, "ghost_" + _i);
        g.viewController = _self;
        g.d_tvc = _self;
        g.go_parent = Placeholders.Child(g.transform, "go_parent");
        for (int i = 0; i < 16; i++) g.trans_tiles.Add(Placeholders.Child(g.go_parent.transform, "cell_" + i).transform);
        g.pool_buildings = Pool(g.go_parent.transform, "pool_buildings", 24);
        g.pool_stones = Pool(g.go_parent.transform, "pool_stones", 8);
        g.pool_diamonds = Pool(g.go_parent.transform, "pool_diamonds", 8);
        g.pool_bombs = Pool(g.go_parent.transform, "pool_bombs", 8);
        return Fill(g);
    }

    // The prize wheel: each button in the panel that it shows and hides, five slices and their colours, and the spin's
    // speeds and curves (inspector values).
    static void Wheel(WheelComponent _c)
    {
        _c.btn.transform.SetParent(_c.go_noAD.transform, false);
        _c.btn_AD.transform.SetParent(_c.go_AD.transform, false);
        _c.btn_AD_close.transform.SetParent(_c.go_AD_close.transform, false);
        _c.btn_yes.transform.SetParent(_c.go_ask.transform, false);
        _c.btn_no.transform.SetParent(_c.go_ask.transform, false);
        Clips(_c.anim, "closeDialog");
        WheelController _w = _c.wheel;
        for (int i = 0; i < 5; i++)
        {
            WheelReward r = Fill(Add<WheelReward>(_w.board.trans_parent, "reward_" + i));
            Clips(r.anim, "Reward");
            _w.l_rewards.Add(r);
        }
        _w.col_bg = new[] { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue };
        Clips(_w.anim, "Reward");
        _w.curve_gainVelocity = AnimationCurve.Linear(0, 0, 1, 1);
        _w.curve_pinAngle = AnimationCurve.EaseInOut(0, 1, 1, 0);
        _w.range_gainVelocityTime = new Range_Float { from = 0.5f, to = 1f };
        _w.range_gainFinalVelocity = new Range_Float { from = 720, to = 1080 };
        _w.range_loseVelocity_flat = new Range_Float { from = 360, to = 540 };
        _w.range_loseFinalVelocity_flat = new Range_Float { from = 360, to = 540 };
        _w.range_loseVelocityTime_curve = new Range_Int(2, 3);
    }

    // A view component, known to the view stack by its name.
    static T View<T>(Transform _parent, string _name, GenericMenuViewController _vc, params string[] _clips) where T : GenericMenuViewComponent
    {
        T c = Add<T>(_parent, _name);
        c.menuViewComponentType = _name;
        c.menuViewController = _vc;
        c.anim = Add<UITweenerAnimation>(c.transform, "anim");
        Clips(c.anim, _clips);
        return Fill(c);
    }

    static void Clips(UITweenerAnimation _anim, params string[] _names)
    {
        foreach (string n in _names) _anim.l_animations.Add(new UITweenerCollection { s_name = n });
    }

    static T Add<T>(Transform _parent, string _name = null) where T : Component
    {
        return Placeholders.Child(_parent, _name ?? typeof(T).Name).AddComponent<T>();
    }

    static T Fill<T>(T _comp) where T : Component { return Placeholders.Fill(_comp); }
}
