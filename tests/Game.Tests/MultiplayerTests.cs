using System.Linq;
using UnityEngine;
using Xunit;

// The multiplayer menu, characters, skins, public and private matches against AIs over the Photon
// stand-in, the Survival match, its results and the lost connection.
public class MultiplayerTests
{
    static PlayerData Data { get { return PlayerData.Instance; } }

    // Start > MP_Main on a fresh install.
    static Session MpMain()
    {
        Session s = Session.OnStart();
        Assert.True(GameHost.Tap("btn_mp"));
        GameHost.Wait(2);
        return s;
    }

    // From MP_Main to the character and then the skin screen, for a public match ("btn_public") or a private
    // one ("btn_host", "btn_join").
    static void ToSkin(string _mode)
    {
        if (_mode != "btn_public") { GameHost.Tap("btn_private"); GameHost.Wait(1); }
        Assert.True(GameHost.Tap(_mode));
        GameHost.Wait(2);
        Assert.True(GameHost.Tap("MP_Char/go_root/btn_next"));
        GameHost.Wait(2);
    }

    // The skin screen's go: the first time through its tutorial, whose tap leads on.
    static void Go()
    {
        Assert.True(GameHost.Tap("MP_Skin/go_root/go_next/btn_next"));
        GameHost.Wait(1.5f);
        GameHost.Tap("btn_tut");
        GameHost.Wait(2);
    }

    // A public match against three AIs, started.
    static Session PublicMatch()
    {
        Session s = MpMain();
        ToSkin("btn_public");
        Go();
        GameHost.Wait(10);
        Assert.Equal("Game_mp", s.Top);
        return s;
    }

    static GC.GC_Multiplayer Mp { get { return GameController.Instance.gc_multiplayer; } }

    // Taps the n-th child (from 0) of the named object, or the object of that name within it.
    static void TapChild(string _parent, int _n, string _name)
    {
        GameObject go = Host.Find(_parent).transform.GetChild(_n).Find(_name).gameObject;
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        Host.Frame();
    }

    // Btn_mp logs in and opens MP_Main with level and name; a typed name is kept across a relaunch, an
    // empty one is refused.
    [Fact]
    public void MpMenuShowsLevelAndKeepsAValidName()
    {
        Session s = MpMain();
        Assert.Equal("MP_Main", s.Top);
        Assert.True(ClientServerController.Instance.b_isLoggedIn);
        Assert.Contains("lbl_lvl: 1", s.Screen);
        Assert.Contains("lbl_name: " + Data.s_name, s.Screen);

        GameHost.Type("input_name", "Neo");
        Assert.Equal("Neo", Data.s_name);
        GameHost.Type("input_name", "   ");
        Assert.Equal("Popup", s.Top);
        Assert.Contains(Localization.Get("invalid_name"), s.Screen);
        Assert.Equal("Neo", Data.s_name);

        s.Boot();
        Assert.Equal("Neo", Data.s_name);
        s.NoErrors();
    }

    // Without a connection, or on a version below the multiplayer minimum (also one given in fewer parts), btn_mp
    // stays on Start with a popup.
    [Fact]
    public void MpMenuNeedsAConnectionAndTheMinimumVersion()
    {
        Session s = Session.OnStart();
        GameConfig config = GameSettings.Instance.config;
        string and = config.s_mp_min_ver_Android, ios = config.s_mp_min_ver_iOS;
        try
        {
            ConnectionTester.Instance.b_hasConnection = false;
            GameHost.Tap("btn_mp");
            GameHost.Wait(1);
            Assert.Contains("views: Start > Popup", s.Screen);
            Assert.Contains(Localization.Get("no_internet"), s.Screen);
            GameHost.Tap("Popup/go_root/go_single/btn_ok");
            GameHost.Wait(1);
            ConnectionTester.Instance.b_hasConnection = true;

            config.s_mp_min_ver_Android = config.s_mp_min_ver_iOS = "99.0.0";
            GameHost.Tap("btn_mp");
            GameHost.Wait(1);
            Assert.Contains("views: Start > Popup", s.Screen);
            Assert.Contains(Localization.Get("require_update"), s.Screen);
            GameHost.Tap("Popup/go_root/go_double/btn_no");
            GameHost.Wait(1);
            config.s_mp_min_ver_Android = config.s_mp_min_ver_iOS = "2.2";
            GameHost.Tap("btn_mp");
            GameHost.Wait(1);
            Assert.Contains(Localization.Get("require_update"), s.Screen);
        }
        finally
        {
            ConnectionTester.Instance.b_hasConnection = true;
            config.s_mp_min_ver_Android = and;
            config.s_mp_min_ver_iOS = ios;
        }
    }

