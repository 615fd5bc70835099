using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The gallery, the UFO bonus, the headstart offers, the daily reward and the achievements.
public class BonusTests
{
    static readonly string[] Keys = { "UpArrow", "LeftArrow", "DownArrow", "RightArrow" };

    // A fresh player past the tutorial, in a game.
    static Session InGame()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        Assert.Equal("Game", s.Top);
        return s;
    }

    // Swipes until a building of the level stands on the board.
    static void PlayTo(Session _s, int _level)
    {
        for (int i = 0; i < 200 && _s.Board.Cast<int>().Max() < _level; i++) { GameHost.Key(Keys[i % 4]); GameHost.Wait(0.2f); }
        Assert.True(_s.Board.Cast<int>().Max() >= _level);
    }

    // Runs frames until the condition holds (at most _max seconds of game time).
    static void Until(Func<bool> _cond, float _max = 10)
    {
        for (float t = 0; t < _max && !_cond(); t += 0.25f) GameHost.Wait(0.25f);
        Assert.True(_cond());
    }

    // Lets the saucer's wait run out (as the debug panel does), waits until it flies, then taps it.
    static void TapUfo()
    {
        UfoController.Instance.f_elasped = UfoController.Instance.f_currentInterval;
        Until(() => Host.Find("btn_ufo") != null, 1);
        Assert.True(GameHost.Tap("btn_ufo"));
        GameHost.Wait(1);
    }

    // Taps the wheel's button and checks that what it lands on is granted: gems, double-gem time, or a power
    // that the ask panel offers to use.
    static void Spin(Session _s, string _button)
    {
        WheelController.Params p = UIController.Instance.comp_wheel.wheel.param;
        string won = p.l_rewards[p.i_chosenIndex].ToString();
        int gems = PlayerData.Instance.i_coins;
        Assert.True(GameHost.Tap(_button));
        Until(() => _s.Top != "Wheel" || Host.Find("btn_yes") != null);
        if (won.StartsWith("gem_"))
            Assert.True(gems + int.Parse(won.Substring(4)) == PlayerData.Instance.i_coins, won + " " + gems + " " + PlayerData.Instance.i_coins);
        else if (won.StartsWith("gem2_"))
            Assert.True(PlayerDataController.Instance.IsDoubleCoin());
        else
            Assert.True(GameHost.Tap("btn_yes"));
        Until(() => _s.Top == "Game");
    }

    // A building reached in play shows "new" in the gallery; opening it shows its page and clears the mark.
    [Fact]
    public void GalleryMarksANewBuildingUntilItIsOpened()
    {
        PlayerData.d_seenBuilding.Clear();
        Session s = InGame();
        PlayTo(s, 3);
        s.Key("Escape");
        Assert.True(GameHost.Tap("btn_gallery"));
        GameHost.Wait(1);
        Assert.Equal("Gallery", s.Top);
        Assert.Single(s.Screen.Split('\n'), l => l == "new: new");
        Assert.Equal(13, s.Screen.Split('\n').Count(l => l == "unknown: ?"));

        GameHost.Tap("building_16");
        GameHost.Wait(1);
        Assert.Equal("Gallery", s.Top);

        GameHost.Tap("building_3");
        GameHost.Wait(1);
        Assert.Equal("Gallery_Info", s.Top);
        Assert.Contains("lbl_name: " + Localization.Get("building_name_3_us"), s.Screen);
        s.Key("Escape");
        Assert.Equal("Gallery", s.Top);
        Assert.DoesNotContain("new: new", s.Screen);
        Assert.True(PlayerPrefs.HasKey("seen_3"));
        s.NoErrors();
    }

    // The saucer flies after its first interval; its free wheel spins and grants what it lands on.
    [Fact]
    public void UfoFreeWheelGrantsItsReward()
    {
        Session s = InGame();
        Assert.Equal(GameSettings.Instance.f_ufoInterval_first, UfoController.Instance.f_currentInterval);
        GameHost.Wait(2);
        Assert.Null(Host.Find("btn_ufo"));
        TapUfo();
        Assert.Equal("Wheel", s.Top);
        Assert.Equal(1, PlayerData.Instance.i_ufo_clicked);
        Assert.Equal(1, AchievementController.Instance.GetCurrent(AchievementController.s_ufo));

        Spin(s, "go_btn/btn");
        s.NoErrors();
    }

    // Once the free saucers are used up, an ad saucer spins only after the ad, and closing it grants nothing;
    // the saucer's discounted pack goes to the store, which answers unpaid.
    [Fact]
    public void UfoAdWheelAndPackOffer()
    {
        Session s = InGame();
        PlayerData.Instance.i_ufo_clicked = 10;
        PlayerData.Instance.b_ufoOnce = true;
        UfoController.Instance.SetRewardAsAD();
        TapUfo();
        Assert.Equal("Wheel", s.Top);
        Assert.Contains("lbl_msg: " + Localization.Get("gift_watchAdsToSpin"), s.Screen);
        int gems = PlayerData.Instance.i_coins;
        Assert.True(GameHost.Tap("btn_AD_close"));
        Until(() => s.Top == "Game");
        Assert.Equal(gems, PlayerData.Instance.i_coins);

        UfoController.Instance.SetRewardAsAD();
        TapUfo();
        int pos = PlayerData.Instance.pos_AD_type;
        Spin(s, "go_btn_AD/btn_AD");
        Assert.Equal(pos + 1, PlayerData.Instance.pos_AD_type);
        UfoController.Instance.f_elasped = UfoController.Instance.f_currentInterval;
        GameHost.Wait(0.1f);
        UfoController.Instance.currentReward = new UfoController.Reward { b_iap = true, s_iap = "ufoCoinPack1", s_iap_original = "coinPack1" };
        Assert.True(GameHost.Tap("btn_ufo"));
        GameHost.Wait(1);
        Assert.Equal("UFO_IAP", s.Top);
        Assert.Contains("lbl_coins: 2000", s.Screen);
        gems = PlayerData.Instance.i_coins;
        Assert.True(GameHost.Tap("btn_buy"));
        GameHost.Wait(2);
        Assert.Equal(gems, PlayerData.Instance.i_coins);
        Assert.Equal("UFO_IAP", s.Top);
        s.NoErrors();
    }

    // A new game offers double gems for an ad; taking it starts the double-gem time. Unanswered, it closes.
    [Fact]
    public void HeadstartDoubleGemsForAnAd()
    {
        Session s = InGame();
        s.Key("Escape");
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_new");
        GameHost.Wait(3);
        Assert.Equal("Headstart_DC", s.Top);
        GameHost.Wait(6);
        Assert.Equal("Game", s.Top);
        Assert.False(PlayerDataController.Instance.IsDoubleCoin());

        s.Key("Escape");
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_new");
        GameHost.Wait(3);
        Assert.True(GameHost.Tap("Headstart_DC/go_root/btn_ok"));
        GameHost.Wait(2);
        Assert.Equal("Game", s.Top);
        double left = PlayerData.Instance.d_doubleCoin - TimeController.Instance.d_currentTime;
        Assert.InRange(left, 9 * 60, 10 * 60);
        Assert.Contains("lbl_double_coin: 09:5", s.Screen);
        s.NoErrors();
    }

    // With a level-6 building reached (and double gems running), the offer upgrades a building instead.
    [Fact]
    public void HeadstartUpgradesABuildingForAnAd()
    {
        Session s = InGame();
        s.Key("Escape");
        PlayerData.Instance.SetCurrentHighestLevel(7, "US");
        PlayerData.Instance.d_doubleCoin = TimeController.Instance.d_currentTime + 3600;
        GameHost.Tap("btn_sp");
        GameHost.Wait(1);
        GameHost.Tap("btn_sp_new");
        GameHost.Wait(3);
        Assert.Equal("Headstart_Upgrade", s.Top);
        Assert.True(GameHost.Tap("Headstart_Upgrade/go_root/btn_ok"));
        GameHost.Wait(2);
        Assert.Equal("Game", s.Top);
        Assert.Equal(7, s.Board.Cast<int>().Max());
        s.NoErrors();
    }

    // The daily reward is offered, grants its gems once and is not offered again before the next noon.
    [Fact]
    public void DailyRewardGrantsGemsOnceADay()
    {
        Session s = Session.OnStart();
        int gems = PlayerData.Instance.i_coins;
        Assert.True(GameHost.Tap("btn_daily"));
        GameHost.Wait(1);
        Assert.Equal("Daily_Reward", s.Top);
        Assert.Contains("lbl_coins: 300", s.Screen);
        Assert.True(GameHost.Tap("Daily_Reward/go_root/go_single/btn_ok"));
        GameHost.Wait(2);
        Assert.Equal(gems + 300, PlayerData.Instance.i_coins);
        DateTime next = Ixnonia.Utils.UnixTimeStampToDateTime_Local(PlayerData.Instance.d_dailyReward);
        Assert.Equal(12, next.Hour);
        Assert.InRange((next - TimeController.Instance.currentTime).TotalHours, 0, 24);
        Assert.Null(Host.Find("btn_daily"));

        UIController.Instance.DailyReward();
        GameHost.Wait(1);
        Assert.Equal("Start", s.Top);
        s.Boot();
        Assert.Null(Host.Find("btn_daily"));
        s.NoErrors();
    }

    // Merges, UFO taps and paid items count; a finished achievement is claimed once for its gems, an
    // unfinished one not at all.
    [Fact]
    public void AchievementsCountAndAreClaimedOnce()
    {
        Session s = InGame();
        PlayTo(s, 3);
        int merges = AchievementController.Instance.GetCurrent(AchievementController.s_lvl_3);
        Assert.True(merges > 0);
        Assert.True(GameHost.Tap("btn_rewind"));
        GameHost.Wait(1);
        Assert.Equal(1, AchievementController.Instance.GetCurrent(AchievementController.s_item));
        s.Key("Escape");

        Assert.True(GameHost.Tap("btn_ach"));
        GameHost.Wait(1);
        Assert.Equal("Achievement", s.Top);
        Assert.Contains("lbl_name: " + Localization.Get("a_s1") + "\nlbl_progress_current: " + merges + "/100\n", s.Screen);
        Assert.Contains("lbl_name: " + Localization.Get("a_s17") + "\nlbl_progress_current: 1/10\n", s.Screen);
        int gems = PlayerData.Instance.i_coins;
        GameHost.Tap("btn_reward");
        GameHost.Wait(1);
        Assert.Equal(gems, PlayerData.Instance.i_coins);
        s.Key("Escape");

        AchievementController.Instance.Add(AchievementController.s_lvl_3, 100);
        GameHost.Tap("btn_ach");
        GameHost.Wait(1);
        Assert.Contains("lbl_progress_current: 100/100", s.Screen);
        GameHost.Tap("btn_reward");
        GameHost.Wait(2);
        Assert.Equal(gems + 20, PlayerData.Instance.i_coins);
        Assert.Equal(0, AchievementController.Instance.GetCurrent(AchievementController.s_lvl_3));
        GameHost.Tap("btn_reward");
        GameHost.Wait(1);
        Assert.Equal(gems + 20, PlayerData.Instance.i_coins);
        s.NoErrors();
    }
}
