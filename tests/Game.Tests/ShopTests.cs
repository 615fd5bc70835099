using System;
using UnityEngine;
using Xunit;

public class ShopTests
{
    // The shop's ad row plays a rewarded ad, grants the ad reward with the gem popup and counts the ad.
    [Fact]
    public void ShopAdGrantsTheRewardAndCountsTheAd()
    {
        Session s = Session.OnStart();
        int coins = PlayerData.Instance.i_coins;
        Assert.True(GameHost.Tap("btn_shop"));
        GameHost.Wait(1);
        Assert.Equal("IAP", s.Top);
        Assert.True(GameHost.Tap("btn_AD(Clone)"));
        GameHost.Wait(1);
        Assert.Equal("Popup_Gem", s.Top);
        Assert.Contains("lbl_gem: 500", s.Screen);
        Assert.Equal(coins + 500, PlayerData.Instance.i_coins);
        Assert.Equal(1, PlayerPrefs.GetInt("session_ads"));
        Assert.Equal(1, PlayerData.Instance.i_watchedAds);
        GameHost.Tap("Popup_Gem/go_root/go_single/btn_ok");
        GameHost.Wait(2);
        Assert.Equal("IAP", s.Top);
        s.NoErrors();
    }

    // With too few gems for a power, an ad is offered when one reward covers the cost, and the power then
    // runs; when it does not, the popup offers the shop instead.
    [Fact]
    public void TooFewGemsOfferAnAdOnlyWhenOneRewardCoversTheCost()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        s.Key("UpArrow");
        s.Key("LeftArrow");
        PlayerData.Instance.i_coins = 50;
        GameHost.Tap("btn_rewind");
        GameHost.Wait(1);
        Assert.Equal("Popup_Gem", s.Top);
        GameHost.Tap("Popup_Gem/go_root/go_double/go_AD/btn_AD");
        GameHost.Wait(1);
        Assert.Equal(550, PlayerData.Instance.i_coins);
        GameHost.Tap("Popup_Gem/go_root/go_single/btn_ok");
        GameHost.Wait(2);
        Assert.Equal("Game", s.Top);
        Assert.Equal(450, PlayerData.Instance.i_coins);
        // A second such popup in the session pays too.
        s.Key("UpArrow");
        s.Key("LeftArrow");
        PlayerData.Instance.i_coins = 50;
        GameHost.Tap("btn_rewind");
        GameHost.Wait(1);
        GameHost.Tap("Popup_Gem/go_root/go_double/go_AD/btn_AD");
        GameHost.Wait(1);
        Assert.Equal(550, PlayerData.Instance.i_coins);
        GameHost.Tap("Popup_Gem/go_root/go_single/btn_ok");
        GameHost.Wait(2);

