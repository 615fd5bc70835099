using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class ThemeTests
{
    static bool Owns(string _theme) { return PlayerData.Instance.IsThemeUnlocked(_theme); }

    static void OpenThemes(Session _s)
    {
        Assert.True(GameHost.Tap("btn_theme"));
        GameHost.Wait(1);
        Assert.Equal("Theme", _s.Top);
    }

    // The building sprites of the tiles shown.
    static List<string> Buildings()
    {
        List<string> l = new List<string>();
        foreach (TileView v in Object.FindObjectsOfType<TileView>())
            if (v.gameObject.activeInHierarchy && v.spr_building.sprite.name.Contains("_building_")) l.Add(v.spr_building.sprite.name);
        return l;
    }

    // Switching to an owned theme warns, shows the theme loading view, loads "loading", then game_RU (shown)
    // and game_US (kept hidden for multiplayer), resets the saved game; the board's buildings are RU's, and a
    // relaunch keeps RU.
    [Fact]
    public void SwitchLoadsTheThemeScenesAndResetsTheGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        s.Key("Escape");
        Assert.True(GameController.Instance.gc_save.b_hasSave);
        PlayerData.Instance.UnlockTheme("RU");
        OpenThemes(s);
        GameHost.Tap("theme_RU/btn_select");
        GameHost.Wait(1);
        Assert.Contains("lbl_msg: " + Localization.Get("resetProgressWarning"), s.Screen);

        List<string> loads = new List<string>();
        UnityAction<Scene, LoadSceneMode> record = (_scene, _mode) => loads.Add(_scene.name);
        SceneManager.sceneLoaded += record;
        GameHost.Tap("btn_yes");
        GameHost.Wait(0.5f);
        Assert.Equal("Theme_Loading_Game", s.Top);
        GameHost.Wait(5);
        SceneManager.sceneLoaded -= record;

        Assert.Equal(new[] { "loading", "game_RU", "game_US" }, loads);
        Assert.NotNull(Host.Find("/SP/game_RU"));
        Assert.Null(Host.Find("/MP/game_US"));
        Assert.Equal("Start", s.Top);
        Assert.False(GameController.Instance.gc_save.b_hasSave);
        GameHost.Tap("btn_sp");
        GameHost.Wait(2);
        Assert.StartsWith("views: Game", s.Screen);
        Assert.NotEmpty(Buildings());
        Assert.All(Buildings(), b => Assert.StartsWith("RU_building_", b));

        s.Boot();
        Assert.Equal("RU", ThemeController.Instance.s_theme);
        Assert.NotNull(Host.Find("/SP/game_RU"));
        s.NoErrors();
    }

    // A theme costs i_cost_theme gems; short of them, the not-enough-gems popup and nothing taken; with them,
    // the gems are taken, the theme is owned (kept after a relaunch) and its button offers select.
    [Fact]
    public void BuyingWithGemsTakesTheCostAndRefusesWhenShort()
    {
        Session s = Session.OnStart();
        int cost = GameSettings.Instance.i_cost_theme;
        OpenThemes(s);
        Assert.Contains("lbl_coin: " + cost.ToString("#,#"), s.Screen);
        int gems = PlayerData.Instance.i_coins;
        Assert.True(gems < cost);
        GameHost.Tap("theme_RU/go_buy/btn_coin");
        GameHost.Wait(1);
        Assert.Equal("Popup_Gem", s.Top);
        Assert.Equal(gems, PlayerData.Instance.i_coins);
        Assert.False(Owns("RU"));
        GameHost.Tap("btn_no");
        GameHost.Wait(1);
        Assert.Equal("Theme", s.Top);

        PlayerData.Instance.i_coins = cost + 5;
        GameHost.Tap("theme_RU/go_buy/btn_coin");
        GameHost.Wait(1);
        Assert.Equal("Theme", s.Top);
        Assert.Equal(5, PlayerData.Instance.i_coins);
        Assert.True(Owns("RU"));
        Assert.NotNull(Host.Find("theme_RU/btn_select"));
        Assert.Null(Host.Find("theme_RU/go_buy"));

        s.Boot();
        Assert.True(Owns("RU"));
        Assert.Equal(5, PlayerData.Instance.i_coins);
        Assert.Equal("US", ThemeController.Instance.s_theme);
        s.NoErrors();
    }

    // A theme or all themes bought by purchase: unpaid, nothing is unlocked; paid (the test's switch), the
    // theme, then all of them, and the buy-all offer goes.
    [Fact]
    public void PurchasesUnlockOnlyWhenPaid()
    {
        Session s = Session.OnStart();
        OpenThemes(s);
        GameHost.Tap("theme_RU/go_buy/btn_iap");
        GameHost.Wait(1);
        GameHost.Tap("theme_ALL/go_buy/btn_iap");
        GameHost.Wait(1);
        Assert.False(Owns("RU"));
        Assert.False(PlayerData.Instance.b_allTheme);
        Assert.Equal("Theme", s.Top);

        ASCSDKInterface.d_answerPaid = true;
        try
        {
            GameHost.Tap("theme_UK/go_buy/btn_iap");
            GameHost.Wait(1);
            Assert.True(Owns("UK"));
            Assert.False(Owns("RU"));
            Assert.NotNull(Host.Find("theme_UK/btn_select"));
            GameHost.Tap("theme_ALL/go_buy/btn_iap");
            GameHost.Wait(1);
        }
        finally { ASCSDKInterface.d_answerPaid = false; }
        Assert.True(PlayerData.Instance.b_allTheme);
        Assert.NotNull(Host.Find("theme_RU/btn_select"));
        Assert.Null(Host.Find("theme_ALL"));
        s.NoErrors();
    }

    // From the game (Top btn_theme): the current theme just goes back, "no" to the warning keeps the theme and
    // the game, "yes" switches and starts a new game in the new theme.
    [Fact]
    public void SwitchFromTheGameAsksFirstAndStartsANewGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        for (int i = 0; i < 4; i++) s.Key(i % 2 == 0 ? "UpArrow" : "LeftArrow");
        int[,] board = s.Board;
        PlayerData.Instance.UnlockTheme("UK");
        OpenThemes(s);
        GameHost.Tap("theme_US/btn_select");
        GameHost.Wait(1);
        Assert.Equal("Game", s.Top);
        Assert.True(Session.Same(board, s.Board));

        OpenThemes(s);
        GameHost.Tap("theme_UK/btn_select");
        GameHost.Wait(1);
        GameHost.Tap("btn_no");
        GameHost.Wait(1);
        Assert.Equal("US", ThemeController.Instance.s_theme);
        Assert.True(Session.Same(board, s.Board));

        GameHost.Tap("theme_UK/btn_select");
        GameHost.Wait(1);
        GameHost.Tap("btn_yes");
        GameHost.Wait(5);
        Assert.Equal("UK", ThemeController.Instance.s_theme);
        Assert.StartsWith("views: Game", s.Screen);
        Assert.Equal(0, GameController.Instance.gc_score.score);
        Assert.True(Session.Count(s.Board) <= 2);
        Assert.All(Buildings(), b => Assert.StartsWith("UK_building_", b));
        s.NoErrors();
    }

    // The free first pick may be any theme; it is then owned alone (US stays for sale) and not offered again.
    [Fact]
    public void FreeFirstPickOfAnotherThemeIsNotOfferedAgain()
    {
        Session s = new Session().Boot();
        GameHost.Tap("theme_UK/btn_select");
        GameHost.Wait(6);
        Assert.Equal("Start", s.Top);
        Assert.Equal("UK", ThemeController.Instance.s_theme);
        Assert.NotNull(Host.Find("/SP/game_UK"));

        s.Boot();
        Assert.Equal("Start", s.Top);
        Assert.Equal("UK", ThemeController.Instance.s_theme);
        Assert.True(Owns("UK"));
        Assert.False(Owns("US"));
        OpenThemes(s);
        Assert.NotNull(Host.Find("theme_US/go_buy/btn_coin"));
        s.NoErrors();
    }
}
