using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DebugTests
{
    // The grid of the debug panel's sliders, in the order the panel adds them.
    const string MaxAIs = "item(Clone)/input_exact#17";
    const string MpLog = "item(Clone)/input_exact#23";

    static DebugTestUIController Panel { get { return DebugTestUIController.Instance; } }

    // btn_debug opens the panel with its options, its sliders and the startup timings.
    [Fact]
    public void DebugButtonOpensThePanel()
    {
        Session s = Session.OnStart();
        Assert.False(Panel.p_settings.parent.activeInHierarchy);
        Assert.True(GameHost.Tap("btn_debug"));
        string screen = s.Screen;
        Assert.True(Panel.p_settings.parent.activeInHierarchy);
        Assert.Contains("lbl: Ads: on", screen);
        Assert.Contains("lbl: Ufo: on", screen);
        Assert.Contains("lbl_name: Max No. of AIs\nlbl_input_exact: 3\nlbl_input_from: 0\nlbl_input_to: 3", screen);
        Assert.Contains("lbl_startup: Start Up: 0 Start: 0", screen);
        s.NoErrors();
    }

    // An option switches what it names off, and a second tap on again (the UI option brings the global UI back).
    // With ads off, a rewarded ad pays at once, without the SDK and without counting a watched ad.
    [Fact]
    public void OptionsSwitchOffAndOnAgain()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_debug");
        GameHost.Tap("btn_banner");
        GameHost.Tap("opts/btn_ufo");
        Assert.True(AdsController.d_disable);
        Assert.True(UfoController.d_disable);
        Assert.Contains("lbl: Ads: off", s.Screen);
        Assert.Contains("lbl: Ufo: off", s.Screen);
        int watched = PlayerData.Instance.i_watchedAds;
        bool paid = false;
        AdsController.Instance.ShowIncentivizedAd(() => paid = true);
        Assert.True(paid);
        Assert.Equal(watched, PlayerData.Instance.i_watchedAds);
        GameHost.Tap("btn_banner");
        GameHost.Tap("opts/btn_ufo");
        Assert.False(AdsController.d_disable);
        Assert.False(UfoController.d_disable);
        Assert.Contains("lbl: Ads: on", s.Screen);
        GameObject glob = GameObject.FindGameObjectWithTag("GlobalUI");
        GameHost.Tap("btn_UI");
        Assert.False(glob.activeSelf);
        GameHost.Tap("btn_UI");
        Assert.True(glob.activeSelf);
        s.NoErrors();
    }

    // Save off: going to the background no longer writes the game; save on writes it again.
    [Fact]
    public void SaveOffKeepsTheSavedGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        GameHost.Tap("btn_debug");
        GameHost.Tap("btn_save");
        try
        {
            Assert.True(PlayerData.d_disableSave && GC.GC_Save.d_disable);
            string saved = PlayerPrefs.GetString("Save_Unsafe");
            s.Key("UpArrow");
            s.Key("LeftArrow");
            Host.SetPaused(true);
            Assert.Equal(saved, PlayerPrefs.GetString("Save_Unsafe"));
            Host.SetPaused(false);
        }
        finally { GameHost.Tap("btn_save"); }
        string before = PlayerPrefs.GetString("Save_Unsafe");
        s.Key("DownArrow");
        s.Key("RightArrow");
        Host.SetPaused(true);
        Assert.NotEqual(before, PlayerPrefs.GetString("Save_Unsafe"));
        Host.SetPaused(false);
        s.NoErrors();
    }

    // A slider sets its DebugSettings value, widens its bounds to a value beyond them, keeps it in
    // PlayerPrefs, and ignores text that is no number.
    [Fact]
    public void SliderEditsDebugSettingsAndKeepsThem()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_debug");
        int old = DebugSettings.Instance.i_maxAI;
        try
        {
            Assert.True(GameHost.Type(MaxAIs, "5"));
            Assert.Equal(5, DebugSettings.Instance.i_maxAI);
            Assert.Contains("lbl_name: Max No. of AIs\nlbl_input_exact: 5\nlbl_input_from: 0\nlbl_input_to: 5", s.Screen);
            Assert.Equal(5, (int)JObject.Parse(PlayerPrefs.GetString("DebugSettings"))["i_maxAI"]);
            GameHost.Type(MaxAIs, "many");
            Assert.Equal(5, DebugSettings.Instance.i_maxAI);
        }
        finally { DebugSettings.Instance.i_maxAI = old; }
        s.NoErrors();
    }

    // The panel's buttons set the 15-tile board, bring the UFO due with a gem reward, and force the game over.
    [Fact]
    public void PanelButtonsActOnTheGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        GameHost.Tap("btn_debug");
        GameHost.Tap("btn_15");
        Assert.True(Session.Same(new[,] { { 1, 5, 2, 4 }, { 0, 0, 3, 7 }, { 6, 2, 1, 3 }, { 1, 15, 2, 4 } }, s.Board));
        Assert.Equal(83950, GameController.Instance.gc_score.score);
        GameHost.Tap("p_settings/btn_ufo");
        Assert.Equal(GameSettings.Instance.i_ufoGemReward_noAds, UfoController.Instance.currentReward.i_gem);
        GameHost.Wait(0.1f);
        Assert.True(UfoController.Instance.go_ufo.activeInHierarchy);
        s.NoErrors();
        GameHost.Tap("btn_gameover");
        Assert.Equal(GameState.Continue, GameController.Instance.m_state);
    }

    // The Photon tester opens folded at start; unfolded, its list button connects and, with the multiplayer
    // log on, the log and info panes show it; disconnect goes offline; clear empties the log; btn_hide folds it.
    [Fact]
    public void PhotonTesterConnectsAndLogs()
    {
        Session s = Session.OnStart();
        Assert.Contains(" btn_hide ", s.Screen);
        Assert.DoesNotContain("btn_public", s.Screen);
        GameHost.Tap("btn_hide");
        Assert.Contains("btn_public", s.Screen);
        GameHost.Tap("btn_debug");
        GameHost.Type(MpLog, "1");
        try
        {
            GameHost.Tap("btn_list");
            GameHost.Wait(2);
            Assert.True(PhotonNetwork.connectedAndReady);
            Assert.Contains("lbl_log: [aaaaaa]No. of live rooms: 0  No. of players: 1[-] [aaaaaa]Photon: OnConnectedToMaster[-]", s.Screen);
            GameHost.Tap("btn_info");
            Assert.Contains("lbl_info: Client: Standby Hosting: False  Region: ", s.Screen);
            Assert.DoesNotContain("lbl_log:", s.Screen);
            GameHost.Tap("btn_dc");
            GameHost.Wait(1);
            Assert.False(PhotonNetwork.connected);
            GameHost.Tap("btn_log");
            Assert.Contains("lbl_log: [aaaaaa]Photon: OnDisconnectedFromPhoton[-]", s.Screen);
            GameHost.Tap("btn_clear");
            GameHost.Wait(0.1f);
            Assert.DoesNotContain("lbl_log:", s.Screen);
            GameHost.Tap("btn_hide");
            Assert.DoesNotContain("btn_public", s.Screen);
        }
        finally { DebugOptions.b_mpLog = false; }
        s.NoErrors();
    }

    // A private join to a room that does not exist reports it in the log.
    [Fact]
    public void PhotonTesterJoinOfAMissingRoomIsReported()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_hide");
        GameHost.Tap("btn_debug");
        GameHost.Type(MpLog, "1");
        try
        {
            GameHost.Type("input_join", "12345");
            GameHost.Tap("btn_join_private");
            GameHost.Wait(3);
            Assert.Contains("Tester: room not found", s.Screen);
            Assert.False(PhotonNetwork.inRoom);
        }
        finally { DebugOptions.b_mpLog = false; }
        s.NoErrors();
    }

    // The startup overlay shows the awake time, when the app config was asked for and came, and the running time.
    [Fact]
    public void StartupOverlayShowsItsTimes()
    {
        Session s = new Session().Boot(5);
        Assert.Contains("lbl_time_awake: Awake: 0\n", s.Screen);
        float asked = float.Parse(Label("lbl_time_GetAppConfig").Substring("Get Config: ".Length), System.Globalization.CultureInfo.InvariantCulture);
        float came = float.Parse(Label("lbl_time_FinishGetAppConfig").Substring("Load Scene: ".Length), System.Globalization.CultureInfo.InvariantCulture);
        Assert.True(asked > 0 && came > asked);
        float before = float.Parse(Label("lbl_time_current"), System.Globalization.CultureInfo.InvariantCulture);
        GameHost.Wait(2);
        float after = float.Parse(Label("lbl_time_current"), System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(2f, after - before, 1);
        s.NoErrors();
    }

    static string Label(string _name) { return Host.Find(_name).GetComponent<UILabel>().text; }
}