    // MP_Char lists the characters; a selection is kept; a coin price refuses too little and takes the coins;
    // the MP-coin level-up takes its price; a used energy point comes back over time.
    [Fact]
    public void CharacterScreenSellsByPriceAndRefillsEnergy()
    {
        Session s = MpMain();
        GameHost.Tap("btn_public");
        GameHost.Wait(2);
        Assert.Equal("MP_Char", s.Top);
        Assert.Equal(4, Host.Find("grid_char_btn_US").transform.childCount);
        Assert.Contains("lbl_char_lvl: 1", s.Screen);
        // The first time, the tutorial leads through a skill's details to its demo, which plays in the web view.
        Assert.True(GameHost.Tap("skill_0/btn_details"));
        GameHost.Wait(1);
        Assert.True(GameHost.Tap("skill_0/btn_demo"));
        GameHost.Wait(1);
        Assert.Equal("Webview", s.Top);
        s.Key("Escape");
        Assert.Equal("MP_Char", s.Top);

        TapChild("grid_char_btn_US", 1, "btn_click");
        GameHost.Wait(1);
        Assert.Equal(Chars.flash, PlayerPrefs.GetString("s_lastSelectedChar"));
        Assert.Contains("lbl_char_unlock_coin: 25000", s.Screen);
        GameHost.Tap("btn_char_unlock");
        GameHost.Wait(1);
        Assert.Equal("Popup_Gem", s.Top);
        Assert.True(Data.IsCharLocked(Chars.flash));
        s.Key("Escape");

        Data.i_coins = 26000;
        GameHost.Tap("btn_char_unlock");
        GameHost.Wait(1);
        Assert.False(Data.IsCharLocked(Chars.flash));
        Assert.Equal(1000, Data.i_coins);

        // Catwoman is sold by purchase: her price shows, and the store answers unpaid.
        TapChild("grid_char_btn_US", 2, "btn_click");
        GameHost.Wait(1);
        Assert.Equal(Chars.catwoman, PlayerPrefs.GetString("s_lastSelectedChar"));
        Assert.Contains("lbl_char_unlock_IAP: " + IAPController.GetInstance().getStoreKitProductByID("coinPack2").metadata.localizedPriceString, s.Screen);
        GameHost.Tap("btn_char_unlock");
        GameHost.Wait(2);
        Assert.True(Data.IsCharLocked(Chars.catwoman));
        Assert.Contains("lbl_msg: " + Localization.Get("purchase_failed"), s.Screen);
        s.Key("Escape");

        // Wolverine with a full exp bar: level 2 costs 100 MP coins.
        TapChild("grid_char_btn_US", 0, "btn_click");
        Data.GetCharData(Chars.wolverine).f_exp = 100;
        Data.i_mpCoins = 50;
        TapChild("grid_char_btn_US", 0, "btn_click");
        GameHost.Wait(1);
        Assert.Contains("lbl_char_lvl_up_mpCoin: 100", s.Screen);
        GameHost.Tap("btn_char_lvlUp");
        GameHost.Wait(1);
        Assert.Equal("Popup", s.Top);
        Assert.Equal(1, Data.GetCharData(Chars.wolverine).i_lvl);
        s.Key("Escape");
        Data.i_mpCoins = 150;
        GameHost.Tap("btn_char_lvlUp");
        GameHost.Wait(1);
        Assert.Equal(2, Data.GetCharData(Chars.wolverine).i_lvl);
        Assert.Equal(50, Data.i_mpCoins);
        GameHost.Wait(1);
        Assert.Contains("lbl_mpCoin: 50", s.Screen);

        EnergyController.Instance.UseEnergy(Chars.wolverine);
        Assert.Equal(4, Data.GetCharData(Chars.wolverine).i_energyLeft);
        GameHost.Wait(GameSettings.Instance.GetCharEnergyRefreshTime() + 1);
        Assert.Equal(5, Data.GetCharData(Chars.wolverine).i_energyLeft);
        s.NoErrors();
    }