        s.Key("UpArrow");
        s.Key("LeftArrow");
        GameController.Instance.gc_power.i_used_rewind = 3;
        PlayerData.Instance.i_coins = 100;
        GameHost.Tap("btn_rewind");
        GameHost.Wait(1);
        Assert.Contains("lbl_msg: " + Localization.Get("not_enough_gems"), s.Screen);
        GameHost.Tap("Popup_Gem/go_root/go_double/go_Yes/btn_yes");
        GameHost.Wait(1);
        Assert.Equal("IAP", s.Top);
        Assert.Equal(100, PlayerData.Instance.i_coins);
        s.NoErrors();
    }

    // The shop lists the bundles and gem packs with their prices; buying one, the store answering unpaid,
    // grants nothing and leaves the shop open.
    [Fact]
    public void UnpaidPurchaseGrantsNothing()
    {
        Session s = Session.OnStart();
        int coins = PlayerData.Instance.i_coins;
        GameHost.Tap("btn_shop");
        GameHost.Wait(1);
        string screen = s.Screen;
        Assert.Contains("lbl_desc: bundle3\nlbl_price: ¥68", screen);
        Assert.Contains("lbl_gem: 2000\nlbl_price: ¥6", screen);
        Assert.Contains("lbl_gem: 35000\nlbl_price: ¥98", screen);
        GameHost.Tap("btn_IAP(Clone)/btn");
        GameHost.Wait(1);
        GameHost.Tap("btn_bundle(Clone)/btn");
        GameHost.Wait(1);
        Assert.Equal("IAP", s.Top);
        Assert.Equal(coins, PlayerData.Instance.i_coins);
        Assert.False(PlayerData.Instance.b_boughtIAP);
        Assert.False(PlayerData.Instance.b_headstartBuilding);
        s.NoErrors();
    }

    // A paid purchase (the test's switch) grants its gems; on the next launch the bundle offer
    // follows, and its "yes", unpaid, grants nothing.
    [Fact]
    public void PaidPurchaseGrantsGemsAndTheNextLaunchOffersABundle()
    {
        Session s = Session.OnStart();
        int coins = PlayerData.Instance.i_coins;
        GameHost.Tap("btn_shop");
        GameHost.Wait(1);
        ASCSDKInterface.d_answerPaid = true;
        try
        {
            GameHost.Tap("btn_IAP(Clone)/btn");
            GameHost.Wait(1);
        }
        finally { ASCSDKInterface.d_answerPaid = false; }
        Assert.Equal(coins + 2000, PlayerData.Instance.i_coins);
        Assert.Equal("Popup_Gem", s.Top);
        Assert.True(PlayerData.Instance.b_justBoughtIAP);

        s.Boot();
        Assert.Equal("Popup_Bundle", s.Top);
        Assert.Contains("lbl_desc: bundle3", s.Screen);
        GameHost.Tap("Popup_Bundle/go_root/btn_ok");
        GameHost.Wait(1);
        Assert.Equal("Popup_Bundle", s.Top);
        Assert.False(PlayerData.Instance.b_bundle3);
        Assert.False(PlayerData.Instance.b_justBoughtIAP);
        s.NoErrors();
    }

    // Without a purchase, no offer at first; three days after the install the bundle 2 offer comes.
    [Fact]
    public void BundleOfferWaitsForItsDays()
    {
        Session s = Session.OnStart();
        s.Boot();
        Assert.Equal("Start", s.Top);
        PlayerData.Instance.d_creationTime -= TimeSpan.FromDays(3.5).TotalSeconds;
        PlayerData.SaveAndWrite();

        s.Boot();
        Assert.Equal("Popup_Bundle", s.Top);
        Assert.Contains("lbl_desc: bundle2", s.Screen);
        s.NoErrors();
    }

    // The paid use of a power that reaches the count offers the cheaper two-uses item.
    [Fact]
    public void ItemOfferAfterPaidUses()
    {
        Session s = Session.OnStart();
        s.PastTutorial();
        s.Key("UpArrow");
        s.Key("LeftArrow");
        PlayerData.Instance.i_item_used = GameSettings.Instance.config.i_rec_freeItemTwoTimes - 1;
        GameHost.Tap("btn_rewind");
        GameHost.Wait(2);
        Assert.Equal("Popup_Bundle", s.Top);
        Assert.Contains("lbl_desc: freeItemTwoTimesSale", s.Screen);
        Assert.Contains("lbl_discount: -50%", s.Screen);
        s.NoErrors();
    }

    // Restore purchases ends (nothing to restore) on the title with the restore popup.
    [Fact]
    public void RestorePurchasesEndsOnTheTitle()
    {
        Session s = Session.OnStart();
        GameHost.Tap("btn_settings");
        GameHost.Wait(1);
        Assert.True(GameHost.Tap("btn_restore"));
        GameHost.Wait(3);
        Assert.Contains("views: Start > Popup\n", s.Screen);
        Assert.Contains("lbl_msg: " + Localization.Get("restoreSuccess"), s.Screen);
        s.NoErrors();
    }
}
