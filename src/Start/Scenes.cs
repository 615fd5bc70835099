// The start: what each scene of the game holds, built in code (there are no scene files). Each scene is a method that
// creates its root objects with the real components and sets the references and the few inspector values that the
// game needs; the rest gets blank placeholders (Placeholders.Fill).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
    public static readonly string[] Themes = { "US", "RU", "UK" };

    public static void Register()
    {
        Host.RegisterScene("boot", Boot);
        Host.RegisterScene("start", StartScene);
        Host.RegisterScene("loading", Loading);
        foreach (string theme in Themes)
        {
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
        // The shop's bundles and the offer popups: each product's art (blank) and its text keys, named after it.
        foreach (string b in new[] { "headstartBuilding", "doubleGem", "freeItemTwoTimes", "freeItemTwoTimesSale", "freeItemFiveTimes",
            "freeItemTwoTimesUpgrade", "freeItemTwoTimesUpgradeSale", "bundle1", "bundle2", "bundle3" })
            res.l_bundle.Add(new ResourceController.IAPBundleEntry { ID = b, s_sprName = b, s_title = b, s_desc = b, s_poster_title = b, s_poster_desc = b });
        Fill(res);
        Fill(Add<AdsController>(root));
        Fill(Add<ASCSDKBridge>(root));
        Fill(Add<ClientServerController>(root));
        Fill(Add<DailyRewardController>(root));
        Fill(Add<NotificationController>(root));
        LocalizationController loc = Add<LocalizationController>(root);
        loc.csv = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Localization.csv")));
        Fill(loc);
        Fill(new GameObject("AudioSet").AddComponent<AudioSet>());
        Fill(Add<PriceController>(root));
        Fill(Add<EnergyController>(root));
        Fill(Add<SessionController>(root));
        Fill(Add<PUNConnection>(root));
        Fill(Add<PUNRoomHandler>(root));
        // The Photon tester overlay: its content but the player list folds under go_hide, the log and info panes hold
        // their labels, a row of the player list has its name and colour.
        PUNConnectionTester tester = Add<PUNConnectionTester>(root);
        PUNConnectionTester.Page_PUN pun = tester.p_pun;
        pun.prefab_name = Host.NewPrefab("prefab_name");
        Add<UILabel>(pun.prefab_name.transform, "lbl_name");
        Add<UISprite>(pun.prefab_name.transform, "spr_color");
        Fill(tester);
        foreach (Transform t in new List<Transform>(pun.go_parent.GetComponentsInChildren<Transform>(true)))
            if (t.parent == pun.go_parent.transform && t != pun.go_hide.transform && t != pun.btn_hide.transform && t != pun.grid_name.transform)
                t.SetParent(pun.go_hide.transform, false);
        Into(pun.go_log, pun.lbl_log);
        Into(pun.go_info, pun.lbl_info);
        foreach (UIInput i in tester.GetComponentsInChildren<UIInput>(true)) Labelled(i);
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
        glob.gameObject.tag = "GlobalUI";
        GenericMenuViewController vc = Add<GenericMenuViewController>(glob.transform, "viewController");
        glob.viewController = vc;
        glob.cam = Add<UICamera>(glob.transform, "cam");
        glob.cam.gameObject.AddComponent<Camera>();
        glob.comp_start = View<StartComponent>(glob.transform, "Start", vc, "TitleStartOpen", "TitleStartClose", "StartOpen", "StartClose");
        // The title's buttons and the continue panel's, each in the layer that ShowCont slides in and out.
        StartComponent start = glob.comp_start;
        Into(start.go_title, start.btn_sp, start.btn_mp);
        Into(start.go_sp, start.btn_sp_back, start.btn_sp_new, start.btn_sp_cont);
        glob.comp_top = View<TopComponent>(glob.transform, "Top", vc, "start", "DiscountInGame", "DiscountOutGame");
        // The bar's buttons sit in the holders that it shows or hides.
        TopComponent top = glob.comp_top;
        foreach (KeyValuePair<GenericMenuViewBtn, GameObject> b in new Dictionary<GenericMenuViewBtn, GameObject> {
            { top.btn_gallery, top.go_gallery }, { top.btn_daily, top.go_daily }, { top.btn_ach, top.go_ach }, { top.btn_home, top.go_home },
            { top.btn_settings, top.go_settings }, { top.btn_theme, top.go_theme }, { top.btn_themeSale, top.go_themeSale },
            { top.btn_gift, top.go_gift }, { top.btn_shop, top.go_shop } })
            b.Key.transform.SetParent(b.Value.transform, false);
        // The theme sale flag holds its picture, price and time.
        Into(top.go_themeSale, top.spr_themeSale, top.lbl_themeSale_price, top.lbl_themeSale_timeLeft);
        glob.comp_ach = View<AchievementComponent>(glob.transform, "Achievement", vc);
        glob.comp_ach.scroll_item = glob.comp_ach.panel_item.gameObject.AddComponent<UIScrollView>();
        AchievementItemView row = glob.comp_ach.prefab_item;
        row.btn_reward.gameObject.AddComponent<UIButtonColors>();
        Into(row.go_reward_coin, row.lbl_reward_coin, row.spr_reward_coin);
        Into(row.go_reward_mpCoin, row.lbl_reward_mpCoin);
        glob.comp_setting = View<SettingsComponent>(glob.transform, "Settings", vc);
        // The Play Games and restore buttons sit in the holders that the settings show or hide.
        Into(glob.comp_setting.go_gpgs, glob.comp_setting.btn_gpgs, glob.comp_setting.spr_gpgs);
        Into(glob.comp_setting.go_restore, glob.comp_setting.btn_restore);
        View<SettingsLanguageComponent>(glob.transform, "Settings_Language", vc);
        glob.comp_shop = View<ShopComponent>(glob.transform, "IAP", vc);
        glob.comp_shop.btn_AD.AddComponent<UIButtonColors>();
        glob.comp_theme = View<ThemeComponent>(glob.transform, "Theme", vc);
        foreach (string t in Themes) glob.comp_theme.l_btns.Add(ThemeBtn(glob.comp_theme.go_root.transform, t));
        glob.comp_theme.btn_buyAll = ThemeBtn(glob.comp_theme.go_root.transform, "ALL");
        glob.comp_popup_bundle = View<PopupPackageComponent>(glob.transform, "Popup_Bundle", vc);
        Into(glob.comp_popup_bundle.go_discount, glob.comp_popup_bundle.lbl_discount);
        glob.comp_gift_code = View<PopupGiftCodeComponent>(glob.transform, "Gift_Code", vc);
        Fill(glob);
    }

    // A theme's button: the select button is its own panel; the prices and the buy buttons sit in the buy panel
    // (theme_RU/go_buy/btn_coin), shown only while the theme is for sale; the sale tags, with their discount and
    // time, start closed.
    static ThemeComponent_Btn ThemeBtn(Transform _parent, string _theme)
    {
        ThemeComponent_Btn b = Add<ThemeComponent_Btn>(_parent, "theme_" + _theme);
        if (_theme != "ALL") b.s_theme = _theme;
        Fill(b);
        b.go_select = b.btn_select.gameObject;
        Into(b.go_buy, b.lbl_iap, b.lbl_coin, b.btn_iap, b.btn_coin);
        Into(b.go_sale, b.lbl_sale, b.lbl_saleTimeLimit, b.table_sale);
        Into(b.go_sale_coin, b.lbl_sale_coin, b.lbl_saleTimeLimit_coin, b.table_sale_coin);
        b.go_sale.SetActive(false);
        b.go_sale_coin.SetActive(false);
        return b;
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
        // The theme's UI camera handles the touches (UICamera.eventHandler: an IAP purchase runs on it).
        Add<UICamera>(root, "cam").gameObject.AddComponent<Camera>();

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
        ui.statusBar = new StatusBarHidden();
        Transform views = Placeholders.Child(root, "Views").transform;
        ui.comp_game = View<GameComponent>(views, "Game", vc);
        ui.comp_game.view = tiles;
        Powers(ui.comp_game);
        ui.comp_wheel = View<WheelComponent>(views, "Wheel", vc);
        ui.comp_gallery_info = View<GalleryInfoComponent>(views, "Gallery_Info", vc);
        ui.comp_popup = View<PopupComponent>(views, "Popup", vc);
        ui.comp_popup_gem = View<PopupGemComponent>(views, "Popup_Gem", vc);
        ui.comp_daily_reward = View<UFOGemComponent>(views, "Daily_Reward", vc);
        ui.comp_ufo_gem = View<UFOGemComponent>(views, "UFO_Gem", vc);
        ui.comp_ufo_iap = View<UFOIAPComponent>(views, "UFO_IAP", vc);
        ui.comp_popup_rating = View<PopupRatingComponent>(views, "Popup_Rating", vc);
        ui.comp_popup_comment = View<PopupCommentComponent>(views, "Popup_Comment", vc);
        ui.comp_surv = Placeholders.FillLists(View<MPComponent_Surv>(views, "Surv", vc), 4);
        Clips(ui.comp_surv.anim_time, "countDown");
        Clips(ui.comp_surv.anim_arrow, "changeDirection");
        foreach (MPView_Surv v in ui.comp_surv.l_views) { Clips(v.anim, "GameOver"); Clips(v.anim_skill, "Start"); }
        ui.comp_mp_top = View<MPComponent_Top>(views, "MP_Top", vc);
        ui.comp_popup_mp = View<MPComponent_Popup>(views, "Popup_MP", vc);
        ui.comp_headstart_up = View<HeadstartComponent_Upgrade>(views, "Headstart_Upgrade", vc);
        ui.comp_headstart_dc = View<HeadstartComponent_DC>(views, "Headstart_DC", vc);
        Gallery(View<GalleryComponent>(views, "Gallery", vc), ui, _theme);
        Wheel(ui.comp_wheel);
        Popups(ui);
        View<GameOverComponent>(views, "GameOver", vc);
        View<ResultComponent>(views, "Result", vc);
        View<GenericMenuViewComponent>(views, "Connecting", vc);
        View<GenericMenuViewComponent>(views, "Logging_In", vc);
        View<GenericMenuViewComponent>(views, "Theme_Loading_Game", vc);
        Fill(ui);
        // The gem and coin trails: their particles and their flight.
        foreach (TrailVFX trail in new[] { ui.trail_gem, ui.trail_coin })
        {
            trail.ps = new[] { Add<ParticleSystem>(trail.transform, "ps") };
            Clips(trail.anim, TrailVFX.EFF);
        }
        // The result's "new record" badge (art in the scene), as a label that the screen shows.
        Add<UILabel>(views.GetComponentInChildren<ResultComponent>(true).go_newRecord.transform, "lbl_newRecord").text = "New record";

        UIController_MP mp = Add<UIController_MP>(root);
        mp.comp_top = ui.comp_mp_top;
        mp.comp_surv = ui.comp_surv;
        mp.comp_main = View<MPComponent_Main>(views, "MP_Main", vc, "matchOpen", "matchClose", "customOpen", "customClose");
        // The MP views' lists (skills, energy hearts, player slots) hold up to the maximum energy of 5.
        mp.comp_char = Placeholders.FillLists(View<MPComponent_Char>(views, "MP_Char", vc, "changeChar", "levelup", "unlockChar"), 5);
        // A listed character's skill list (Chars.ids order) holds an item per skill with a demo.
        for (int i = 0; i < Chars.ids.Length; i++)
            foreach (ResourceController.YTEntry e in ResourceController.Instance.l_ytEntries.FindAll(e => e.s_cID == Chars.ids[i]))
                mp.comp_char.l_skill[i].l_items.Add(SkillItem(mp.comp_char.l_skill[i].transform, e.i_index));
        Clips(mp.comp_char.twn_tut, "Tutorial_1", "Tutorial_2", "Tutorial_End");
        mp.comp_skin = Placeholders.FillLists(View<MPComponent_Skin>(views, "MP_Skin", vc, "changeChar", "unlockSkin"), 5);
        Clips(mp.comp_skin.twn_tut, "Tutorial_1", "Tutorial_End");
        mp.comp_join = View<MPComponent_Join>(views, "MP_Join", vc);
        // An input shows its text on its label.
        mp.comp_join.input_pw.label = mp.comp_join.lbl_pw;
        mp.comp_main.input_name.label = mp.comp_main.lbl_name;
        mp.comp_lobby = Placeholders.FillLists(View<MPComponent_Lobby>(views, "MP_Lobby", vc), 4);
        foreach (MPComponent_Lobby_PlayerDisplay d in mp.comp_lobby.l_display) Clips(d.anim, "animation_0");
        mp.comp_lobby.btn_start.gameObject.AddComponent<UIButtonColors>();
        mp.comp_result = Placeholders.FillLists(View<MPComponent_Result>(views, "MP_Result", vc, "nextBtn"), 4);
        foreach (MPComponent_Result_PlayerDisplay d in mp.comp_result.l_display) Clips(d.anim, "Show", "ShowReward");
        mp.comp_result_place = View<MPComponent_Result_Place>(views, "MP_Result_Place", vc, "winOpen", "loseOpen", "nextBtn");
        mp.comp_result_lvl = View<MPComponent_Result_Lvl>(views, "MP_Result_Lvl", vc, "levelup", "nextBtn");
        mp.comp_result_char = View<MPComponent_Result_Char>(views, "MP_Result_Char", vc, "adsBtnOpen", "adsBtnClose", "nextBtn", "resetcharExp", "charAddExp");
        mp.comp_web = View<WebviewComponent>(views, "Webview", vc);
        // The first-win bonus on the MP menu: ready, or the time left.
        MPComponent_WinBonus bonus = View<MPComponent_WinBonus>(views, "MP_WinBonus", vc);
        Into(bonus.go_off, bonus.lbl_timeleft);
        Fill(mp);
        Multiplayer(mp);

        // The saucer is the Game view's UFO button, in a holder that the UfoController shows while it flies.
        UfoController ufo = Add<UfoController>(root);
        ufo.go_ufo = ui.comp_game.btn_ufo.gameObject;
        (ufo.twn = Add<TweenPosition>(ufo.transform, "twn")).enabled = false;
        ufo.go_ufo.transform.SetParent(Placeholders.Child(ui.comp_game.go_root.transform, "ufo").transform, false);
        Clips(Fill(ufo).anim, "Play");
        EffectsController eff = Add<EffectsController>(root);
        eff.view = view;
        Placeholders.FillLists(Fill(eff).eff, 4);
        Fill(Add<EnvironmentController>(root));
        DebugTestUIController debug = Add<DebugTestUIController>(root);
        debug.view = tiles;
        debug.ui = ui;
        Fill(debug);
        // The debug panel: its buttons and inputs have labels (an option button shows its state on its label); its sky is
        // the board's, with tints for the day.
        foreach (UIButtonColors b in debug.p_settings.parent.GetComponentsInChildren<UIButtonColors>(true))
            Add<UILabel>(b.transform, "lbl");
        Add<UILabel>(debug.p_settings.item_label.transform, "lbl");
        foreach (UIInput i in debug.p_settings.parent.GetComponentsInChildren<UIInput>(true)) Labelled(i);
        debug.p_settings.sky = tiles.sky;
        debug.p_settings.sky.tints_tile.AddRange(new[] { Color.white, new Color(1f, 0.8f, 0.6f), new Color(0.4f, 0.45f, 0.7f), new Color(0.9f, 0.85f, 1f) });
        // The panel's frame stats, under its "Stat" holder: each field has a digit object per digit and place.
        GameObject stat = Placeholders.Child(debug.p_settings.opts.go_stat.transform, "TestStatUI");
        stat.SetActive(false);
        TestStatUI stats = stat.AddComponent<TestStatUI>();
        foreach (FieldInfo f in typeof(TestStatUI).GetFields())
            if (f.FieldType == typeof(TestStatUINumField)) f.SetValue(stats, Placeholders.FillLists(Add<TestStatUINumField>(stat.transform, f.Name), 10));
        stat.SetActive(true);

        // The idle saver (a move only marks the save pending) and the graphics quality switch.
        FrameRateController frame = Add<FrameRateController>(root);
        frame.uiController = ui;
        frame.viewController = tiles;
        frame.ufoController = ufo;
        frame.inputController = InputController.Instance;
        Fill(Add<QualityController>(root));
    }

    // A skill of a character's list: its details tween and the clips that open and close them.
    static MPComponent_Char_Skill_Item SkillItem(Transform _list, int _index)
    {
        MPComponent_Char_Skill_Item item = Add<MPComponent_Char_Skill_Item>(_list, "skill_" + _index);
        item.twn_details = Add<TweenScale>(item.transform, "twn_details");
        Clips(Fill(item).anim, "Details", "Details_Active", "Close", "Details_Close");
        return item;
    }

    // The gallery: a button per building level, holding the building, a "?" until it is reached and a "new" marker.
    // The gallery's detail page and the headstart upgrade offer show the theme's buildings.
    static void Gallery(GalleryComponent _gallery, UIController _ui, string _theme)
    {
        List<TileView> buildings = new List<TileView>();
        for (int i = 1; i <= GameSettings.Instance.i_levels; i++)
        {
            TileView prefab = Fill(Host.NewPrefab(_theme + "_building_" + i).AddComponent<TileView>());
            prefab.spr_building.sprite = ResourceController.Instance.GetBuildingSprite(_theme, i);
            prefab.lbl_lvl.text = i.ToString();
            buildings.Add(prefab);

            GenericMenuViewBtn b = Add<GenericMenuViewBtn>(_gallery.go_root.transform, "building_" + i);
            b.menuViewBtnType = "Generic";
            b.gameObject.AddComponent<BoxCollider>();
            _gallery.l_btns.Add(b);
            TileView tile = Fill(Add<TileView>(b.transform, "tile"));
            tile.spr_building.sprite = prefab.spr_building.sprite;
            tile.lbl_lvl.text = i.ToString();
            _gallery.l_tiles.Add(tile);
            _gallery.l_unknown.Add(Add<UILabel>(b.transform, "unknown").gameObject);
            _gallery.l_unknown[i - 1].GetComponent<UILabel>().text = "?";
            _gallery.l_new.Add(Add<UILabel>(b.transform, "new").gameObject);
            _gallery.l_new[i - 1].GetComponent<UILabel>().text = "new";
        }
        _ui.comp_gallery_info.l_prefabs = buildings;
        _ui.comp_gallery_info.panel_scroll.gameObject.AddComponent<UIScrollView>();
        _ui.comp_headstart_up.l_prefabs = buildings;
    }

    // The prize wheel: five slices, each with its label; the spin's speeds; the spin, ad and ask buttons in the
    // holders that the wheel shows and hides.
    static void Wheel(WheelComponent _w)
    {
        WheelController wc = _w.wheel;
        for (int i = 0; i < 5; i++)
        {
            WheelReward r = Add<WheelReward>(wc.board.trans_parent, "slice_" + i);
            r.trans_pivot = Placeholders.Child(r.transform, "trans_pivot").transform;
            r.lbl = Add<UILabel>(r.trans_pivot, "lbl_reward");
            r.lbl_alwaysShown = Add<UILabel>(r.trans_pivot, "lbl_reward_always");
            r.spr = Add<UISprite>(r.trans_pivot, "spr");
            Clips(Fill(r).anim, "Reward");
            wc.l_rewards.Add(r);
        }
        wc.col_bg = new[] { Color.white, Color.white, Color.white, Color.white, Color.white };
        wc.curve_gainVelocity = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        wc.range_gainVelocityTime = new Range_Float { from = 0.5f, to = 1f };
        wc.range_gainFinalVelocity = new Range_Float { from = 720f, to = 900f };
        wc.range_loseVelocity_flat = new Range_Float { from = 200f, to = 300f };
        wc.range_loseFinalVelocity_flat = new Range_Float { from = 180f, to = 240f };
        wc.range_loseVelocityTime_curve = new Range_Int { from = 2, to = 3 };
        Clips(wc.anim, "Reward");
        Clips(_w.anim, "closeDialog");
        Clips(_w.anim_ask, "start", "close");
        _w.btn.transform.SetParent(Placeholders.Child(_w.go_root.transform, "go_btn").transform, false);
        _w.btn_AD.transform.SetParent(Placeholders.Child(_w.go_root.transform, "go_btn_AD").transform, false);
        Into(_w.go_AD, _w.go_AD_close.transform);
        Into(_w.go_AD_close, _w.btn_AD_close);
        Into(_w.go_ask, _w.btn_yes, _w.btn_no);
    }

    // The popups' buttons and labels, each in the holder that its Init shows or hides: yes and ad in the two-button
    // panel (Popup_Gem/go_root/go_double/go_Yes/btn_yes), ok in the one-button panel; an ad button holds its sprite
    // and collider.
    static void Popups(UIController _ui)
    {
        PopupComponent p = _ui.comp_popup;
        Into(p.go_double, p.go_yes.transform, p.go_ad.transform, p.btn_no, p.lbl_no);
        Into(p.go_yes, p.btn_yes, p.lbl_yes);
        Into(p.go_ad, p.btn_ad);
        Into(p.btn_ad.gameObject, p.spr_ad, p.col_ad);
        Into(p.go_single, p.btn_ok, p.lbl_ok);
        PopupGemComponent g = _ui.comp_popup_gem;
        Into(g.go_double, g.go_Yes.transform, g.go_AD.transform, g.btn_no, g.lbl_no);
        Into(g.go_Yes, g.btn_yes, g.lbl_yes);
        Into(g.go_AD, g.btn_AD);
        Into(g.btn_AD.gameObject, g.spr_ad, g.col_ad);
        Into(g.go_single, g.btn_ok, g.lbl_ok);
        foreach (UFOGemComponent u in new[] { _ui.comp_daily_reward, _ui.comp_ufo_gem })
        {
            Into(u.go_double, u.btn_noAD, u.btn_AD);
            Into(u.btn_AD.gameObject, u.spr_ad, u.col_ad);
            Into(u.go_single, u.btn_ok, u.lbl_ok);
        }
        MPComponent_Popup m = _ui.comp_popup_mp;
        Into(m.go_sad, m.lbl_sad, m.btn_ad);
        Into(m.go_skin, m.lbl_price, m.btn_skin);
    }

    // The multiplayer views' parts, each in the holder that the view shows or hides: the prices of a level-up, an
    // unlock or a skin in their panels (MP_Char/go_root/go_char_unlock/go_char_unlock_coin/lbl_char_unlock_coin),
    // the refill, energy, store, next and tutorial panels, the lobby's host and join buttons, the results' buttons
    // and places, the menu's match and custom panels, the match's stone timer and idle warning.
    static void Multiplayer(UIController_MP _mp)
    {
        MPComponent_Char c = _mp.comp_char;
        Into(c.go_char_lvl_up, c.btn_char_lvlUp, c.go_char_lvl_up_IAP.transform, c.go_char_lvl_up_coin.transform, c.go_char_lvl_up_mpCoin.transform, c.go_char_lvl_up_sale.transform);
        Into(c.go_char_lvl_up_IAP, c.lbl_char_lvl_up_IAP);
        Into(c.go_char_lvl_up_coin, c.lbl_char_lvl_up_coin, c.spr_char_lvl_up_coin);
        Into(c.go_char_lvl_up_mpCoin, c.lbl_char_lvl_up_mpCoin);
        Into(c.go_char_lvl_up_sale, c.lbl_char_lvl_up_sale, c.lbl_char_lvl_up_sale_time);
        Into(c.go_char_unlock, c.btn_char_unlock, c.go_char_unlock_IAP.transform, c.go_char_unlock_coin.transform, c.go_char_unlock_mpCoin.transform, c.go_char_unlock_sale.transform);
        Into(c.go_char_unlock_IAP, c.lbl_char_unlock_IAP);
        Into(c.go_char_unlock_coin, c.lbl_char_unlock_coin, c.spr_char_unlock_coin);
        Into(c.go_char_unlock_mpCoin, c.lbl_char_unlock_mpCoin);
        Into(c.go_char_unlock_sale, c.lbl_char_unlock_sale, c.lbl_char_unlock_sale_time);
        Into(c.go_char_energy, c.btn_char_energy_refill, c.go_char_energy_full.transform, c.go_char_energy_used.transform, c.go_char_energy_empty.transform);
        Into(c.go_char_energy_full, c.l_energy_full.ToArray());
        Into(c.go_char_energy_used, c.l_energy_used.ToArray());
        Into(c.go_char_energy_used, c.lbl_char_energy_used_recharge);
        Into(c.go_char_energy_empty, c.l_energy_empty.ToArray());
        Into(c.go_char_energy_empty, c.lbl_char_energy_empty_recharge);
        Into(c.go_char_app, c.btn_char_app, c.tex_char_app);
        Into(c.prefab_char_btn.go_sale, c.prefab_char_btn.lbl_sale, c.prefab_char_btn.lbl_saleTimeLimit);
        MPComponent_Skin s = _mp.comp_skin;
        Into(s.go_char_lv, s.lbl_char_lv);
        Into(s.go_char_unlock, s.btn_char_unlock, s.go_char_unlock_IAP.transform, s.go_char_unlock_coin.transform, s.go_char_unlock_mpCoin.transform, s.go_char_unlock_sale.transform);
        Into(s.go_char_unlock_IAP, s.lbl_char_unlock_IAP);
        Into(s.go_char_unlock_coin, s.lbl_char_unlock_coin);
        Into(s.go_char_unlock_mpCoin, s.lbl_char_unlock_mpCoin);
        Into(s.go_char_unlock_sale, s.lbl_char_unlock_sale, s.lbl_char_unlock_sale_time);
        Into(s.go_char_energy, s.btn_char_energy_refill);
        Into(s.go_char_energy_left, s.l_char_energy_left.ToArray());
        Into(s.go_char_energy_left, s.lbl_char_energy_left);
        Into(s.go_char_app, s.btn_char_app, s.tex_char_app);
        Into(s.go_next, s.btn_next, s.lbl_next);
        Into(s.twn_tut.gameObject, s.btn_tut);
        // A skin button: its price and buy button in the panel of that price, the buy panel shown while it is selected.
        MPComponent_Skin_Btn k = s.prefab_char_btn;
        Into(k.go_buy, k.go_buy_IAP.transform, k.go_buy_mpCoin.transform, k.go_watch_AD.transform);
        Into(k.go_buy_IAP, k.lbl_buy_IAP, k.btn_buy);
        Into(k.go_buy_mpCoin, k.lbl_buy_mpCoin, k.btn_buy_coin);
        Into(k.go_watch_AD, k.lbl_AD_remaining, k.btn_ad);
        Into(k.go_sale, k.go_sale_discount.transform, k.go_sale_mpcoin.transform, k.lbl_sale_time);
        Into(k.go_sale_discount, k.lbl_sale);
        MPComponent_Lobby l = _mp.comp_lobby;
        Into(l.go_room_no, l.lbl_room_no);
        Into(l.go_start, l.btn_start, l.btn_cancel);
        Into(l.go_join, l.btn_join_cancel, l.go_forceStart.transform);
        Into(l.go_forceStart, l.btn_join_forceStart);
        MPComponent_Result r = _mp.comp_result;
        Into(r.go_public, r.go_public_next.transform);
        Into(r.go_public_next, r.btn_public_next);
        Into(r.go_private, r.btn_private_rematch, r.btn_private_home);
        Into(r.go_private, r.l_vote.ToArray());
        foreach (MPComponent_Result_PlayerDisplay d in r.l_display) Into(d.go_reward, d.lbl_reward);
        Into(_mp.comp_result_place.go_lose, _mp.comp_result_place.lbl_loserPlace, _mp.comp_result_place.lbl_loserPlaceTh);
        MPComponent_Result_Lvl v = _mp.comp_result_lvl;
        Into(v.go_mul_coin_up, v.lbl_mul_coin_up);
        Into(v.go_mul_charExp_up, v.lbl_mul_charExp_up);
        Into(v.go_next, v.btn_next);
        Into(_mp.comp_result_char.go_ad, _mp.comp_result_char.btn_ad, _mp.comp_result_char.btn_ad_no);
        Into(_mp.comp_result_char.go_next, _mp.comp_result_char.btn_replay, _mp.comp_result_char.btn_home);
        Into(_mp.comp_main.go_public, _mp.comp_main.btn_public, _mp.comp_main.btn_private);
        Into(_mp.comp_main.go_private, _mp.comp_main.btn_join, _mp.comp_main.btn_host, _mp.comp_main.btn_private_back);
        Into(_mp.comp_surv.go_stone_time, _mp.comp_surv.sld_stone_time);
        Into(_mp.comp_surv.go_idle, _mp.comp_surv.spr_idle, _mp.comp_surv.spr_idle_overlay);
    }

    // The game view's power bar and confirm bar: a power button is itself the button, in go_power (a single-player
    // part, in go_sp_B), its cost in go_cost and its free count in go_free; confirm and cancel each have a parent of their own in go_confirm. The tutorial
    // overlay and the double-gem badge hold their parts.
    static void Powers(GameComponent _g)
    {
        foreach (DebugTestUIPowerBtn p in new[] { _g.btn_rewind, _g.btn_remove, _g.btn_remove2, _g.btn_upgrade })
        {
            p.transform.SetParent(_g.go_power.transform, false);
            UnityEngine.Object.DestroyImmediate(p.btn.gameObject);
            UnityEngine.Object.DestroyImmediate(p.col.gameObject);
            p.btn = p.gameObject.AddComponent<GenericMenuViewBtn>();
            p.btn.menuViewBtnType = "Generic";
            p.col = p.gameObject.AddComponent<BoxCollider>();
            Into(p.go_cost, p.lbl_cost);
            Into(p.go_free, p.lbl_free);
        }
        Into(_g.go_sp_B, _g.go_power.transform);
        _g.btn_confirm.transform.SetParent(Placeholders.Child(_g.go_confirm.transform, "confirm").transform, false);
        _g.btn_confirm_cancel.transform.SetParent(Placeholders.Child(_g.go_confirm.transform, "cancel").transform, false);
        Into(_g.go_desc_select, _g.spr_desc_select, _g.lbl_desc_select);
        // The tutorial's text and pictures sit in its overlay, the double-gem time in its badge.
        Into(_g.go_tutorial, _g.lbl_tutorial, _g.go_tut1.transform, _g.go_tut2.transform);
        Into(_g.go_double_coin, _g.lbl_double_coin);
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
            new[] { "MP_Main", "MP_Main", "MP_Top", "MP_WinBonus" }, new[] { "MP_Char", "MP_Char", "MP_Top" }, new[] { "MP_Skin", "MP_Skin", "MP_Top" },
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
        tv.pool_stones = Pool(tv.go_parent.transform, "pool_stones", 24);
        tv.pool_diamonds = Pool(tv.go_parent.transform, "pool_diamonds", 24);
        tv.pool_bombs = Pool(tv.go_parent.transform, "pool_bombs", 24);
        for (int i = 0; i < 16; i++)
            tv.l_lightSch.Add(new TileViewController.LightSchedule { range_night_start = new Range_Float(), range_night_end = new Range_Float() });
        tv.shadow_mover = Add<SpriteRenderer>(tv.transform, "shadow_mover").gameObject.AddComponent<TestSpriteLogger>();
        tv.shadow_mover.spr.sprite = Placeholders.BlankSprite("shadow");
        tv.anim = Fill(Add<UITweenerAnimation>(tv.transform, "anim"));
        Clips(tv.anim, "Start", "Start_MP", "Swap", "ShakeL", "ShakeR", "ShakeT", "ShakeB");
        Fill(tv);
        Indicators<ItemDropIndicator_Tag>(tv.pool_tags, 16);
        Indicators<ItemDropIndicator_Highlight>(tv.pool_highlight, 16);
        // A pool that runs dry (the ghost boards in a match) copies these prefabs.
        foreach (TileView p in new[] { tv.prefab_tile_building, tv.prefab_tile_base, tv.prefab_tile_stone, tv.prefab_tile_diamond, tv.prefab_tile_bomb, tv.prefab_tile_indicator }) TileClips(p);
        return tv;
    }

    static TileViewController.TileViewPool Pool(Transform _parent, string _name, int _count)
    {
        TileViewController.TileViewPool pool = new TileViewController.TileViewPool { parent = Placeholders.Child(_parent, _name).transform, items = new List<TileView>() };
        for (int i = 0; i < _count; i++)
        {
            TileView v = Add<TileView>(pool.parent, "tile");
            v.twn_swap = Add<TweenTransformVariant>(v.transform, "twn_swap"); // DoSwap sets it as the variant
            Fill(v);
            TileClips(v);
            pool.items.Add(v);
        }
        return pool;
    }

    // A tile's animations; a bomb's ticking loops, slow and then, in its last seconds, fast.
    static void TileClips(TileView _v)
    {
        Clips(_v.anim, "Create", "CreateBySkill", "Destroy", "DestroyBySkill", "Merged", "Move", "Swap");
        _v.anim_bomb.AddClip(new AnimationClip { wrapMode = WrapMode.Loop }, "BombAnimation1");
        _v.anim_bomb.AddClip(new AnimationClip { wrapMode = WrapMode.Loop }, "BombAnimation2");
    }

    // The drop indicators (tags and tile highlights) that the board hands out in turn.
    static void Indicators<T>(TileViewController.IndicatorPool _pool, int _count) where T : ItemDropIndicator
    {
        for (int i = 0; i < _count; i++) _pool.items.Add(Fill(Add<T>(_pool.parent, "indicator")));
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
        Fill(g);
        Clips(g.anim, "Start", "Start_MP", "Swap");
        return g;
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

    // An input shows its text on its label: input_join on lbl_input_join.
    static void Labelled(UIInput _input)
    {
        _input.label = Add<UILabel>(_input.transform, "lbl_" + _input.name);
    }

    // Puts the parts into the holder that the code shows or hides with them.
    static void Into(GameObject _holder, params Component[] _parts)
    {
        foreach (Component c in _parts) c.transform.SetParent(_holder.transform, false);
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