    // MP_Skin lists the character's skins; a locked skin is not kept as the selection; the ad skin counts
    // each ad watched and unlocks at its count.
    [Fact]
    public void SkinScreenUnlocksTheAdSkinByItsCount()
    {
        Session s = MpMain();
        ToSkin("btn_public");
        Assert.Equal("MP_Skin", s.Top);
        Assert.Equal(3, Host.Find("MP_Skin/go_root/grid_char_btn").transform.childCount);

        TapChild("MP_Skin/go_root/grid_char_btn", 2, "btn_select");
        GameHost.Wait(1);
        Assert.Equal(GameUtils.DefaultSkin(Chars.wolverine), UIController_MP.Instance.s_lastSelectedCharSkin);
        Assert.Contains("lbl_AD_remaining: 5", s.Screen);
        for (int i = 0; i < 4; i++) { TapChild("MP_Skin/go_root/grid_char_btn", 2, "go_buy/go_watch_AD/btn_ad"); GameHost.Wait(2); }
        Assert.Equal(4, Data.GetCurrentAdCount("s1_3"));
        Assert.Contains("lbl_AD_remaining: 1", s.Screen);
        Assert.True(Data.IsCharSkinLocked(Chars.wolverine, "s1_3"));
        TapChild("MP_Skin/go_root/grid_char_btn", 2, "go_buy/go_watch_AD/btn_ad");
        GameHost.Wait(2);
        Assert.False(Data.IsCharSkinLocked(Chars.wolverine, "s1_3"));
        Assert.Equal("s1_3", PlayerPrefs.GetString("s_lastSelectedCharSkin"));
        s.NoErrors();
    }

    static int[] Levels(TileMap _map)
    {
        return _map.ll_tiles.SelectMany(c => c.Select(t => t.level)).ToArray();
    }

    // A public match finds no open room, creates one, the AIs fill its seats over time and the match starts
    // on Game_mp with the three opponents' boards.
    [Fact]
    public void PublicMatchFillsTheRoomWithAIsAndStarts()
    {
        Session s = MpMain();
        ToSkin("btn_public");
        Go();
        Assert.Equal("MP_Lobby", s.Top);
        Assert.NotEmpty(PUNConnection.Instance.s_cachedRoomID);
        Assert.True(Mp.l_players.Count < 4);

        GameHost.Wait(10);
        Assert.Equal("Game_mp", s.Top);
        Assert.Equal(4, Mp.l_players.Count);
        Assert.Equal(3, Mp.l_players.Count(p => p.b_AI));
        Assert.Equal(3, ViewController.Instance.l_tileView_ghost.Count(g => g.go_parent.activeInHierarchy));
        Assert.Equal(3, GameController.Instance.gc_ghost.d_players.Count);
        Assert.Equal(GameMode.Survival, GameController.Instance.m_mode);
        s.NoErrors();
    }

    // The host's lobby shows the room code and starts with AIs named after their characters; a join by a
    // code that matches no room says so and leaves the lobby.
    [Fact]
    public void PrivateHostStartsWithAIsAndAWrongCodeIsNotFound()
    {
        Session s = MpMain();
        ToSkin("btn_host");
        Go();
        Assert.Equal("MP_Lobby", s.Top);
        Assert.Contains("lbl_room_no: Room # " + PUNConnection.Instance.s_cachedRoomID, s.Screen);
        GameHost.Wait(10);
        Assert.Equal("MP_Lobby", s.Top);
        GameHost.Tap("MP_Lobby/go_root/go_start/btn_start");
        GameHost.Wait(5);
        Assert.Equal("Game_mp", s.Top);
        Assert.Equal(3, Mp.l_players.Count(p => p.b_AI && !string.IsNullOrEmpty(p.s_name)));

        s = MpMain();
        ToSkin("btn_join");
        GameHost.Tap("MP_Skin/go_root/go_next/btn_next");
        GameHost.Wait(1.5f);
        GameHost.Tap("btn_tut");
        GameHost.Wait(2);
        Assert.Equal("MP_Join", s.Top);
        GameHost.Type("input_pw", "12345");
        GameHost.Tap("MP_Join/go_root/btn_confirm");
        GameHost.Wait(2);
        Assert.Equal("Popup", s.Top);
        Assert.Contains(Localization.Get("room_not_found"), s.Screen);
        Assert.DoesNotContain("MP_Lobby", s.Screen.Split('\n')[0]);
        s.NoErrors();
    }

