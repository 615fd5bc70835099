/*
 * Tests of settings, language, notifications, rating and feedback, gift code, leaderboard, share
 * and quit drive the game through GameHost taps, keys, slides and waits. They then check the
 * Session's top view and screen dump, the singletons' state and captured log text. Session.OnStart
 * gives a session on the Start view, and s.Boot relaunches, so any check after a Boot tests what
 * was saved. PlayAndGoHome and AskedForRating share the path to the rating popup. The feedback
 * test stands up a loopback TCP listener to capture the request the game sends, and it restores
 * BestHTTP's server address in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

// Settings, language, notifications, rating and feedback, gift code, leaderboard and share, quit.
public class SettingsTests
{

    /// <summary>
    /// Notifications are identified only by their callback data; this is true when any pending one
    /// carries the given string.
    /// </summary>
    static bool Scheduled(string _data) { return NotificationManager.Scheduled.Any(n => n.CallbackData == _data); }

    // The toggles show their state, and every setting is still there after a relaunch.
    [Fact]
    public void SettingsAreShownAndKeptAcrossARelaunch()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_settings");
        GameHost.Wait(1);
        Assert.Equal("Settings", s.Top);
        Assert.Contains("spr_bgm [toggle_on]", s.Screen);
        // Tap returns true only when the named object was found and tapped, so each assert also
        // proves the toggle exists; every toggle starts on, and one tap turns it off.
        foreach (string b in new[] { "btn_bgm", "btn_sfx", "btn_notif", "btn_quality" }) Assert.True(GameHost.Tap(b));
        // Moving the slider to 1 is read back after the relaunch as a stored sensitivity of 0.1,
        // not as 1.
        Assert.True(GameHost.Slide("sld_sen", 1));
        string screen = s.Screen;
        Assert.Contains("spr_bgm [toggle_off]", screen);
        Assert.Contains("spr_sfx [toggle_off]", screen);
        Assert.Contains("spr_notif [toggle_off]", screen);
        Assert.Contains("lbl_quality: 普通", screen);
        // Music is muted at once, before any relaunch.
        Assert.True(AudioController.GetInstance().audioSource_music.mute);

        // From here on, every value is reloaded from saved data.
        s.Boot();
        Assert.False(AudioController.IsMusicOn);
        Assert.False(AudioController.IsSoundOn);
        Assert.True(AudioController.GetInstance().audioSource_SFX.mute);
        Assert.False(PlayerData.Instance.b_notif);
        Assert.False(PlayerData.Instance.b_quality);
        // The float comparison is to three decimal places.
        Assert.Equal(0.1f, PlayerData.Instance.f_sen, 3);
        s.NoErrors();
    }

    // The language list holds the CSV's languages; the current one cannot be picked, the other switches the labels.
    [Fact]
    public void ChoosingALanguageSwitchesTheLabels()
    {
        Session s = Session.OnStart();
        // The game starts in s.chinese.
        Assert.Equal("s.chinese", Localization.language);
        GameHost.Tap("btn_settings");
        GameHost.Wait(1);
        Assert.Contains("lbl_quality: 高", s.Screen);
        GameHost.Tap("btn_lang");
        GameHost.Wait(1);
        string screen = s.Screen;
        Assert.Contains("lbl: English", screen);
        Assert.Contains("lbl: 简体中文", screen);
        // Splitting on spaces and newlines counts whole tokens: exactly one tappable language
        // button exists, because the current language's row has none.
        Assert.Single(screen.Split(' ', '\n'), w => w == "prefab_btn(Clone)/btn");

        // Tapping the only button switches to english, and Settings stays on top.
        Assert.True(GameHost.Tap("prefab_btn(Clone)/btn"));
        GameHost.Wait(1);
        Assert.Equal("english", Localization.language);
        Assert.Equal("Settings", s.Top);
        // Settings is closed and reopened so that its labels are rebuilt and must show English
        // text.
        GameHost.Tap("btn_close");
        GameHost.Wait(1);
        GameHost.Tap("btn_settings");
        GameHost.Wait(1);
        screen = s.Screen;
        Assert.Contains("lbl_lang: English", screen);
        Assert.Contains("lbl_quality: High", screen);
        s.NoErrors();
    }

    // The language data: the keys the code builds at run time have text in both languages.
    [Fact]
    public void KeysBuiltAtRunTimeHaveEnglishAndChineseText()
    {
        // This is a plain boot with no UI steps, since the test reads only the language data.
        new Session().Boot();
        var keys = new System.Collections.Generic.List<string>();
        // Keys are built the way the game builds them, with the theme in lower case; level 1 of
        // theme "US" gives "building_name_1_us".
        foreach (string t in GameSettings.themes)
            for (int l = 1; l <= GameSettings.Instance.i_levels; l++)
                foreach (string k in new[] { "building_name_", "building_desc_", "building_region_" })
                    keys.Add(k + l + "_" + t.ToLower());
        for (int i = 1; i <= 3; i++) keys.Add("tutorial" + i);
        keys.AddRange(AchievementController.l_order);
        foreach (string lang in new[] { "english", "s.chinese" })
        {
            Localization.language = lang;
            // Localization.Get returns the key itself when it finds no text, so any other result
            // means text exists; the message names the language and the key.
            foreach (string k in keys) Assert.True(Localization.Get(k) != k, lang + " " + k);
            // For every skin of every US and RU character, the resolved name must not still hold
            // the raw "char_us_" prefix.
            foreach (string c in GameSettings.Instance.CharIDListByGameID(Games.US).Concat(GameSettings.Instance.CharIDListByGameID(Games.RU)))
                foreach (string sk in GameSettings.Instance.GetCharSkinList(c))
                    Assert.DoesNotContain("char_us_", ResourceController.Instance.GetCharName(c, sk));
        }
        // Two levels must not share one name.
        Assert.NotEqual(Localization.Get("building_name_5_us"), Localization.Get("building_name_6_us"));
    }

    // Going to the background schedules the daily reward, the reminders and full energy; coming back cancels them.
    [Fact]
    public void PauseSchedulesTheNotificationsAndResumeCancelsThem()
    {
        Session s = Session.OnStart();
        // The daily reward falls due one hour from now.
        PlayerData.Instance.d_dailyReward = TimeController.Instance.d_currentTime + 3600;
        // This character's next refresh is 60 s away, yet the full-energy notice is checked below
        // to be more than 900 s off.
        PlayerData.Instance.l_charData.Add(new CharData { ID = "c1", i_energyLeft = 1, d_energyRefresh = TimeController.Instance.d_currentTime + 60 });
        Host.SetPaused(true);
        NotificationParams daily = NotificationManager.Scheduled.Single(n => n.CallbackData == "notif_daily_reward");
        // The 10-second range allows for time passing between setting the due time and pausing.
        Assert.InRange(daily.Delay.TotalSeconds, 3590, 3600);
        Assert.Equal("合并城市", daily.Title);
        Assert.True(Scheduled("notif_7days") && Scheduled("notif_15days") && Scheduled("notif_30days"));
        Assert.True(NotificationManager.Scheduled.Single(n => n.CallbackData == "notif_full_energy").Delay.TotalSeconds > 900);

        // Resuming empties the whole scheduled list, not just these notices.
        Host.SetPaused(false);
        Assert.Empty(NotificationManager.Scheduled);

        // Turned off in the settings: no daily reward notice.
        GameHost.Tap("btn_settings");
        GameHost.Wait(1);
        // This turns notifications off, since they start on.
        GameHost.Tap("btn_notif");
        Host.SetPaused(true);
        Assert.False(Scheduled("notif_daily_reward"));
        s.NoErrors();
    }

    // Plays a game from the Start view and goes home, where the rating is asked.
    static void PlayAndGoHome(Session s)
    {
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        // When a saved game exists, btn_sp opens the continue panel first, so the game is
        // continued from there.
        if (s.Top != "Game") { GameHost.Tap("btn_sp_cont"); GameHost.Wait(2); }
        Assert.Equal("Game", s.Top);
        s.Key("Escape");
        GameHost.Wait(2);
    }

    static Session AskedForRating()
    {
        Session s = Session.OnStart();
        // Five completed games this version make the rating popup appear when the player goes
        // home.
        PlayerData.Instance.i_completedGamesThisVersion = 5;
        s.PastTutorial();
        s.Key("Escape");
        GameHost.Wait(2);
        Assert.Equal("Popup_Rating", s.Top);
        return s;
    }

    // After five games the rating is asked on Start; yes opens the SDK's rating page and gives 200 gems, once.
    [Fact]
    public void RatingYesOpensTheRatingPageAndGivesGems()
    {
        Session s = AskedForRating();
        int coins = PlayerData.Instance.i_coins;
        // Session.Logged returns the log text written while the action runs.
        string log = Session.Logged(() => { GameHost.Tap("Popup_Rating/go_root/btn_yes"); GameHost.Wait(1); });
        Assert.Contains("ASCSDK (not here): rating page", log);
        Assert.Equal(coins + 200, PlayerData.Instance.i_coins);
        Assert.Equal("Popup_Gem", s.Top);
        GameHost.Tap("Popup_Gem/go_root/go_single/btn_ok");
        GameHost.Wait(2);

        // After the relaunch, going home shows Start, so a "yes" is asked for only once.
        s.Boot();
        PlayAndGoHome(s);
        Assert.Equal("Start", s.Top);
        s.NoErrors();
    }

    // "Later" opens the feedback form, whose submit sends the form to the server; the rating is asked again only
    // after a day.
    [Fact]
    public void LaterSendsTheFeedbackFormAndAsksAgainAfterADay()
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        string before = BestHTTP.HTTPManager.Server;
        BestHTTP.HTTPManager.Server = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
        try
        {
            // The task accepts one connection, keeps only the request line, answers with a minimal
            // 200 that closes the connection, and returns that line.
            Task<string> request = Task.Run(() =>
            {
                using (TcpClient c = server.AcceptTcpClient())
                using (NetworkStream n = c.GetStream())
                {
                    string line = new StreamReader(n).ReadLine();
                    byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    n.Write(ok, 0, ok.Length);
                    return line;
                }
            });

            Session s = AskedForRating();
            GameHost.Tap("Popup_Rating/go_root/btn_no");
            GameHost.Wait(1);
            Assert.Equal("Popup_Comment", s.Top);
            GameHost.Tap("toggle_art");
            GameHost.Type("input_comment", "more cities please");
            GameHost.Wait(1);
            GameHost.Tap("Popup_Comment/go_root/btn_yes");
            // The test waits at most 10 seconds for the request.
            Assert.True(request.Wait(10000));
            // Every feedback category is sent, and only art is true because only toggle_art was
            // tapped; only the first word of the comment is checked.
            Assert.StartsWith("GET /submitComment?gameplay=false&control=false&sound=false&art=true&UI=false&others=false&comment=more", request.Result);
            Assert.Contains("&lang=s.chinese&", request.Result);
            GameHost.Wait(1);
            Assert.Equal("Start", s.Top);

            PlayAndGoHome(s);
            Assert.Equal("Start", s.Top);
            // Moving the last-asked time back by 86400 s (one day) makes the next visit home ask
            // again.
            PlayerData.Instance.d_askForRatingTime -= 86400;
            PlayAndGoHome(s);
            Assert.Equal("Popup_Rating", s.Top);
            s.NoErrors();
        }
        finally
        {
            // The server address is restored even when an assert fails, so later tests do not use
            // a stopped listener.
            BestHTTP.HTTPManager.Server = before;
            server.Stop();
        }
    }

    // The SDK refuses every gift code: the failure popup, and no gems.
    [Fact]
    public void GiftCodeIsRefused()
    {
        Session s = Session.OnStart();
        int coins = PlayerData.Instance.i_coins;
        GameHost.Tap("btn_gift");
        GameHost.Wait(1);
        Assert.Equal("Popup", s.Top);
        Assert.Contains("lbl_msg: 兑换失败", s.Screen);
        // A refused code leaves the gem count unchanged.
        Assert.Equal(coins, PlayerData.Instance.i_coins);
        GameHost.Tap("Popup/go_root/go_single/btn_ok");
        GameHost.Wait(1);
        Assert.Equal("Start", s.Top);
        s.NoErrors();
    }

    // The leaderboard and the share sheet are only logged; nobody is signed in.
    [Fact]
    public void LeaderboardAndShareAreLogged()
    {
        Session s = Session.OnStart();
        string log = Session.Logged(() => { GameHost.Tap("btn_leaderboard"); GameHost.Tap("btn_share"); GameHost.Wait(1); });
        Assert.Contains("Leaderboard (not here): not signed in", log);
        Assert.Contains("Share sheet (not here): share text", log);
        Assert.Equal("Start", s.Top);
        s.NoErrors();
    }

    // Back on Start asks the SDK to exit, which ends the program; quitting schedules the reminders.
    [Fact]
    public void BackOnStartQuitsThroughTheSdk()
    {
        Session s = Session.OnStart();
        string log = Session.Logged(() => { GameHost.Key("Escape"); GameHost.Wait(1); });
        Assert.Contains("ASCSDK: exit", log);
        Assert.True(Host.QuitRequested);
        // After the quit, the host refuses further commands.
        Assert.False(GameHost.Command("wait 1"));
        // Quitting schedules the reminder notices as well.
        Assert.True(Scheduled("notif_7days"));
        s.NoErrors();
    }
}
