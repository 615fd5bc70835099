/*
 * Top bar showing the gem and multiplayer coin totals. OnBeginShow writes both totals straight
 * from PlayerData and binds the coin button to open the IAP view. After that, LateUpdate tweens a
 * label whenever PlayerData differs from the cached value.
 */
using System;
using Ixnonia;

public class MPComponent_Top : GenericMenuViewComponent
{
    public UISprite spr_coin;
    public UILabel lbl_coin;
    public TweenLabel twn_coins;
    public UILabel lbl_mpCoin;
    public TweenLabel twn_mpCoins;
    [UnityEngine.Space(20)]
    public GenericMenuViewBtn btn_coins;

    int i_coins;
    int i_mpCoins;

    /// <summary>
    /// While above zero, this counts down each frame and holds back both counter refreshes. A
    /// change that happens meanwhile tweens once it runs out.
    /// </summary>
    public float f_nonGemAutoUpdateInterval = 0;

    protected override void OnBeginShow()
    {
        base.OnBeginShow();
        i_coins = PlayerData.Instance.i_coins;
        i_mpCoins = PlayerData.Instance.i_mpCoins;

        // The sprite name is built from the lowercased theme name, so each theme needs a matching
        // icon.
        spr_coin.spriteName = "icon_gem_" + ThemeController.Instance.s_theme.ToLower();
        Utils.SetSpriteWidthByAspect(spr_coin);
        lbl_coin.text = i_coins.ToString();
        lbl_mpCoin.text = i_mpCoins.ToString();
        btn_coins.SetCallback(  () =>
        {
            UIController.Instance.AddViewOnTop(UIView.IAP);
        }
        );
    }

    private void LateUpdate()
    {
        if (!isShowing)
        {
            return;
        }
        if (f_nonGemAutoUpdateInterval>0)
        {
            f_nonGemAutoUpdateInterval -= UnityEngine.Time.deltaTime;
        }
        if (f_nonGemAutoUpdateInterval<=0 && i_coins != PlayerData.Instance.i_coins)
        {
            i_coins = PlayerData.Instance.i_coins;

            int from = 0;
            // The tween starts from the number now on the label. If the text does not parse,
            // TryParse leaves from at 0.
            int.TryParse(lbl_coin.text, out from);

            twn_coins.from = from;
            twn_coins.to = i_coins;
            Utils.ResetAndPlay(twn_coins);
        }

        if (f_nonGemAutoUpdateInterval<=0 &&  i_mpCoins != PlayerData.Instance.i_mpCoins)
        {
            i_mpCoins = PlayerData.Instance.i_mpCoins;

            int from = 0;
            int.TryParse(lbl_mpCoin.text, out from);

            twn_mpCoins.from = from;
            twn_mpCoins.to = i_mpCoins;
            Utils.ResetAndPlay(twn_mpCoins);
        }
    }



    [UnityEngine.ContextMenu("Debug")]
    void d_debug()
    {
    }

}