    // Swipes play the own board, the AIs play theirs, merges pass stones to the others, skills fire, and the
    // match plays out until one board is left.
    [Fact]
    public void SurvivalMatchPlaysOutToTheLastBoard()
    {
        int skills = 0;
        System.Action<string, string, int, System.Collections.Generic.List<int>> count = (p, id, l, a) => skills++;
        GC.GC_Skill.OnUseSkill += count;
        try
        {
            Session s = PublicMatch();
            GameHost.Wait(5);
            string[] keys = { "UpArrow", "LeftArrow", "DownArrow", "RightArrow" };
            int[] before = Levels(GameController.Instance.gc_tileMap.self_tileMap);
            int moved = 0;
            for (int i = 0; i < 20; i++)
            {
                int[] b = Levels(GameController.Instance.gc_tileMap.self_tileMap);
                s.Key(keys[i % 4]);
                if (!b.SequenceEqual(Levels(GameController.Instance.gc_tileMap.self_tileMap))) moved++;
            }
            Assert.True(moved > 5);

            // Stones land on every cell of the own board: its pool holds a stone for each.
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++) GameController.Instance.gc_surv.AddStone(Mp.selfPlayer.s_uID, x, y, 1, 1, CreateType.Pass);
            PlayerState ai = Mp.l_players.First(p => p.b_AI);
            int[] aiBoard = Levels(GameController.Instance.gc_tileMap.TileMapOf(ai.s_uID));
            bool stones = false;
            for (int t = 0; t < 300 && !Mp.b_finished; t++)
            {
                GameHost.Wait(1);
                stones |= Mp.l_players.Any(p => Levels(GameController.Instance.gc_tileMap.TileMapOf(p.s_uID)).Any(l => GameUtils.GetTileType(l) == TileType.Stone));
            }
            Assert.True(Mp.b_finished);
            Assert.False(aiBoard.SequenceEqual(Levels(GameController.Instance.gc_tileMap.TileMapOf(ai.s_uID))));
            Assert.True(stones);
            Assert.True(skills > 0);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Mp.l_players.Select(p => p.i_place).OrderBy(p => p));
            Assert.Contains("MP_Result_Place", s.Screen.Split('\n')[0]);
            s.NoErrors();
        }
        finally { GC.GC_Skill.OnUseSkill -= count; }
    }

    // When the own board is lost the place shows, with the MP exp, character exp and MP coins of that place
    // (and a used energy point below first); the ad doubles the reward; replay goes back to the characters.
    [Fact]
    public void ResultsGiveThePlaceRewardAndTheAdDoublesIt()
    {
        Session s = PublicMatch();
        for (int t = 0; t < 300 && s.Top != "MP_Result_Place"; t++) GameHost.Wait(1);
        Assert.Equal("MP_Result_Place", s.Top);
        GameHost.Wait(2);
        int place = Mp.selfPlayer.i_place;
        int coins = GameSettings.Instance.GetRewardMPCoins(place);
        float charExp = GameSettings.Instance.GetRewardCharExp(place);
        Assert.Equal(30 + GameSettings.Instance.GetRewardExp(place), Data.f_mpExp);
        Assert.Equal(coins, Data.i_mpCoins);
        Assert.Equal(charExp, Data.GetCharData(Chars.wolverine).f_exp);
        Assert.Equal(place > 1 ? 4 : 5, Data.GetCharData(Chars.wolverine).i_energyLeft);

        GameHost.Tap("MP_Result_Place/go_root/btn_next");
        GameHost.Wait(3);
        Assert.Equal("MP_Result", s.Top);
        GameHost.Tap("MP_Result/go_root/go_public/go_public_next/btn_public_next");
        GameHost.Wait(3);
        Assert.Equal("MP_Result_Lvl", s.Top);
        GameHost.Tap("MP_Result_Lvl/go_root/go_next/btn_next");
        GameHost.Wait(3);
        Assert.Equal("MP_Result_Char", s.Top);
        Assert.Contains("lbl_coin_gain: +" + coins, s.Screen);

        GameHost.Tap("btn_ad");
        GameHost.Wait(3);
        Assert.Equal(2 * coins, Data.i_mpCoins);
        Assert.Equal(2 * charExp, Data.GetCharData(Chars.wolverine).f_exp);
        Assert.Contains("lbl_coin_gain: +" + 2 * coins, s.Screen);

        // Replay leaves the room: once the AIs have finished too.
        for (int t = 0; t < 300 && !Mp.b_finished; t++) GameHost.Wait(1);
        GameHost.Wait(5);
        GameHost.Tap("btn_replay");
        GameHost.Wait(2);
        Assert.Contains("views: Start > MP_Main > MP_Char", s.Screen);
        s.NoErrors();
    }

    // A public win pays the first-win bonus, which then waits eight hours: a second win in a row pays none, and
    // neither moves the daily reward's time. The AIs forfeit, so the own board is the last one left.
    [Fact]
    public void FirstWinBonusIsPaidOnceAndLeavesTheDailyReward()
    {
        Session s = MpMain();
        double daily = Data.d_dailyReward;
        GameHost.Tap("btn_public");
        GameHost.Wait(2);
        foreach (int bonus in new[] { GameSettings.Instance.GetMPCoin_FW(1), 0 })
        {
            Assert.True(GameHost.Tap("MP_Char/go_root/btn_next"));
            GameHost.Wait(2);
            Go();
            GameHost.Wait(10);
            foreach (PlayerState ai in Mp.l_players.Where(p => p.b_AI).ToList()) Mp.SendForfeit(ai.s_uID);
            GameHost.Wait(5);
            Assert.Equal(1, Mp.selfPlayer.i_place);
            Assert.Equal(bonus, Mp.resultData.i_coin_gain_fw);
            Assert.Equal(daily, Data.d_dailyReward);
            foreach (string next in new[] { "MP_Result_Place/go_root/btn_next", "MP_Result/go_root/go_public/go_public_next/btn_public_next", "MP_Result_Lvl/go_root/go_next/btn_next", "btn_ad_no", "btn_replay" })
            {
                GameHost.Tap(next);
                GameHost.Wait(3);
            }
            Assert.Equal("MP_Char", s.Top);
        }
        s.NoErrors();
    }

    // A lost connection in a lobby fails it; in a private match it offers the reconnect, whose rejoin finds
    // the room gone and goes back to MP_Main; a public match against AIs alone plays on locally.
    [Fact]
    public void LostConnectionFailsTheLobbyAndOffersTheReconnect()
    {
        Session s = MpMain();
        GameHost.Tap("btn_hide"); // unfolds the Photon tester overlay, whose btn_lost cuts the connection
        ToSkin("btn_host");
        Go();
        Assert.Equal("MP_Lobby", s.Top);
        GameHost.Tap("btn_lost");
        GameHost.Wait(2);
        Assert.Contains(Localization.Get("connection_error"), s.Screen);
        Assert.DoesNotContain("MP_Lobby", s.Screen.Split('\n')[0]);
        s.Key("Escape");

        GameHost.Tap("MP_Skin/go_root/go_next/btn_next");
        GameHost.Wait(2);
        GameHost.Tap("MP_Lobby/go_root/go_start/btn_start");
        GameHost.Wait(8);
        Assert.Equal("Game_mp", s.Top);
        GameHost.Tap("btn_lost");
        GameHost.Wait(2);
        Assert.Contains("views: Game_mp > Logging_In > Popup", s.Screen);
        Assert.Contains(Localization.Get("disconnected"), s.Screen);
        GameHost.Tap("Popup/go_root/go_double/go_yes/btn_yes");
        GameHost.Wait(3);
        Assert.Contains("views: Start > MP_Main > Popup", s.Screen);
        Assert.Contains(Localization.Get("cant_reconnect"), s.Screen);

        s = PublicMatch();
        Assert.True(PUNRoomHandler.Instance.b_isLocal);
        GameHost.Tap("btn_lost");
        GameHost.Wait(2);
        Assert.Equal("Game_mp", s.Top);
        s.NoErrors();
    }
}
