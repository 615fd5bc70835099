/*
 * Central menu controller for the single-player screens, built on GenericMenuViewControllerEnum,
 * which keeps a stack of UIView screens and reports UIBtn clicks. Button handlers push and pop
 * views, start games through GameController, and handle gem spending, rewarded ads, store
 * purchases and offer popups. GameController and IAPController events, subscribed in OnEnable,
 * turn game-state changes and purchases into view changes. Almost all lasting state lives in
 * PlayerData, and handlers write it with PlayerData.SaveAndWrite right after changing it. The UFO
 * wheel draws its rewards from seed and position counters kept in PlayerData, through
 * Ixnonia.Utils.
 */
using System;
using System.Collections.Generic;
using CN_PB;
using DG.Tweening;
using UnityEngine;
using Ixnonia;

/// <summary>
/// Screens are UIView values handled with AddViewOnTop, RemoveViewOnTop and RemoveAllViews from the
/// generic base, and clicks arrive as UIBtn values in onClicked. Many handlers reach this object
/// through UIController.Instance instead of this.
/// </summary>
public class UIController : GenericMenuViewControllerEnum<UIView, UIBtn>
{
    /// <summary>
    /// Assigned in OnEnable, so it points at the most recently enabled controller. It is never
    /// cleared here on disable.
    /// </summary>
    static public UIController Instance { get;private set; }

    /// <summary>
    /// The view stack system (i.e. this class) will communicate with these components
    /// </summary>
    public TileViewController   tileView;

    [Space(20)]
    public GameComponent        comp_game;
    public WheelComponent       comp_wheel;
    public GalleryInfoComponent comp_gallery_info;

    [Space(10)]
    public PopupComponent       comp_popup;
    public PopupGemComponent    comp_popup_gem;
    /// <summary>
    /// Shares the UFOGemComponent type with comp_ufo_gem. NewDailyRewardPopup initialises this one
    /// but starts its gem trail from comp_ufo_gem's label.
    /// </summary>
    public UFOGemComponent      comp_daily_reward;
    public UFOGemComponent      comp_ufo_gem;
    public UFOIAPComponent      comp_ufo_iap;
    public PopupRatingComponent comp_popup_rating;
    public PopupCommentComponent comp_popup_comment;
    public MPComponent_Surv     comp_surv;
    public MPComponent_Top      comp_mp_top;
    public MPComponent_Popup    comp_popup_mp;
    public HeadstartComponent_Upgrade comp_headstart_up;
    public HeadstartComponent_DC comp_headstart_dc;

    [Space(20)]
    public TrailVFX trail_gem;
    public TrailVFX trail_coin;

    [Space(20)]
    public StatusBarHidden statusBar;

    //if we pressed BACK button
    public bool b_pressedBack;

    #region private
    /// <summary>
    /// Armed each time the game enters Playing. _OnViewShowedStart clears it once it actually shows
    /// the rating prompt.
    /// </summary>
    bool b_readyAskForRating;
    bool b_choosingChar;
    /// <summary>
    /// Set by _onInitAsNew for a fresh single-player game. It is consumed, and Game_Headstart runs,
    /// when the Game view next finishes showing.
    /// </summary>
    bool b_pendingHeadstart;
    /// <summary>
    /// Set in Awake and cleared the first time a Game or Start view finishes showing, so
    /// Title_Recommend_Bundle runs at most once per controller instance.
    /// </summary>
    bool b_rec_bundle;
    #endregion
    #region public getter
    /// <summary>
    /// These getters read UIController_Global.Instance on every access and cache nothing, so they
    /// always follow whichever global controller is current.
    /// </summary>
    public TopComponent comp_top
    {
        get{ return UIController_Global.Instance.comp_top; }
    }
    public StartComponent comp_start
    {
        get{ return UIController_Global.Instance.comp_start; }
    }
    public ShopComponent comp_IAP
    {
        get{ return UIController_Global.Instance.comp_shop; }
    }
    public ThemeComponent comp_theme
    {
        get{ return UIController_Global.Instance.comp_theme; }
    }
    public PopupPackageComponent comp_popup_bundle
    {
        get{ return UIController_Global.Instance.comp_popup_bundle; }
    }
    public AchievementComponent comp_ach
    {
        get{ return UIController_Global.Instance.comp_ach; }
    }
    public PopupGiftCodeComponent comp_gift_code
    {
        get{ return UIController_Global.Instance.comp_gift_code; }
    }
    /// <summary>
    /// Reads UIController_MP.Instance on each access, like the getters above.
    /// </summary>
    public UIController_MP uiMP
    {
        get{ return UIController_MP.Instance; }
    }
    #endregion

    #region refresh
    /// <summary>
    /// Registers each menu view component owned by the global controller with this controller's
    /// viewController through SetMenuViewActive, so the shared screens can stack here. OnEnable
    /// calls it; it does nothing when no global controller exists.
    /// </summary>
    public void RefreshGlobalComponents()
    {
        if(UIController_Global.Instance == null)
            return;

        for(int i=0;i<UIController_Global.Instance.viewController.l_allMenuViewComponents.Count;++i)
        {
            viewController.SetMenuViewActive(UIController_Global.Instance.viewController.l_allMenuViewComponents[i]);
        }
    }
    #endregion
    #region restore
    /// <summary>
    /// Restoring runs in two stages: the store restore first, then the server step in
    /// Restore_Success. The Connecting view stays on top for the whole chain, and every final
    /// branch removes it before showing its result popup.
    /// </summary>
    public void Settings_Restore()
    {
        UIController.Instance.AddViewOnTop(UIView.Connecting);
        IAPController.GetInstance().restoreCompletedTransactions(Restore_Success,()=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
                NewPopup(Localization.Get("restoreFail"));
            });
    }
    /// <summary>
    /// Sends the purchases the store step gathered in l_restoredPurchases to the server. On success
    /// the game returns to the title through uiMP before the success popup shows.
    /// </summary>
    void Restore_Success()
    {
        ClientServerController.Instance.RestorePurchases(IAPController.GetInstance().l_restoredPurchases,
            ()=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
                uiMP.Game_ReturnTitle();
                NewPopup(Localization.Get("restoreSuccess"));
            },
            (__a,__b)=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
                NewPopup(Localization.Get("restoreFail"));
            }
        );
    }
    #endregion

    #region click
    /// <summary>
    /// Title screen clicks
    /// </summary>
    public void Title_Start()
    {
        // With no saved game, a new game starts, and the negated flag makes the very first play a
        // tutorial for both Init and Play. With a save, comp_start.ShowCont asks the player, and
        // the answer comes back through Title_New or Title_Continue.
        if ( !GameController.Instance.gc_save.b_hasSave )
        {
            comp_game.Init(!PlayerData.Instance.b_showedTutorial, false, false);
            GameController.Instance.Play(!PlayerData.Instance.b_showedTutorial);
        }
        else
        {
            comp_start.ShowCont(true);
        }

        AnalyticsController.LogEvent("game_single_mode");
    }
    public void Title_New()
    {
        // Reset(true) runs before Init and Play so the new game does not pick up the existing
        // save.
        GameController.Instance.Reset(true);
        comp_game.Init(!PlayerData.Instance.b_showedTutorial, false, false);
        GameController.Instance.Play(!PlayerData.Instance.b_showedTutorial);
        AnalyticsController.LogEvent("game_single_mode");
    }
    public void Title_Continue()
    {
        // Continuing never shows the tutorial, whatever b_showedTutorial holds.
        comp_game.Init(false, false, false);
        GameController.Instance.Play(false);
    }
    public void Title_Tutorial()
    {
        // The only caller here that passes true as the second Init argument, besides forcing the
        // tutorial on.
        comp_game.Init(true, true, false);
        GameController.Instance.Play(true);
    }
    public void Title_Theme()
    {
        // The theme component is initialised before its view is pushed, so it shows current unlock
        // and sale state.
        comp_theme.Init();
        AddViewOnTop(UIView.Theme, true);
    }
    public void Title_Recommend_Bundle()
    {
        // Needs an initialised store and a player who owns none of the listed packs; either
        // failing returns with no popup and no state change.
        if(!IAPController.GetInstance().b_inited)
            return;
        
        //Don't show offer if purchased any pack
        if(PlayerData.Instance.b_bundle2 || PlayerData.Instance.b_bundle3 || PlayerData.Instance.b_headstartBuilding || PlayerData.Instance.b_doubleGem || PlayerData.Instance.b_freeItemTwoTimes || PlayerData.Instance.b_freeItemFiveTimes)
            return;
        
        // Bundle 2 qualifies when a purchase just happened, when the player has bought before and
        // was never offered (stamp still 0), or when enough days have passed.
        bool b_show_bundle2 = false;

        //Rec IAP - bundle 2
        if(PlayerData.Instance.b_justBoughtIAP || (PlayerData.Instance.b_boughtIAP && PlayerData.Instance.d_rec_bundle2_bundle3==0))
            b_show_bundle2 = true;

        // The times are in seconds, since TimeSpan.FromSeconds converts them. For example, a gap
        // of 345600 s is 4.0 days, which meets an i_rec_bundle2_day of 3.
        if(TimeSpan.FromSeconds(TimeController.Instance.d_currentTime - PlayerData.Instance.d_rec_bundle2_bundle3_real).TotalDays >= GameSettings.Instance.config.i_rec_bundle2_day)
        {
            b_show_bundle2 = true;
        }

        //Rec IAP - bundle 3
        bool b_show_bundle3 = false;
        // Bundle 3 uses the same triggers with its own day setting, but only while the player does
        // not own all themes.
        if(PlayerData.Instance.b_allTheme==false)
        {
            if(PlayerData.Instance.b_justBoughtIAP || (PlayerData.Instance.b_boughtIAP && PlayerData.Instance.d_rec_bundle2_bundle3==0))
                b_show_bundle3 = true;
        }
        if(PlayerData.Instance.b_allTheme==false)
        {
            if(TimeSpan.FromSeconds(TimeController.Instance.d_currentTime - PlayerData.Instance.d_rec_bundle2_bundle3_real).TotalDays >= GameSettings.Instance.config.i_rec_bundle3_day)
                b_show_bundle3 = true;
        }

        // Stamping the offer time and clearing b_justBoughtIAP stops the just-bought trigger from
        // firing again. The data is saved at once, before any popup shows.
        if(b_show_bundle2 || b_show_bundle3)
        {
            PlayerData.Instance.d_rec_bundle2_bundle3 = TimeController.Instance.d_currentTime;
            PlayerData.Instance.b_justBoughtIAP = false;
            PlayerData.SaveAndWrite();
        }

        // When both bundles qualify, only bundle 3 is offered, because bundle 2 sits in the else
        // branch.
        if(b_show_bundle3)
        {
            Debug.Log("Ask bundle 3");
            // The popup's buy action purchases by s_iapID, and only the success callback closes
            // the popup. The other two callbacks are null.
            comp_popup_bundle.Init("bundle3",()=>
                {
                    CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle3"},
                        (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
                });
            AddViewOnTop(UIView.Popup_Bundle);
        }
        else
        {
            if(b_show_bundle2)
            {
                Debug.Log("Ask bundle 2");
                comp_popup_bundle.Init("bundle2",()=>
                    {
                        CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle2"},
                            (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
                    });
                AddViewOnTop(UIView.Popup_Bundle);
            }
        }
    }
    public void Theme_Change(string _t)
    {
        // Picking the theme that is already active only pops the theme view, with no reset
        // warning.
        if(_t == ThemeController.Instance.s_theme)
        {
            Back();
            return;
        }
        
        NewPopup(Localization.Get("resetProgressWarning"),
            Localization.Get("yes"),Localization.Get("no"),
            ()=>{
                RemoveAllViews(UIView.Popup);
                // Checks whether a Game view is anywhere in the stack by comparing stored view
                // names with UIView.Game.ToString(). The answer is handed to ChangeThemeAfter.
                bool _b_select_existing = viewController.l_menuStack.Find((x)=>x.view==UIView.Game.ToString()) != null;
                AudioSet.playSFX("change_theme");
                // The loading view goes on top before the theme change starts.
                AddViewOnTop(UIView.Theme_Loading_Game);
                ThemeController.Instance.ChangeThemeAfter(_t,2,_b_select_existing);
            },
            null);
    }
    /// <summary>
    /// For free theme
    /// </summary>
    public void Theme_UnlockFree(string _t)
    {
        // The theme is unlocked before b_pendingTheme is cleared. While that flag stays set,
        // _onStateChange reopens the free theme picker every time the game reaches Start.
        PlayerData.Instance.UnlockTheme(_t);
        PlayerData.Instance.b_pendingTheme = false;

        AddViewOnTop(UIView.Theme_Loading_Game);
        ThemeController.Instance.ChangeThemeAfter(_t,2,false);
    }
    public void Theme_Buy_IAP(string _t)
    {
        // The store id is "theme_" plus the theme name, with "_sale" added during a sale; theme X
        // on sale becomes "theme_X_sale".
        string s_id = "theme_"+_t;
        if(PriceController.Instance.IsThemeOnSale_IAP(_t))
            s_id += "_sale";

        PriceData _price = new PriceData(){type=PriceType.IAP,s_iapID=s_id};
        // Unlike the coin path, this success callback does not call UnlockTheme; it only saves and
        // refreshes the theme view. All three callbacks remove Connecting, although this method
        // does not push it.
        CN_PB.GameUtils.MakePurchase(_price,
            (__x,__r)=> {
                PlayerData.SaveAndWrite();
                comp_theme.BoughtTheme();
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            },
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);},
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);});
    }
    public void Theme_Buy_Coin(string _t)
    {
        // The coin price starts from the single configured theme cost and may be discounted below.
        PriceData _price = new PriceData(){type=PriceType.Coin,i_coin=GameSettings.Instance.i_cost_theme};
        
        if(PriceController.Instance.IsThemeOnSale_Coin(_t))
        {
            // f_priceOff_pc is a percentage. A cost of 1000 with 25 percent off gives (int)(1000 *
            // 0.75) = 750, and the cast truncates any fraction toward zero.
            _price.i_coin = (int)(_price.i_coin*(1-PriceController.Instance.GetThemeDiscountInfo_Coin(_t).f_priceOff_pc*0.01f));
        }

        // Affordability is checked before Connecting is pushed, so a shortfall goes straight to
        // the currency popup with no spinner to clear.
        if(!CN_PB.GameUtils.IsAffordable(_price))
        {
            NewNotEnoughCurrencyPopup(_price);
            return;
        }
        
        UIController.Instance.AddViewOnTop(UIView.Connecting);
        CN_PB.GameUtils.MakePurchase(_price,
            (__x,__r)=> {
                // The coin path unlocks the theme on the client in its own success callback, then
                // saves.
                PlayerData.Instance.UnlockTheme(_t);
                PlayerData.SaveAndWrite();
                comp_theme.BoughtTheme();
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            },
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);},
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);});
    }
    public void Theme_Buy_All()
    {
        PriceData _price = new PriceData(){type=PriceType.IAP,s_iapID="theme_ALL"};
        CN_PB.GameUtils.MakePurchase(_price,
            (__x,__r)=> {
                PlayerData.SaveAndWrite();
                comp_theme.BoughtTheme();
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            },
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);},
            ()=> {UIController.Instance.RemoveAllViews(UIView.Connecting);});
    }

    /// <summary>
    /// Runs once per fresh single-player game, after the Game view finishes showing, and offers at
    /// most one ad-based headstart.
    /// </summary>
    public void Game_Headstart()
    {
        //Has building whose level is max 6
        if(PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme) >= 6)
        {
            // An owner of the headstart pack gets the building upgrade at once with no ad, when a
            // building has reached level 6. The method then goes on to the ad checks below, where
            // b_building is false for such a player.
            if(PlayerData.Instance.b_headstartBuilding) //Already bought
            {
                Game_Headstart_Upgrade_Execute();   //Don't ask again
            }
        }

        // Without a ready rewarded ad, no headstart is offered at all.
        if(!AdsController.Instance.CanShowIncentivizedAd())
            return;

        //1. Headstart - Gem 30 min
        bool b_double_coin = (!PlayerDataController.Instance.IsDoubleCoin() || PlayerDataController.Instance.GetDoubleCoinTimeLeft().TotalMinutes < 10) && !PlayerData.Instance.b_doubleGem;
        
        //2. Headstart - Upgrade a building to Level 12
        bool b_building = PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme) >= 6 && !PlayerData.Instance.b_headstartBuilding;

        if(b_double_coin && b_building)
        {
            // When both qualify, UnityEngine.Random.value picks one of them with equal odds.
            if(UnityEngine.Random.value < 0.5f)
                Game_Headstart_DC();
            else
                Game_Headstart_Upgrade();
        }
        else if(b_double_coin)
        {
            Game_Headstart_DC();
        }
        else if(b_building)
        {
            Game_Headstart_Upgrade();
        }
    }
    public void Game_Headstart_DC()
    {
        // Accepting plays an ad. The reward is applied only after the view removal passes through
        // viewController.OnTweenCompletion, so the game screen is back before its labels change.
        // Declining just removes the view.
        comp_headstart_dc.Init(()=>
            {
                AdsController.Instance.ShowIncentivizedAd(()=>
                    {
                        //Watch ADs
                        RemoveViewOnTop();
                        this.viewController.OnTweenCompletion(()=>
                            {
                                PlayerData.Instance.i_headstart_dc++;
                                PlayerData.Instance.i_headstart++;

                                //Add 30m double gem
                                PlayerData.Instance.d_doubleCoin = TimeController.Instance.d_currentTime + GameSettings.Instance.i_headstart_dc_min*60;
                                this.comp_game.UpdateDCoin();

                                // Feeds the offer counters with a double-coin headstart.
                                Game_Headstart_Recommend(true, false);
                            });
                    });
            },
            ()=>{ RemoveViewOnTop();});
        AddViewOnTop(UIView.Headstart_DC);
    }
    public void Game_Headstart_Upgrade()
    {
        // Shows the level the upgrade will reach: the highest level, capped at 12. A highest level
        // of 15 shows 12, and a level of 7 shows 7.
        int i_level = Mathf.Min(12,PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme));
        comp_headstart_up.Init(i_level,
            ()=>
            {
                AdsController.Instance.ShowIncentivizedAd(()=>
                    {
                        //Watch ADs
                        RemoveViewOnTop();
                        this.viewController.OnTweenCompletion(()=>
                            {
                                PlayerData.Instance.i_headstart_b++;
                                PlayerData.Instance.i_headstart++;

                                //Upgrade a building to max level
                                Game_Headstart_Upgrade_Execute();

                                Game_Headstart_Recommend(false, true);
                            });
                    });
            },
            ()=>{ RemoveViewOnTop();});
        AddViewOnTop(UIView.Headstart_Upgrade);
    }
    /// <summary>
    /// Picks one tile holding a building at random and upgrades it to min(12, highest level in the
    /// current theme). Random.Range with int bounds leaves out the upper bound, so 4 buildings give
    /// an index from 0 to 3.
    /// </summary>
    public void Game_Headstart_Upgrade_Execute()
    {
        int i_level = Mathf.Min(12,PlayerData.Instance.GetCurrentHighestLevel(ThemeController.Instance.s_theme));
        //Random a building from Tilemap
        List<Vector2> _tilesWithBuilding = new List<Vector2>();
        GameController.Instance.gc_tileMap.self_tileMap.GetBuildings(ref _tilesWithBuilding);
        //Upgrade the building to Level 12
        Vector2 _tile = _tilesWithBuilding[(int)UnityEngine.Random.Range(0,_tilesWithBuilding.Count)];
        GameController.Instance.Upgrade((int)_tile.x,(int)_tile.y,i_level);

        AudioSet.playSFX("upgrade");
    }
    /// <summary>
    /// Tracks headstart use to decide which pack to offer. In the bundle1 phase, the total
    /// headstart count is compared with i_rec_bundle1. Once bundle1 has been offered, an else phase
    /// offers doubleGem or headstartBuilding by their own counts, inside a 3-day window. When both
    /// else flags are cleared, the counters reset and the bundle1 phase begins again.
    /// </summary>
    public void Game_Headstart_Recommend(bool _dc,bool _upgrade)
    {
        if(!IAPController.GetInstance().b_inited)
            return;

        // Owning either pack resets every counter and flag here, which ends these recommendations.
        if(PlayerData.Instance.b_headstartBuilding || PlayerData.Instance.b_doubleGem)
        {
            PlayerData.Instance.i_headstart = 0;
            PlayerData.Instance.i_headstart_dc = 0;
            PlayerData.Instance.i_headstart_b = 0;

            PlayerData.Instance.b_rec_bundle1 = false;
            PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
            PlayerData.Instance.b_rec_bundle1_else_headstart = false;
            return;
        }

        // The per-kind counters and the total all go up before any threshold is tested.
        if(_dc)
            PlayerData.Instance.i_headstart_dc++;
        
        if(_upgrade)
            PlayerData.Instance.i_headstart_b++;
        
        PlayerData.Instance.i_headstart++;

        // Still in the else phase, after bundle1 was offered and not necessarily bought.
        if(PlayerData.Instance.b_rec_bundle1_else_headstart || PlayerData.Instance.b_rec_bundle1_else_doublegem)
        {
            //Check expired
            if(TimeSpan.FromSeconds(TimeController.Instance.d_currentTime - PlayerData.Instance.d_rec_bundle1_else_real).TotalDays >= 3)
            {
                Debug.Log("Ask bundle 1 else expired after 3 days");
                PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
                PlayerData.Instance.b_rec_bundle1_else_headstart = false;
            }
            else
            {
                //Ask doublegem first then ask building
                if(PlayerData.Instance.i_headstart_dc >= GameSettings.Instance.config.i_rec_doubleGem)
                {
                    PlayerData.Instance.i_headstart_dc = 0;
                    Debug.Log("Ask double gem");
                    comp_popup_bundle.Init("doubleGem",()=>
                        {
                            CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="doubleGem"},
                                (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
                        });
                    AddViewOnTop(UIView.Popup_Bundle);
                    PlayerData.Instance.b_rec_bundle1_else_doublegem = false;
                }
                else if(PlayerData.Instance.i_headstart_b >= GameSettings.Instance.config.i_rec_headstartBuilding)
                {
                    PlayerData.Instance.i_headstart_b = 0;
                    Debug.Log("Ask headstart");
                    comp_popup_bundle.Init("headstartBuilding",()=>
                        {
                            CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="headstartBuilding"},
                                (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
                        });
                    AddViewOnTop(UIView.Popup_Bundle);
                    PlayerData.Instance.b_rec_bundle1_else_headstart = false;
                }
            }

            // Once both else offers are cleared, by being shown or by expiry, the counters reset
            // and the bundle1 phase resumes.
            if(!PlayerData.Instance.b_rec_bundle1_else_doublegem && !PlayerData.Instance.b_rec_bundle1_else_headstart)
            {
                PlayerData.Instance.i_headstart = 0;
                PlayerData.Instance.i_headstart_dc = 0;
                PlayerData.Instance.i_headstart_b = 0;
                PlayerData.Instance.b_rec_bundle1 = true;
            }
        }
        else
        {
            // Bundle1 phase: with i_rec_bundle1 = 3, the third headstart of either kind shows the
            // bundle1 offer.
            PlayerData.Instance.b_rec_bundle1 = true;
            if(PlayerData.Instance.i_headstart >= GameSettings.Instance.config.i_rec_bundle1)
            {
                PlayerData.Instance.i_headstart = 0;
                PlayerData.Instance.i_headstart_dc = 0;
                PlayerData.Instance.i_headstart_b = 0;

                Debug.Log("Ask bundle 1");
                comp_popup_bundle.Init("bundle1",()=>
                    {
                        CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle1"},
                            (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
                    });
                AddViewOnTop(UIView.Popup_Bundle);
                PlayerData.Instance.b_rec_bundle1 = false;
                // Entering the else phase stamps the current time, which starts the 3-day window
                // for the follow-up offers.
                PlayerData.Instance.b_rec_bundle1_else_doublegem = true;  //When popup_bundle1 is ignored
                PlayerData.Instance.b_rec_bundle1_else_headstart = true;  //When popup_bundle1 is ignored
                PlayerData.Instance.d_rec_bundle1_else = TimeController.Instance.d_currentTime;
            }  
        }
    }
    /// <summary>
    /// Runs each time a paid power is used, through _onUsedItemPaid. It chooses between the x2, x5
    /// and x2-upgrade item packs by counting item uses.
    /// </summary>
    public void Game_Item_Recommend()
    {
        if(!IAPController.GetInstance().b_inited)
            return;

        //Don't show offer if purchased any pack
        if(PlayerData.Instance.b_freeItemFiveTimes)
        {
            PlayerData.Instance.i_item_used = 0;
            PlayerData.Instance.b_rec_freeItemTwoTimesUpgrade = false;
            PlayerData.Instance.b_rec_freeItemFiveTimes = false;
            PlayerData.Instance.b_rec_freeItemTwoTimes = false;
            return;
        }

        // Every call counts one use before the threshold checks, so a threshold of 3 fires on the
        // third paid use.
        PlayerData.Instance.i_item_used++;
        


        // Without the x2 pack, the offers alternate. Showing the x2 sale switches to the x5 phase,
        // and showing x5 switches back, each time with the counter reset.
        if(!PlayerData.Instance.b_freeItemTwoTimes)
        {                   
            if(PlayerData.Instance.b_rec_freeItemFiveTimes)
            {
                // x5 phase: the pack offer waits for i_rec_freeItemFiveTimes uses counted since
                // the last offer.
                if(PlayerData.Instance.i_item_used >= GameSettings.Instance.config.i_rec_freeItemFiveTimes)
                {
                    PlayerData.Instance.i_item_used = 0;
                    Debug.Log("Ask free item x5");
                    comp_popup_bundle.Init("freeItemFiveTimes",()=>
                        {
                            CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemFiveTimes"},
                                (_x,_r)=> {
                                    RemoveAllViews(UIView.Popup_Bundle);
                                    comp_game.UpdatePower();
                                },null,null);
                        });
                    AddViewOnTop(UIView.Popup_Bundle);
                    PlayerData.Instance.b_rec_freeItemFiveTimes = false;
                    PlayerData.Instance.b_rec_freeItemTwoTimes = true;
                }
            }
            else
            {
                // x2 phase: each purchase success also calls comp_game.UpdatePower, so the power
                // buttons pick up the new pack.
                PlayerData.Instance.b_rec_freeItemTwoTimes = true;
                if(PlayerData.Instance.i_item_used >= GameSettings.Instance.config.i_rec_freeItemTwoTimes)
                {
                    PlayerData.Instance.i_item_used = 0;
                    Debug.Log("Ask free item x2");
                    comp_popup_bundle.Init("freeItemTwoTimesSale",()=>
                        {
                            CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemTwoTimesSale"},
                                (_x,_r)=> {
                                    RemoveAllViews(UIView.Popup_Bundle);
                                    comp_game.UpdatePower();
                                },null,null);
                        });
                    AddViewOnTop(UIView.Popup_Bundle);
                    PlayerData.Instance.b_rec_freeItemTwoTimes = false;
                    PlayerData.Instance.b_rec_freeItemFiveTimes = true;
                }
            }
        }
        else
        {
            // An owner of the x2 pack only ever gets the upgrade offer, which repeats each time
            // the counter reaches its threshold. No phase switch happens.
            PlayerData.Instance.b_rec_freeItemFiveTimes = false;
            PlayerData.Instance.b_rec_freeItemTwoTimes = false;
            PlayerData.Instance.b_rec_freeItemTwoTimesUpgrade = true;
            if(PlayerData.Instance.i_item_used >= GameSettings.Instance.config.i_rec_freeItemTwoTimesUpgrade)
            {
                PlayerData.Instance.i_item_used = 0;
                Debug.Log("Ask free item x2 upgrade");
                comp_popup_bundle.Init("freeItemTwoTimesUpgradeSale",()=>
                    {
                        CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemTwoTimesUpgradeSale"},
                            (_x,_r)=> {
                                RemoveAllViews(UIView.Popup_Bundle);
                                comp_game.UpdatePower();
                            },null,null);
                    });
                AddViewOnTop(UIView.Popup_Bundle);
            }  
        }
    }
    /// <summary>
    /// Counts and logs the UFO tap, saves any pending game state, restarts the UFO, then sends the
    /// player to the free wheel, the ad wheel or a discounted-purchase popup, based on
    /// currentReward.
    /// </summary>
    public void Game_UFO()
    {
        if(GameSettings.Instance.FreeUFO(false))
            AnalyticsController.LogEvent("sp_ufo_click_tutorial");
        else
            AnalyticsController.LogEvent("sp_ufo_click");

        PlayerData.Instance.i_ufo_clicked++;
        AchievementController.Instance.Add(AchievementController.s_ufo,1);

        // Saves pending game progress before any reward screen takes over.
        GameController.Instance.SaveIfPending();

        UfoController.Instance.Restart();
        
        // When no reward can be shown, the tap only counts toward stats and achievements, and
        // b_ufoOnce stays unchanged.
        if(!UfoController.Instance.CanShowReward())
            return;
        
        if(!UfoController.Instance.currentReward.b_ad && !UfoController.Instance.currentReward.b_iap)
        {
            Game_UFOWheel_Free();
        }
        else if(UfoController.Instance.currentReward.b_iap)
        {
            // Looks up both the offered product and its original, so the popup can show the
            // discount. A missing product or a zero discount returns silently, which skips setting
            // b_ufoOnce.
            InAppPurchaseInfo _info = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(UfoController.Instance.currentReward.s_iap);
            InAppPurchaseInfo _info2 = PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(UfoController.Instance.currentReward.s_iap_original);
            CN_PB.Product _product = IAPController.GetInstance().getStoreKitProduct(_info.productIdentifier);
            CN_PB.Product _product_orginal = IAPController.GetInstance().getStoreKitProduct(_info2.productIdentifier);
            float _f_discount = IAPController.GetInstance().getExtraInfo(UfoController.Instance.currentReward.s_iap).f_discount;
            if(_product == null || _product_orginal == null || _f_discount==0)
                return;
            NewUFOIAPPopup(_info,_product,_product_orginal,_f_discount);
        }
        else if(UfoController.Instance.currentReward.b_ad)
        {
            Game_UFOWheel_AD();
        }
        else
        {
            Game_UFOWheel_Free();
        }

        PlayerData.Instance.b_ufoOnce = true;
    }
    public void Game_ReturnAfterTutorial()
    {
        GameController.Instance.QuitTutorial();
    }
    /// <summary>
    /// Game Clicked Home, Save and back home
    /// </summary>
    public void Game_Home()
    {
        GameController.Instance.SaveAndQuitSolo();
    }
    public void Game_SaveAndHome()
    {
        GameController.Instance.SaveAndQuitSolo();
    }
    public void Game_Clicked_Continue()
    {
        // Watching an ad, when one is ready, comes before the continue wheel. Without a ready ad
        // the wheel opens directly, with no ad.
        AnalyticsController.LogEvent("continue_yes");
        if(AdsController.Instance.CanShowIncentivizedAd())
        {
            //Prevent rejection
            if(f_shop_watchAd_invalidateTimer>0)
                return;
            f_shop_watchAd_invalidateTimer = 1f;
            
            AdsController.Instance.ShowIncentivizedAd(Game_Clicked_Continue_Finish_Log);
        }
        else
        {
            Game_Clicked_Continue_Finish();
        }
    }
    void Game_Clicked_Continue_Finish_Log()
    {
        AnalyticsController.LogEvent("continue_get");
        Game_Clicked_Continue_Finish();
    }
    void Game_Clicked_Continue_Finish()
    {
        // Clears every Popup view, including the ad prompt that started this, before the wheel is
        // pushed.
        RemoveAllViews(UIView.Popup);

        List<UFOReward> _powers = new List<UFOReward>();
        List<float> _chances = new List<float>();

        
        // Continue fills the power and chance lists and returns the winning slot. The same index
        // later picks the power that is applied, so the wheel result and the reward agree.
        int _index = GameController.Instance.gc_continue.Continue(_powers,_chances);
        comp_wheel.Init(
            _powers,
            _chances,
            _index,
            ()=>
            {
                RemoveViewOnTop();
                // The free power is used only after the wheel's removal tween completes.
                this.viewController.OnTweenCompletion(()=>
                    {
                        comp_game.UsePowerForFree( _powers[_index],false);
                    });
            },
            1.0f
        );
        AddViewOnTop(UIView.Wheel);
    }
    /// <summary>
    /// Continue wheel opened by the Continue game state. The callbacks are, in order: finish, which
    /// applies the power; start, which plays an ad and then spins; and close, which falls back to
    /// the game-over popup. FreeContinue sets the last argument.
    /// </summary>
    public void Game_Continue()
    {
        List<UFOReward> _powers = new List<UFOReward>();
        List<float> _chances = new List<float>();
        
        int _index = GameController.Instance.gc_continue.Continue(_powers,_chances);
        comp_wheel.InitContinue(
            _powers,
            _chances,
            _index,
            ()=>
            {
                // Counts the continue and marks it used in GameController before the power is
                // applied, so _onStateChange will not offer a second wheel unless DebugSettings
                // forces it.
                PlayerData.Instance.i_cont_used++;
                RemoveViewOnTop();
                GameController.Instance.UsedContinue();
                this.viewController.OnTweenCompletion(()=>
                    {
                        comp_game.UsePowerForFree( _powers[_index],false);
                    });
                AchievementController.Instance.Add(AchievementController.s_cont,1,true);
                AchievementController.Instance.WatchedAdsForSP();
            },
            ()=> {
                AnalyticsController.LogEvent("sp_continue_clicked");   
                AdsController.Instance.ShowIncentivizedAd(()=>
                    {
                        AnalyticsController.LogEvent("_ads_continue");
                        comp_wheel.StartWheel();
                    });
            },()=>
            {
                RemoveViewOnTop();
                NewGameOverPopup();
            },
            1f,
            GameSettings.Instance.FreeContinue());
        AddViewOnTop(UIView.Wheel);
    }
    /// <summary>
    /// Shared pattern of the single-player power buttons: ignore input when it is blocked, refuse
    /// during the tutorial, refuse a usable-but-affordable power that cannot apply right now, use
    /// it when affordable, and otherwise offer gems.
    /// </summary>
    public void Game_Rewind()
    {
        if(!GameController.Instance.AllowInput())
            return;
        
        if(comp_game.b_showTutorial)
        {
            NewCannotUsePopup();
            return;
        }
        
        if(!GameController.Instance.gc_power.b_canRewind(false) && GameController.Instance.gc_power.Afford_Rewind())
        {
            AudioSet.playGenericSFX();
            NewCannotUsePopup();
            return;
        }
        
        if(GameController.Instance.gc_power.Afford_Rewind())
        {
            if(GameController.Instance.gc_power.b_canRewind(false))
                comp_game.Rewind();
            else
            {
                AudioSet.playGenericSFX();
                NewCannotUsePopup();
            }
        }
        else
        {
            AudioSet.playGenericSFX();
            // The ad offer needs the balance plus one ad reward to cover the cost. With cost 100,
            // 60 gems and i_adsReward 500, 560 >= 100, so the popup offers an ad for the 40-gem
            // shortfall.
            if(PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Rewind() && AdsController.Instance.CanShowIncentivizedAd())
            {
                // The retry callback calls Game_Rewind again after the gems arrive, so every check
                // runs again against the new balance.
                NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Rewind()-PlayerData.Instance.i_coins,()=>Game_Rewind());
            }
            else
                NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Rewind()-PlayerData.Instance.i_coins);
        }
    }
    public void Game_Remove()
    {
        if(!GameController.Instance.AllowInput())
            return;
        if(comp_game.b_showTutorial)
        {
            NewCannotUsePopup();
            return;
        }
        
        // Unlike Rewind and Remove2, Remove plays the generic sound on every path past the
        // tutorial check, including a successful use.
        AudioSet.playGenericSFX();
        
        if(!GameController.Instance.gc_power.b_canRemove(false) && GameController.Instance.gc_power.Afford_Remove())
        {
            NewCannotUsePopup();
            return;
        }
        
        if(GameController.Instance.gc_power.Afford_Remove())
        {
            if(GameController.Instance.gc_power.b_canRemove(false))
                comp_game.Remove(true);
            else
            {
                NewCannotUsePopup();
            }
        }
        else
        {
            if(PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Remove() && AdsController.Instance.CanShowIncentivizedAd())
            {
                NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Remove()-PlayerData.Instance.i_coins,()=>Game_Remove());
            }
            else
                NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove()-PlayerData.Instance.i_coins);
        }
    }
    public void Game_Remove2()
    {
        if(!GameController.Instance.AllowInput())
            return;
        
        if(comp_game.b_showTutorial)
        {
            NewCannotUsePopup();
            return;
        }
        
        if(!GameController.Instance.gc_power.b_canRemove2(false) && GameController.Instance.gc_power.Afford_Remove2())
        {
            AudioSet.playGenericSFX();
            NewCannotUsePopup();
            return;
        }
        
        if(GameController.Instance.gc_power.Afford_Remove2())
        {
            if(GameController.Instance.gc_power.b_canRemove2(false))
                comp_game.Remove2();
            else
            {
                AudioSet.playGenericSFX();
                NewCannotUsePopup();
            }
        }
        else
        {
            AudioSet.playGenericSFX();
            if(PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Remove2() && AdsController.Instance.CanShowIncentivizedAd())
            {
                NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Remove2()-PlayerData.Instance.i_coins,()=>Game_Remove2());
            }
            else
                NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove2()-PlayerData.Instance.i_coins);
        }
    }
    /// <summary>
    /// Upgrade follows the same checks as Remove, with its own cost and usability test.
    /// </summary>
    public void Game_Upgrade()
    {
        if(!GameController.Instance.AllowInput())
            return;
        if(comp_game.b_showTutorial)
        {
            NewCannotUsePopup();
            return;
        }
        
        AudioSet.playGenericSFX();

        
        if(!GameController.Instance.gc_power.b_canUpgrade(false) && GameController.Instance.gc_power.Afford_Upgrade())
        {
            NewCannotUsePopup();
            return;
        }

        if(GameController.Instance.gc_power.Afford_Upgrade())
        {
            if(GameController.Instance.gc_power.b_canUpgrade(false))
                comp_game.Upgrade(true);
            else
            {
                NewCannotUsePopup();
            }
        }
        else
        {
            if(PlayerData.Instance.i_coins + GameSettings.Instance.i_adsReward >= GameController.Instance.gc_power.Cost_Upgrade() && AdsController.Instance.CanShowIncentivizedAd())
            {
                NewNotEnoughGemADPopup(GameController.Instance.gc_power.Cost_Upgrade()-PlayerData.Instance.i_coins,()=>Game_Upgrade());
            }
            else
                NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Upgrade()-PlayerData.Instance.i_coins);
        }
    }
    public void Result_Home()
    {
        GameController.Instance.Reset(true);
    }
    public void Result_Retry()
    {
        GameController.Instance.Reset(true);
        GameController.Instance.Play(false);
    }
    public void Title_StartMP()
    {
        comp_game.Init(false, false, true);
        UIController_MP.Instance.Main_Init();
    }
    public void Title_ReturnMP()
    {
        UIController.Instance.RemoveAllViews(UIView.MP_Start);
    }
    public void MP_StartSearch()
    {
        UIController.Instance.AddViewOnTop(UIView.MP_Search);
    }
    public void MP_CancelSearch()
    {
        UIController.Instance.RemoveAllViews(UIView.MP_Search);
    }
    public void GameMP_Home()
    {
        NewAskForGameQuitPopup();
    }
    /// <summary>
    /// The multiplayer power spends gems with a direct balance test. It has no tutorial or ad path,
    /// and a power that cannot apply returns silently.
    /// </summary>
    public void GameMP_Remove()
    {
        if(!GameController.Instance.AllowInput())
            return;

        AudioSet.playGenericSFX();
        
        if(!GameController.Instance.gc_power.b_canRemove(false) && PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove())
            return;

        if(PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove())
        {
            if(GameController.Instance.gc_power.b_canRemove(false))
                comp_game.Remove_MP();
        }
        else
        {
            NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove()-PlayerData.Instance.i_coins);
        }
    }
    public void GameMP_Remove_Stone()
    {
        if(!GameController.Instance.AllowInput())
            return;
        
        AudioSet.playGenericSFX();
        
        // Same shape as GameMP_Remove, for stone removal.
        if(!GameController.Instance.gc_power.b_canRemoveStone(false) && PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove_Stone())
            return;
        
        if(PlayerData.Instance.i_coins >= GameController.Instance.gc_power.Cost_Remove_Stone())
        {
            if(GameController.Instance.gc_power.b_canRemoveStone(false))
                comp_game.RemoveStone_MP();
        }
        else
        {
            NewNotEnoughGemPopup(GameController.Instance.gc_power.Cost_Remove_Stone()-PlayerData.Instance.i_coins);
        }
    }
    public void ResultMP_Home()
    {
        // Removes the survival result view first, then disconnects through PUNConnectionTester.
        UIController.Instance.RemoveAllViews(UIView.Surv_Result);
        PUNConnectionTester.Instance.PUN_Disconnect();
    }
    public void Gift_Code(string _id)
    {
        // An offline player gets the no_internet popup before any server call or spinner.
        if(!ConnectionTester.Instance.b_hasConnection)
        {
            this.NewPopup(Localization.Get("no_internet"));
            return;
        }
        AddViewOnTop(UIView.Connecting);
        ASCSDKBridge.Instance.GiftCode(_id,Gift_Code_Done);
    }
    /// <summary>
    /// The gift-code service calls this back. Connecting is always removed first, and only a
    /// success grants _gem gems, saves and plays the trail from the gift-code button.
    /// </summary>
    public void Gift_Code_Done(bool _success,int _gem)
    {
        RemoveAllViews(UIView.Connecting);
        if(_success)
        {
            RemoveAllViews(UIView.Gift_Code);
            HaltGemUpdate();
            PlayerData.Instance.i_coins += _gem;
            PlayerData.SaveAndWrite();
            NewGemPopup(_gem,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
                {
                    RemoveAllViews(UIView.Popup_Gem);
                    DOGemTrail(comp_gift_code.btn.transform.position);
                });
        }
        else
        {
            //Gift code failed
            NewPopup("兑换失败");
        }
    }
    /// <summary>
    /// One-second tap guard, set by Shop_WatchAD and Game_Clicked_Continue and counted down to 0 in
    /// Update.
    /// </summary>
    float f_shop_watchAd_invalidateTimer = 0f;
    public void Shop_WatchAD()
    {
        if(f_shop_watchAd_invalidateTimer>0)
            return;
        f_shop_watchAd_invalidateTimer = 1f;

        // The analytics event is logged only after the guard lets the tap through.
        AnalyticsController.LogEvent("sp_shop_ads_clicked");
        AdsController.Instance.ShowIncentivizedAd(Shop_WatchAD_Finish);
    }
    void Shop_WatchAD_Finish()
    {
        AnalyticsController.LogEvent("_ads_shop");
        HaltGemUpdate();
        // Sets i_adsReward to 500 before granting it. The shortfall checks in the power handlers
        // and NewNotEnoughGemADPopup read this same field.
        GameSettings.Instance.i_adsReward = 500;
        PlayerData.Instance.i_coins += GameSettings.Instance.i_adsReward;
        PlayerData.SaveAndWrite();
        NewGemPopup(GameSettings.Instance.i_adsReward,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
            {
                RemoveAllViews(UIView.Popup_Gem);
                DOGemTrail(comp_popup_gem.btn_ok.transform.position);
            });
        AchievementController.Instance.WatchedAdsForSP();
    }
    /// <summary>
    /// This purchase fills PriceData.s_iap, whereas the offer popups fill s_iapID. All three
    /// callbacks only remove Connecting.
    /// </summary>
    public void Shop_IAP(string _id)
    {
        CN_PB.GameUtils.MakePurchase(new PriceData(){s_iap=_id},
                (__x,__r)=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            },
            ()=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            },
            ()=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
            });
    }
    public void Shop_IAP_Bundle(string _id)
    {
        CN_PB.GameUtils.MakePurchase(new PriceData(){s_iap=_id},
            (__x,__r)=>
            {
                UIController.Instance.RemoveAllViews(UIView.Connecting);
                // After a bundle purchase succeeds, the shop is refreshed so owned bundles show
                // their new state.
                comp_IAP.Refresh();
            },
                ()=>
                {
                    UIController.Instance.RemoveAllViews(UIView.Connecting);
                },
                ()=>
                {
                    UIController.Instance.RemoveAllViews(UIView.Connecting);
                });
    }

    public void Back()
    {
        RemoveViewOnTop();
    }
    public void Back_Simu()
    {
        // Flags the next update for simultaneous tweening before the pop, so the removal can run
        // alongside other view tweens.
        this.viewController.SetSimultaneousTweeningForNextUpdate();
        RemoveViewOnTop();
    }
    public void Quit()
    {
        NewAskForQuitPopup();
    }

    public void DailyReward()
    {
        // Shows the popup only while DailyRewardController has a cached reward. Owners of
        // b_tripleDaily get three times i_dailyReward, so 50 becomes 150.
        if(DailyRewardController.Instance.b_cachedDailyReward)
        {
            if(PlayerData.Instance.b_tripleDaily)
                NewDailyRewardPopup(GameSettings.Instance.i_dailyReward*3);
            else
                NewDailyRewardPopup(GameSettings.Instance.i_dailyReward);
        }
    }
    /// <summary>
    /// Sets each visible gem label's f_nonGemAutoUpdateInterval to Single.MaxValue. DOGemTrail
    /// later replaces it with the trail's duration, which is why callers grant gems, call this,
    /// then start the trail.
    /// </summary>
    public void HaltGemUpdate()
    {
        if(comp_game.isShowing)
            comp_game.f_nonGemAutoUpdateInterval = Single.MaxValue;
        if(comp_mp_top.isShowing)
            comp_mp_top.f_nonGemAutoUpdateInterval = Single.MaxValue;
    }
    public void DOGemTrail(Vector3 _from)
    {
        // Recolours only the first particle system of the trail, using the current theme's gem
        // colour.
        ParticleSystem.MainModule _main = trail_gem.ps[0].main;
        _main.startColor = ResourceController.Instance.GetGemTrailColor(ThemeController.Instance.s_theme);
        // If both the game bar and the multiplayer top bar are showing, the trail plays toward
        // both labels.
        if(comp_game.isShowing)
        {
            comp_game.f_nonGemAutoUpdateInterval = trail_gem.Duration();
            trail_gem.Play(_from,comp_game.lbl_coins.transform.position);
        }

        if(comp_mp_top.isShowing)
        {
            comp_mp_top.f_nonGemAutoUpdateInterval = trail_gem.Duration();
            trail_gem.Play(_from,comp_mp_top.lbl_coin.transform.position);
        }
    }
    /// <summary>
    /// Coin trails only target the multiplayer top bar; while that bar is hidden, nothing plays.
    /// </summary>
    public void DOCoinTrail(Vector3 _from)
    {
        if(comp_mp_top.isShowing)
        {
            comp_mp_top.f_nonGemAutoUpdateInterval = trail_coin.Duration();
            trail_coin.Play(_from,comp_mp_top.lbl_mpCoin.transform.position);
        }
    }
    /// <summary>
    /// Rebuilds scheduled notifications on pause and on quit. The daily-reward notification depends
    /// on b_notif, while the inactivity, energy and win-bonus ones do not.
    /// </summary>
    public void SetNotifications()
    {
        bool _notif_isOn = PlayerData.Instance.b_notif;
        
        if(_notif_isOn)
        {
            NotificationController.Instance.registerNotification();
            //set Next daily reward notification
            double _diff = PlayerData.Instance.d_dailyReward - Utils.DateTimeToUnixTimestamp (TimeController.Instance.currentTime);
            if( _diff>0 )
                NotificationController.Instance.setNotification((int)_diff,Localization.Get("game_name"),Localization.Get ("daily_notification"),"notif_daily_reward",2);
        }
        
        // The delays are in seconds: 604800, 1296000 and 2592000 are 7, 15 and 30 times 86400,
        // matching their tags. Each call in this method has its own trailing number, 2 through 7.
        NotificationController.Instance.setNotification(604800,    Localization.Get("game_name"),Localization.Get("long_time_no_login_notification"),"notif_7days",    3);
        NotificationController.Instance.setNotification(1296000,   Localization.Get("game_name"),Localization.Get("long_time_no_login_notification"),"notif_15days",   4);
        NotificationController.Instance.setNotification(2592000,   Localization.Get("game_name"),Localization.Get("long_time_no_login_notification"),"notif_30days",   5);

        // Time until every unlocked character has full energy, taken as the largest value over all
        // of them.
        float _diff_more = 0;

        //full energy
        for(int i=0;i<PlayerData.Instance.l_charData.Count;++i)
        {
            CharData _dat = PlayerData.Instance.l_charData[i];
            // The time to the next refresh plus one refresh period for each further missing point.
            // With max 5, 2 left, the next refresh in 120 s and a 600 s period: 120 + 2 * 600 =
            // 1320 s.
            if(!_dat.b_locked && _dat.i_energyLeft < GameSettings.Instance.GetMaxCharEnergy())
                _diff_more = Mathf.Max(_diff_more,(float)(_dat.d_energyRefresh - TimeController.Instance.d_currentTime) + (GameSettings.Instance.GetMaxCharEnergy() - _dat.i_energyLeft - 1)*GameSettings.Instance.GetCharEnergyRefreshTime());
        }
        if(_diff_more > 0)
        {
            // A minimum of 900 s applies, so a computed 300 s is scheduled at 900 s.
            _diff_more = Mathf.Max(900f,_diff_more);
            NotificationController.Instance.setNotification((int)_diff_more,Localization.Get("game_name"),Localization.Get("notification_energyFull"),"notif_full_energy",6);
        }
        //first win bonus
        if(PlayerData.Instance.d_firstWin > TimeController.Instance.d_currentTime)
        {
            // The win bonus is scheduled only while its time is still ahead, and uses the same 900
            // s minimum.
            float _f_diff_more = Mathf.Max(900f,(float)(PlayerData.Instance.d_firstWin - TimeController.Instance.d_currentTime));
            NotificationController.Instance.setNotification((int)_f_diff_more,Localization.Get("game_name"),Localization.Get("notification_winBonus"),"notif_win_bonus",7);
        }
    }

    public void Achievement()
    {
        AddViewOnTop(UIView.Achievement);
    }
    public void Ach_Claim(string _s)
    {
        // Nothing happens for an achievement that is not complete. Local rewards are granted at
        // once; the others need a connection and a server claim first.
        if( AchievementController.Instance.HasCompleted(_s))
        {
            if(!AchievementController.Instance.RequiresConnection(_s))
            {
                Ach_Claim_Success(_s,true);
            }
            else
            {
                if(!ConnectionTester.Instance.b_hasConnection)
                {
                    NewPopup(Localization.Get("no_internet"));
                    return;
                }
                AddViewOnTop(UIView.Connecting);
                // The server receives the expected gem total after the claim, and the client
                // grants its local part only once the server succeeds.
                ClientServerController.Instance.ClaimAchievement(_s,AchievementController.Instance.GetExpectedGemsAfter(_s),
                    ()=>
                    {
                        Ach_Claim_Success(_s,false);
                    },(__errorCode,__msg)=>
                        {
                            UIController_MP.Instance.Popup_Error(__errorCode,__msg);
                        });
            }
        }
    }
    /// <summary>
    /// A local claim takes the reward and resets the achievement; a server claim only adds the
    /// local part. Both then refresh the list and play a trail for each currency the profile
    /// grants.
    /// </summary>
    public void Ach_Claim_Success(string _s, bool _local)
    {
        if(_local)
            AchievementController.Instance.GetRewardAndReset(_s,false);
        else
            AchievementController.Instance.GetLocalRewardOnly(_s);
        AnalyticsController.LogEvent("rewarded_achievement_"+_s);
        RemoveAllViews(UIView.Connecting);
        comp_ach.ClaimedAchievement(_s);
        
        if(AchievementController.Instance.GetProfile(_s).i_coin>0)
            DOGemTrail(comp_ach.TrailPosition(_s));
        if(AchievementController.Instance.GetProfile(_s).i_mpCoin>0)
            DOCoinTrail(comp_ach.TrailPosition(_s));

        AudioSet.playSFX("achievement_claim");
    }

    /// <summary>
    /// Every popup helper passes HasPopupAtTop, so AddViewOnTop knows whether a popup-type view is
    /// already on top.
    /// </summary>
    public void NewPopup(string _s)
    {
        comp_popup.Init(_s,Localization.Get("OK"),null);
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewPopup(string _s,System.Action _ok)
    {
        comp_popup.Init(_s,Localization.Get("OK"),_ok);
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewPopup(string _s,string _yes,string _no,System.Action _a_yes, System.Action _a_no = null)
    {
        comp_popup.Init(_s,_yes,_no,_a_yes,_a_no);
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewSkinPopup(string _cost,System.Action _a_yes, System.Action _a_no)
    {
        comp_popup_mp.InitSkin(_cost,_a_yes,_a_no);
        AddViewOnTop(UIView.Popup_MP, HasPopupAtTop());
    }
    public void NewSADPopup(int _left,System.Action _a_yes, System.Action _a_no)
    {
        comp_popup_mp.InitSAD(_left,_a_yes,_a_no);
        AddViewOnTop(UIView.Popup_MP, HasPopupAtTop());
    }
    public void NewNotEnoughCurrencyPopup(PriceData _price)
    {
        // Multiplayer coins are tested first. A coin shortfall shows the gem popup with the
        // missing amount, so 300 needed with 120 held asks for 180. A price matching neither test
        // shows nothing.
        if(_price.type == PriceType.MPCoin || (_price.i_mpCoin > 0 && _price.i_mpCoin > PlayerData.Instance.i_mpCoins))
        {
            comp_popup.Init(Localization.Get("not_enough_coins"),Localization.Get("OK"),null);
            AddViewOnTop(UIView.Popup, HasPopupAtTop());
        }
        else if(_price.type == PriceType.Coin || (_price.i_coin > 0 && _price.i_coin > PlayerData.Instance.i_coins))
            NewNotEnoughGemPopup(_price.i_coin-PlayerData.Instance.i_coins);
    }

    public void NewAskForLikePopup()
    {
        NewAskForRatingPopup();
    }
    /// <summary>
    /// "Yes" marks the rating as asked, opens the rating page through ASCSDKBridge, and grants 200
    /// gems with a popup and trail. "Later" stamps the time and opens the comment form instead.
    /// </summary>
    public void NewAskForRatingPopup()
    {         
        AnalyticsController.LogEvent("ask_rating_show");
        comp_popup_rating.Init(()=>
            {
                AnalyticsController.LogEvent("ask_rating_yes");
                PlayerData.Instance.b_askedRating = true;
                PlayerData.SaveAndWrite();
                ASCSDKBridge.Instance.ToRating();
                RemoveViewOnTop();
                PlayerData.Instance.i_coins += 200;
                PlayerData.SaveAndWrite();
                HaltGemUpdate();
                NewGemPopup(200,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
                    {
                        RemoveAllViews(UIView.Popup_Gem);
                        DOGemTrail(comp_popup_gem.btn_ok.transform.position);
                    });
            },
            ()=>
            {
                PlayerData.Instance.b_askedRating = true;
                PlayerData.Instance.b_ratingLater = true;
                // _OnViewShowedStart reads this stamp, together with b_ratingLater, to ask again
                // after one day.
                PlayerData.Instance.d_askForRatingTime = Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime);
                PlayerData.SaveAndWrite();
                RemoveViewOnTop();
                NewAskForCommentPopup();
            });
        AddViewOnTop(UIView.Popup_Rating, HasPopupAtTop());
    }
    public void NewAskForCommentPopup()
    {
        // Sending the form marks the rating as asked and posts the feedback over HTTP. Cancelling
        // only marks it as asked.
        comp_popup_comment.Init((_form)=>
            {
                AnalyticsController.LogEvent("ask_comment_send");
                PlayerData.Instance.b_askedRating = true;
                PlayerData.SaveAndWrite();

                string s_url = "https://feedback-service.example/submitComment?" +
                    "gameplay=" + (_form.b_gameplay?"true":"false") +
                    "&control=" + (_form.b_control?"true":"false") +
                    "&sound=" + (_form.b_sound?"true":"false") +
                    "&art=" + (_form.b_art?"true":"false") +
                    "&UI=" + (_form.b_ui?"true":"false") +
                    "&others=" + (_form.b_others?"true":"false") +
                    "&comment=" + WWW.EscapeURL(_form.s_comment) +

                    "&lang=" + WWW.EscapeURL(Localization.language) +
                    "&v=" + PlatformSettings.currentPlatform.version +
                    "&d=" + UnityEngine.SystemInfo.deviceModel +
                    "&b=" + PlatformSettings.currentPlatform.bundleID;
                Debug.Log("URL: " + s_url);

                // The request is fire-and-forget: its callback only logs the response text, or
                // that there was none.
                new BestHTTP.HTTPRequest(new System.Uri(s_url),(
                    (req, response) =>
                    {
                        if(response != null)
                        {
                            Debug.Log("Submitted comment: " + response.DataAsText);
                        }
                        else
                        {
                            // hummm, no response from the address, something is wrong?
                            Debug.Log("Submitted comment: no response");
                        }
                    }
                )).Send();
                     
                // The form closes at once, without waiting for the HTTP response.
                RemoveViewOnTop();
            },
            ()=>
            {
                PlayerData.Instance.b_askedRating = true;
                PlayerData.SaveAndWrite();
                RemoveViewOnTop();
            });
        AddViewOnTop(UIView.Popup_Comment, HasPopupAtTop());
    }
    public void NewAskForQuitPopup()
    {
        // An unfinished single-player game is force-saved before the app quits through
        // ASCSDKBridge.
        if(GameController.Instance.m_state == GameState.Playing)
            GameController.Instance.ForceSave();
        ASCSDKBridge.Instance.Quit();
    }
    public void NewAskForGameQuitPopup()
    {
        ASCSDKBridge.Instance.Quit();
    }
    public void NewCannotUsePopup()
    {
        comp_popup.Init(Localization.Get("cannot_use"),Localization.Get("OK"),null);
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewNotEnoughGemPopup(int _gem)
    {
        // The buy button replaces this popup with the IAP shop view; cancel has no action.
        comp_popup_gem.Init(Localization.Get("not_enough_gems"),_gem,Localization.Get("ask_buy"),Localization.Get("cancel"),()=>
                {
                    RemoveViewOnTop();
                    AddViewOnTop(UIView.IAP);
                },null);
        AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
    }
    public void NewNotEnoughGemADPopup(int _gem,System.Action _callback)
    {
        // Offers one rewarded ad to cover a gem shortfall, then runs _callback so the blocked
        // action is tried again.
        AnalyticsController.LogEvent("no_more_gems");
        comp_popup_gem.Init(Localization.Get("ask_watch_ads_buy_item"),_gem,Localization.Get("cancel"),()=>
            {
                //Prevent rejection
                if(comp_popup_gem.f_invalidateTimer>0)
                    return;
                comp_popup_gem.f_invalidateTimer = 1f;

                AnalyticsController.LogEvent("no_more_gems_ad");
                AdsController.Instance.ShowIncentivizedAd(()=>
                    {
                        AnalyticsController.LogEvent("no_more_gems_get");
                        // The balance grows by i_adsReward, while the popup shows the shortfall
                        // _gem. With a 40 shortfall and a reward of 500, the popup says 40 and the
                        // balance rises by 500.
                        PlayerData.Instance.i_coins += GameSettings.Instance.i_adsReward;
                        PlayerData.SaveAndWrite();   
                        HaltGemUpdate();
                        NewGemPopup(_gem,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
                            {
                                RemoveAllViews(UIView.Popup_Gem);
                                DOGemTrail(comp_popup_gem.btn_ok.transform.position);
                                // The retry runs only after the player confirms the gem popup and
                                // the trail has started.
                                _callback();
                            });
                        AchievementController.Instance.WatchedAdsForSP();
                    });
            },null);
        AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
    }
    public void NewUFOGemADPopup(int _gem)
    {
        // With an ad ready, the player may watch it for _gem gems or close the popup. Without one,
        // the fallback grants the smaller no-ad amount.
        if(AdsController.Instance.CanShowIncentivizedAd())
        {
            AnalyticsController.LogEvent("ufo_" + _gem + "_show");
            comp_ufo_gem.Init(Localization.Get("time_bonus"),_gem,()=>
                {
                    RemoveViewOnTop();
                },
                ()=>
                {
                    //Prevent rejection
                    if(comp_ufo_gem.f_invalidateTimer>0)
                        return;
                    comp_ufo_gem.f_invalidateTimer = 1f;

                    AnalyticsController.LogEvent("ufo_" + _gem + "_click");
                    AdsController.Instance.ShowIncentivizedAd(()=>
                        {
                            AnalyticsController.LogEvent("ufo_" + _gem + "_get");
                            PlayerData.Instance.i_coins += _gem;
                            PlayerData.SaveAndWrite();   
                            // The buttons are disabled before the 0.3 s delay, so the popup cannot
                            // be closed or used again during the pause that precedes the trail.
                            comp_ufo_gem.EnableBtns(false);
                            HaltGemUpdate();
                            DOTween.Sequence().AppendInterval(0.3f).AppendCallback(()=>
                                {
                                    RemoveViewOnTop();
                                    DOGemTrail(comp_ufo_gem.lbl_coins.transform.position);
                                });
                            AchievementController.Instance.WatchedAdsForSP();
                        });
                },true);
            AddViewOnTop(UIView.UFO_Gem, HasPopupAtTop());
        }
        else
        {
            if(AdsController.Instance.IsLoadingIncentivizedAd())
                AnalyticsController.LogEvent("ufo_dl_ads");
            else
                AnalyticsController.LogEvent("ufo_no_ads");
            
            NewUFOGemPopup(GameSettings.Instance.i_ufoGemReward_noAds);
        }
    }
    public void NewUFOGemPopup(int _gem)
    {
        AnalyticsController.LogEvent("ufo_" + _gem + "_show");
        // The gems are added only when the player confirms, not when the popup opens.
        comp_ufo_gem.Init(Localization.Get("time_bonus"),_gem,Localization.Get("cool"),()=>
            {
                PlayerData.Instance.i_coins += _gem;
                PlayerData.SaveAndWrite();
                RemoveViewOnTop();
                DOGemTrail(comp_ufo_gem.lbl_coins.transform.position);
            });
        AddViewOnTop(UIView.UFO_Gem, HasPopupAtTop());
    }
    public void NewUFOIAPPopup(InAppPurchaseInfo _info, CN_PB.Product _prod, CN_PB.Product _orgProd, float _discount)
    {
        // The analytics event name takes only the last character of the purchase ID.
        AnalyticsController.LogEvent("ufo_iap"+_info.ID[_info.ID.Length-1]+"_show");
        comp_ufo_iap.Init(_info,_prod,_orgProd,_discount,()=>
            {   
                // The product id is kept so _onPurchaseSuccess can tell this purchase apart and
                // close the UFO view with it.
                s_pendingUFOIAP = _info.productIdentifier;
                IAPController.GetInstance().purchaseProduct(s_pendingUFOIAP,1,null,null,null,null);
            });
        AddViewOnTop(UIView.UFO_IAP, HasPopupAtTop());
    }
    [UnityEngine.Space(100)]
    public string s_pendingUFOIAP = string.Empty;

    #region Wheel reward
    /// <summary>
    /// The ad wheel's reward pool. Each entry's value at the same index in l_reward_AD_chance_real
    /// is handed to the Ixnonia.Utils seeded picker along with the entry.
    /// </summary>
    List<UFOReward> l_reward_AD = new List<UFOReward>(){UFOReward.gem_1500,UFOReward.gem_1000,UFOReward.gem_2000,UFOReward.Renew,UFOReward.Upgrade,UFOReward.Swap,UFOReward.gem2_10m,UFOReward.gem2_30m};
    /// <summary>
    /// AD only
    /// </summary>
    List<float> l_reward_AD_chance = new List<float>(){1f,1,1,0.5f,0.5f,0.3f,0.3f,0.1f};
    List<float> l_reward_AD_chance_sp = new List<float>(){0.1f,0.7f,0.7f};
    /// <summary>
    /// The gem entries carry 0 because GetUFOWheelReward draws gem rewards with UnityEngine.Random
    /// rather than with these values; only the item entries use them.
    /// </summary>
    List<int> l_reward_AD_chance_real = new List<int>(){0,0,0,4,5,2,3,1};
    /// <summary>
    /// Values for the seeded Coin or Item choice, in the order of the {"Coin","Item"} list in
    /// GetUFOWheelReward: 3 for coins and 2 for items.
    /// </summary>
    List<int> l_reward_AD_chance_type = new List<int>(){3,2};
    /// <summary>
    /// Free only
    /// </summary>
    List<UFOReward> l_reward_free = new List<UFOReward>(){UFOReward.gem_30,UFOReward.gem_40,UFOReward.gem_50,UFOReward.Remove,UFOReward.Rewind,UFOReward.Renew,UFOReward.Upgrade,UFOReward.Swap,UFOReward.gem2_3m,UFOReward.gem2_10m};
    List<float> l_reward_free_chance = new List<float>(){1f,1,1,0.5f,0.5f,0.2f,0.1f,0.05f,0.2f,0.05f};
    /// <summary>
    /// The free wheel's per-entry values, parallel to l_reward_free; the gem entries are 0 for the
    /// same reason as on the ad wheel.
    /// </summary>
    List<int> l_reward_free_chance_real = new List<int>(){0,0,0,4,4,3,2,2,2,1};
    /// <summary>
    /// The free wheel's Coin and Item values, 4 and 1.
    /// </summary>
    List<int> l_reward_free_chance_type = new List<int>(){4,1};
    #endregion
    #region AD
    public void Game_UFOWheel_AD()
    {
        // FreeUFO(true) selects the show-only wheel, which has just an OK button and the tutorial
        // flag, instead of the watch-ad wheel.
        bool b_sp = GameSettings.Instance.FreeUFO(true);

        if(AdsController.Instance.CanShowIncentivizedAd())
        {
            AnalyticsController.LogEvent("sp_ufo_ads");

            List<UFOReward> _rewardsShown = null;
            int _index = 0;
            // The result is decided before the wheel opens. The PlayerData seed and position
            // counters are passed by reference, so the pick can move them.
            bool _isCoin = GetUFOWheelReward(l_reward_AD,l_reward_AD_chance_type,l_reward_AD_chance_real,ref PlayerData.Instance.seed_AD_type,ref PlayerData.Instance.pos_AD_type,ref PlayerData.Instance.seed_AD,ref PlayerData.Instance.pos_AD,out _rewardsShown,out _index);
            
            //Only get reward when watching ADs
            if(!b_sp)
            {
                //Display reward
                comp_wheel.InitAD(_rewardsShown,new List<float>(){0.2f,0.2f,0.2f,0.2f,0.2f},_index,
                    ()=> {
                        UFOWheel_Finish(_rewardsShown[_index],true);
                    },
                    ()=>
                    {
                        AnalyticsController.LogEvent("sp_ufo_ads_clicked");
                        AdsController.Instance.ShowIncentivizedAd(()=>
                        {
                            AnalyticsController.LogEvent("_ads_ufo");

                            //Start 360 rotation animation
                            comp_wheel.StartWheel();

                            // The counters are advanced and saved only in the ad-completion
                            // callback. The item counters move only when the pick was not a coin.
                            Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD_type,ref PlayerData.Instance.pos_AD_type,l_reward_AD_chance_type);
                            if(!_isCoin)
                                Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD,ref PlayerData.Instance.pos_AD,l_reward_AD_chance_real);

                            PlayerData.SaveAndWrite();
                        });
                    }
                    ,()=> {
                        RemoveViewOnTop();
                    },0.75f);
            }
            else
            {
                // The show-only wheel advances and saves the counters straight away, since there
                // is no ad to wait for.
                Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD_type,ref PlayerData.Instance.pos_AD_type,l_reward_AD_chance_type);
                if(!_isCoin)
                    Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_AD,ref PlayerData.Instance.pos_AD,l_reward_AD_chance_real);
                PlayerData.SaveAndWrite();

                //Display reward with ok only
                comp_wheel.Init(_rewardsShown,new List<float>(){0.2f,0.2f,0.2f,0.2f,0.2f},_index,
                    ()=> {
                        UFOWheel_Finish(_rewardsShown[_index],false,true);
                    },0.75f);
            }

            AddViewOnTop(UIView.Wheel);
        }
        else
        {
            // Without a ready ad, the free wheel opens instead, after logging whether an ad was
            // still loading.
            if(AdsController.Instance.IsLoadingIncentivizedAd())
                AnalyticsController.LogEvent("sp_ufo_dl_Ads");
            else
                AnalyticsController.LogEvent("sp_ufo_no_Ads");

            //Free mode
            Game_UFOWheel_Free();
        }
    } 

    public void Game_UFOWheel_Free()
    {
        bool b_sp = GameSettings.Instance.FreeUFO(false);

        AnalyticsController.LogEvent("sp_ufo_normal");

        List<UFOReward> _rewardsShown = null;
        int _index = 0;
        // Uses the free pool and the free counters, which are kept apart from the ad counters in
        // PlayerData.
        bool _isCoin = GetUFOWheelReward(l_reward_free,l_reward_free_chance_type,l_reward_free_chance_real,ref PlayerData.Instance.seed_free_type,ref PlayerData.Instance.pos_free_type,ref PlayerData.Instance.seed_free,ref PlayerData.Instance.pos_free,out _rewardsShown,out _index);

        // The counters are advanced and saved before the wheel shows, so leaving the wheel still
        // uses up this result.
        Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_free_type,ref PlayerData.Instance.pos_free_type,l_reward_free_chance_type);
        if(!_isCoin)
            Ixnonia.Utils.AdvanceRandom(ref PlayerData.Instance.seed_free,ref PlayerData.Instance.pos_free,l_reward_free_chance_real);
        PlayerData.SaveAndWrite();

        comp_wheel.Init(_rewardsShown,new List<float>(){0.2f,0.2f,0.2f,0.2f,0.2f},_index,
            ()=> {
                UFOWheel_Finish(_rewardsShown[_index],false,b_sp);
            },0.75f);
        AddViewOnTop(UIView.Wheel);
    }

    #region Wheel core mechinism

    /// <summary>
    /// First makes a seeded Coin or Item choice. Coin picks a random gem reward plus two items;
    /// Item picks a seeded item that can be used now, plus one random other item. All gem entries
    /// are always included. The list is shuffled, and the function returns the shown rewards, the
    /// winner's index, and whether it was a coin.
    /// </summary>
    public bool GetUFOWheelReward(List<UFOReward> _rewardsTypes, List<int> _rewardTypeChances, List<int> _rewardChances, ref int _seed_type, ref int _pos_type, ref int _seed, ref int _pos, out List<UFOReward> _rewards, out int _index)
    {
        List<UFORewardChance> _rewardChances_all = new List<UFORewardChance>();

        for(int i=0;i<_rewardsTypes.Count;++i)
        {
            UFORewardChance _rew = new UFORewardChance()
            {
                reward = _rewardsTypes[i],
                chance_real = _rewardChances[i]
            };
            _rewardChances_all.Add(_rew);
        }

        List<UFORewardChance> l_rew_item = new List<UFORewardChance>();
        List<UFORewardChance> l_rew_coin = new List<UFORewardChance>();
        List<UFORewardChance> l_rew_all = new List<UFORewardChance>();

        for(int i=0;i<_rewardChances_all.Count;++i)
        {
            // These six gem rewards go to both the coin list and the shown list; every other
            // reward is an item that is only shown if picked.
            if(_rewardChances_all[i].reward==UFOReward.gem_30 || _rewardChances_all[i].reward==UFOReward.gem_40 || _rewardChances_all[i].reward==UFOReward.gem_50 || _rewardChances_all[i].reward==UFOReward.gem_1000 || _rewardChances_all[i].reward==UFOReward.gem_1500 || _rewardChances_all[i].reward==UFOReward.gem_2000)
            {
                l_rew_coin.Add(_rewardChances_all[i]);
                l_rew_all.Add(_rewardChances_all[i]);
            }
            else
            {
                l_rew_item.Add(_rewardChances_all[i]);
            }
        }
        UFORewardChance _reward = null;
        List<string> _choice = new List<string>(){"Coin","Item"};
        Debug.Log("Determine Coin / Item: ");
        // Logs the upcoming seeded choices for debugging; only the Pick calls below decide the
        // result.
        Ixnonia.Utils.LogListFromSeed(_seed_type,_pos_type,_rewardTypeChances,_choice);
        Debug.Log("Determine Item: ");
        Ixnonia.Utils.LogListFromSeed(_seed,_pos,l_rew_item.ConvertAll(__x=>__x.chance_real),l_rew_item);
        bool _isCoin = false;
        string _choice_real = Ixnonia.Utils.PickFromListFromSeed(ref _seed_type,ref _pos_type,_rewardTypeChances,_choice);
        if(_choice_real == "Coin")
        {
            // The gem amount is drawn with UnityEngine.Random, not from the seeded counters.
            _reward = l_rew_coin[UnityEngine.Random.Range(0,l_rew_coin.Count)];
            Ixnonia.Utils.PickFromList(l_rew_item,2,ref l_rew_all);
            _isCoin = true;
        }
        else
        {
            // Keeps picking until the item is a power that can apply now, or a reward with no
            // check here, such as the gem2 double-coin timers. Each rejection advances the item
            // counters and picks again.
            bool _flag_failed = true;
            while(_flag_failed)
            {
                _flag_failed = false;
                _reward = Ixnonia.Utils.PickFromListFromSeed(ref _seed,ref _pos, l_rew_item.ConvertAll(__x=>__x.chance_real),l_rew_item);

                if( _reward.reward == UFOReward.Remove && !GameController.Instance.gc_power.b_canRemove(true) )
                    _flag_failed = true;
                else if( _reward.reward == UFOReward.Renew && !GameController.Instance.gc_power.b_canRemove2(true) )
                    _flag_failed = true;
                else if( _reward.reward == UFOReward.Rewind && !GameController.Instance.gc_power.b_canRewind(true) )
                    _flag_failed = true;
                else if( _reward.reward == UFOReward.Shuffle && !GameController.Instance.gc_power.b_canShuffle(true) )
                    _flag_failed = true;
                else if( _reward.reward == UFOReward.Swap && !GameController.Instance.gc_power.b_canSwap(true) )
                    _flag_failed = true;
                else if( _reward.reward == UFOReward.Upgrade && !GameController.Instance.gc_power.b_canUpgrade(true) )
                    _flag_failed = true;
                
                if(_flag_failed)
                {
                    Ixnonia.Utils.AdvanceRandom(ref _seed,ref _pos,_rewardChances);
                    Debug.Log("Retry Determine Item: ");
                    Ixnonia.Utils.LogListFromSeed(_seed,_pos,l_rew_item.ConvertAll(__x=>__x.chance_real),l_rew_item);
                }
            }
            // The winner is removed before the filler is drawn, so the filler differs from it.
            // With the three gem entries, this gives the five slots the wheel expects.
            l_rew_item.Remove(_reward);
            l_rew_all.Add(_reward);
            l_rew_all.Add(l_rew_item[UnityEngine.Random.Range(0,l_rew_item.Count)]);
        }
        
        GenericUtils.Shuffle(l_rew_all);
        
        // The index is found after the shuffle, so it points at the winner's slot on screen.
        _index = l_rew_all.IndexOf(_reward);
        
        _rewards = l_rew_all.ConvertAll(__x=>__x.reward);

        return _isCoin;
    }

    /// <summary>
    /// Handle the reward won on the wheel
    /// </summary>
    public void UFOWheel_Finish(UFOReward _reward, bool _isAD, bool _tutorial = false)
    {
        // The tutorial wheel skips analytics. The others log the reward name in lower case under
        // the ad or normal prefix.
        if(!_tutorial)
        {
            if(_isAD)
                AnalyticsController.LogEvent("sp_ufo_ads_" + _reward.ToString().ToLower());
            else
                AnalyticsController.LogEvent("sp_ufo_nor_" + _reward.ToString().ToLower());
        }

        // The wheel's callbacks are cleared before any follow-up panel, so they cannot fire a
        // second time.
        comp_wheel.RemoveCallbacks();

        //Power reward
        if(_reward == UFOReward.Remove||
           _reward == UFOReward.Renew ||
           _reward == UFOReward.Rewind ||
           _reward == UFOReward.Shuffle ||
           _reward == UFOReward.Swap ||
           _reward == UFOReward.Upgrade)
        {
            {
                // A power reward asks first. Accepting closes the wheel and uses the power for
                // free once the tween finishes; declining just closes it.
                comp_wheel.ShowAskPanel(()=>
                    {
                        this.RemoveViewOnTop();
                        this.viewController.OnTweenCompletion(()=>
                        {
                            comp_game.UsePowerForFree(_reward,true);
                        });
                    },()=>
                    {
                        RemoveViewOnTop();
                    });
            }
        }
        //Coin reward
        else if(_reward==UFOReward.gem_30 || _reward==UFOReward.gem_40 || _reward==UFOReward.gem_50 || _reward==UFOReward.gem_1000 || _reward==UFOReward.gem_1500 || _reward==UFOReward.gem_2000)
        {

            // Turns each gem reward into its amount. The view closes after trail_gem.Duration(),
            // so the trail finishes while the wheel is still on screen.
            int _gems = 0;
            switch(_reward)
            {
            case UFOReward.gem_30:
                _gems = 30;
                break;
            case UFOReward.gem_40:
                _gems = 40;
                break;
            case UFOReward.gem_50:
                _gems = 50;
                break;
            case UFOReward.gem_1000:
                _gems = 1000;
                break;
            case UFOReward.gem_1500:
                _gems = 1500;
                break;
            case UFOReward.gem_2000:
                _gems = 2000;
                break;
            }
            PlayerData.Instance.i_coins += _gems;
            PlayerData.SaveAndWrite();
            DOGemTrail(comp_wheel.wheel.tex_base_reward.transform.position);
            DOTween.Sequence().AppendInterval(trail_gem.Duration()).AppendCallback(()=>
                {
                    RemoveViewOnTop();
                });
        }
        //Time
        else if(_reward==UFOReward.gem2_3m || _reward==UFOReward.gem2_10m || _reward==UFOReward.gem2_30m)
        {
            // The double-coin end is computed from now. A 10-minute win gives now + 600 s, but if
            // the current end is already now + 900 s, nothing changes.
            double _d = TimeController.Instance.d_currentTime;
            if(_reward == UFOReward.gem2_3m)
                _d += 180;
            else if(_reward == UFOReward.gem2_10m)
                _d += 600;
            else if(_reward == UFOReward.gem2_30m)
                _d += 1800;

            if(_d > PlayerData.Instance.d_doubleCoin)
            {
                PlayerData.Instance.d_doubleCoin = _d;
                this.viewController.OnTweenCompletion(()=>
                    {
                        comp_game.UpdateDCoin();
                    });
                PlayerData.SaveAndWrite();
            }
            RemoveViewOnTop();
        }
        else
        {
            //Stop quick continue when reward is empty, just go back
            RemoveViewOnTop();
        }
    }
    #endregion
    #endregion
    float f_game_continue_invalidateTimer = 0;
    public void NewAskForContinuePopup()
    {
        // Watching the ad leads to Game_Clicked_Continue, and cancelling ends the game through
        // Finish.
        comp_popup.InitAD(Localization.Get("game_over_ask_ads_for_continue"),Localization.Get("cancel"),Game_Clicked_Continue,()=>
            {
                RemoveViewOnTop();
                GameController.Instance.Finish();
            });
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewGameOverPopup()
    {
        // "Use" resumes play, so the player can still use a power; "ignore" ends the game through
        // Finish.
        comp_popup.Init(Localization.Get("useItem_beforeGameover"),Localization.Get("use"),Localization.Get("ignore"),()=>
            {
                RemoveViewOnTop();
                GameController.Instance.Resume();
            },
            ()=>
            {
                RemoveViewOnTop();
                GameController.Instance.Finish();
            }
            ,false);
        AddViewOnTop(UIView.Popup, HasPopupAtTop());
    }
    public void NewDailyRewardPopup(int _gem)
    {
        // On confirm, the popup closes, the gems are added, the next reward time is stored and the
        // controller refreshed before saving, so DailyReward shows nothing until that time.
        comp_daily_reward.Init(Localization.Get("daily_rewards"),_gem,Localization.Get("confirm"),()=>
            {
                RemoveViewOnTop();
                PlayerData.Instance.i_coins += _gem;
                PlayerData.Instance.d_dailyReward = DailyRewardController.Instance.GetNextDailyRewardTime();
                DailyRewardController.Instance.RefreshDailyReward();
                PlayerData.SaveAndWrite();
                DOGemTrail(comp_ufo_gem.lbl_coins.transform.position);
            });
        AddViewOnTop(UIView.Daily_Reward, HasPopupAtTop());
    }
    public void NewGemPopup(int _gem,string _msg,string _ok,System.Action _callback)
    {
        comp_popup_gem.InitSingle(_msg,_gem,_ok,_callback);
        AddViewOnTop(UIView.Popup_Gem, HasPopupAtTop());
    }
    #endregion
    #region overrides
    void addGameListeners()
    {
        // OnEnable subscribes these and OnDisable removes the same set, so a re-enabled controller
        // holds one subscription for each handler.
        GameController.OnStateChange += _onStateChange;
        GameController.OnInitAsNew += _onInitAsNew;
        GameController.OnInitFromProgress += _onInitFromProgress;

        OnFinishedShowView += _onFinishedShowView;
        OnAddedView += _onAddedView;

        IAPController.OnPurchaseSuccess += _onPurchaseSuccess;
        GC.GC_Power.OnUsedPowerPaid += _onUsedItemPaid;
    }
    void removeGameListeners()
    {
        GameController.OnStateChange -= _onStateChange;
        GameController.OnInitAsNew -= _onInitAsNew;
        GameController.OnInitFromProgress -= _onInitFromProgress;
        
        OnFinishedShowView -= _onFinishedShowView;
        OnAddedView -= _onAddedView;

        IAPController.OnPurchaseSuccess -= _onPurchaseSuccess;
        GC.GC_Power.OnUsedPowerPaid -= _onUsedItemPaid;
    }
    
    void _onUsedItemPaid(GC.GC_Power.Type _type)
    {
        // Any paid power use counts toward the item-pack offers.
        Game_Item_Recommend();
    }

    void _onInitAsNew()
    {
        // The new-game event is skipped when returning from the tutorial and outside simple
        // single-player mode.
        if(!comp_game.b_backAfterTutorial && GameController.Instance.m_mode == GameMode.SingleSimple)
            AnalyticsController.LogEvent("sp_new_game");

        // A headstart is queued only for a simple single-player game that is not the tutorial, and
        // only after the tutorial has been seen.
        if(PlayerData.Instance.b_showedTutorial && GameController.Instance.m_mode == GameMode.SingleSimple && !GameController.Instance.b_tutorial)
            b_pendingHeadstart = true;
    }
    void _onStateChange(GameState _from,GameState _to)
    {
        // Start clears the stack and pushes Start; it also opens the free theme picker while
        // b_pendingTheme is set.
        if(_to == GameState.Start)
        {
            RemoveAllViews();
            this.AddViewOnTop(UIView.Start);

            if(PlayerData.Instance.b_pendingTheme)
            {
                comp_theme.InitAsFree();
                AddViewOnTop(UIView.Theme, true);
            }
        }
        if(_to == GameState.Playing)
        {
            // Entering play arms the rating prompt, clears the stack and pushes the screen for the
            // mode.
            b_readyAskForRating = true;
            RemoveAllViews();
            if(GameController.Instance.m_mode == GameMode.SingleSimple)
                AddViewOnTop(UIView.Game);
            else if(GameController.Instance.m_mode == GameMode.Survival)
                uiMP.Surv_Start();
        }
        if(_to == GameState.GameOver)
        {
            // Game over resets the game component's state before its view is replaced.
            comp_game.ResetState();
            RemoveAllViews();
            AddViewOnTop(UIView.GameOver);
        }
        if(_to == GameState.Continue)
        {
            //Add 1 second delay here for "flying", such "game flows much better"
            DOTween.Sequence().AppendInterval(1).AppendCallback(()=>
                {
                    if(!GameController.Instance.gc_continue.b_used || DebugSettings.Instance.b_alwaysContinue)
                    {
                        #region Analytics
                        if(AdsController.Instance.CanShowIncentivizedAd())
                        {
                            AnalyticsController.LogEvent("sp_continue_Show");
                        }
                        else
                        {
                            if(AdsController.Instance.IsLoadingIncentivizedAd())
                                AnalyticsController.LogEvent("sp_continue_dl_Ads");
                            else
                                AnalyticsController.LogEvent("sp_continue_dl_Ads");
                        }                           
                        #endregion

                        // With no free continue and no ad ready, the player gets the game-over
                        // popup instead of a wheel.
                        if(GameSettings.Instance.FreeContinue() || AdsController.Instance.CanShowIncentivizedAd())
                        {
                            Game_Continue();
                        }
                        else
                        {
                            Debug.LogWarning("Showing game over because no Ads available yet");
                            NewGameOverPopup();
                        }
                    }
                    else
                    {
                        NewGameOverPopup();
                    }
                });
        }
    }
    void _onInitFromProgress(Progress _prog)
    {
        // A game restored from saved progress never shows the tutorial.
        comp_game.Init(false, false, false);
    }

    /// <summary>
    /// Post-animation bonuses
    /// </summary>
    void _onFinishedShowView(UIView _view)
    {
        // Runs when a view's show animation ends, so rating prompts, interstitials and headstarts
        // open only after the screen is in place.
        if(_view == UIView.Start)
        {
            _OnViewShowedStart();
        }
        else if(_view == UIView.Result)
        {
            _OnViewShowedResult();
        }
        else if(_view == UIView.Game)
        {
            if(b_pendingHeadstart)
            {
                b_pendingHeadstart = false;
                Game_Headstart();
            }
        }

        // The one-time bundle recommendation waits for the first Game or Start view.
        if(b_rec_bundle)
        {
            if(_view == UIView.Game || _view == UIView.Start)
            {
                b_rec_bundle = false;
                Title_Recommend_Bundle();
            }
        }
    }
    public void _OnViewShowedStart()
    {
        if(b_readyAskForRating)
        {
            // The first ask needs 5 or more completed games this version and no earlier ask.
            if(!PlayerData.Instance.b_askedRating && PlayerData.Instance.i_completedGamesThisVersion >= 5)
            {
                //Ready Ask for rating, after showing start page
                b_readyAskForRating = false;
                NewAskForLikePopup();
            }
            else if(PlayerData.Instance.b_ratingLater)
            {
                // After "later", the prompt returns once at least 1 day has passed since the
                // stamp.
                if((TimeController.Instance.currentTime-Utils.UnixTimeStampToDateTime_Local(PlayerData.Instance.d_askForRatingTime)).TotalDays>=1)
                {
                    b_readyAskForRating = false;
                    PlayerData.Instance.b_ratingLater = false;
                    NewAskForLikePopup();
                }
            }
        }
    }
    void _OnViewShowedResult()
    {
        // Each result screen counts one game for AdsController, which then decides whether an
        // interstitial is due.
        AdsController.Instance.i_games++;
        if(AdsController.Instance.CanShowInterstitialAd())
        {
            AdsController.Instance.ShowInterstitialAd();
            AchievementController.Instance.WatchedAdsForSP();
        }
    }
    /// <summary>
    /// Changes in tileview
    /// </summary>
    void _onAddedView(UIView _view)
    {
        // _onAddedView runs when a view is pushed, before it finishes showing, so the tile view is
        // hidden before the new screen animates in.
        if(_view == UIView.Start)
        {
            tileView.go_parent.SetActive(false);
            tileView.go_shadow.SetActive(false);
            AnalyticsController.LogEvent("game_start_game");
        }
        else if(_view == UIView.GameOver)
        {
            tileView.go_shadow.SetActive(false);
        }
        else if(_view == UIView.Result)
        {
            tileView.go_parent.SetActive(false);
            tileView.go_shadow.SetActive(false); //Don't comment out it's important!!! that's the shadow bugs we found before!
        }
    }
    void _onPurchaseSuccess(InAppPurchaseInfo _info)
    {
        // These flags drive Title_Recommend_Bundle, and they are saved before any popup.
        PlayerData.Instance.b_boughtIAP = true;
        PlayerData.Instance.b_justBoughtIAP = true;

        PlayerData.SaveAndWrite();

        // A pending UFO purchase closes both the UFO view and the gem popup. After a match the
        // pending id is set to null.
        if(s_pendingUFOIAP==_info.productIdentifier)
        {
            AnalyticsController.LogEvent("ufo_iap"+s_pendingUFOIAP[s_pendingUFOIAP.Length-1]+"_buy");
            s_pendingUFOIAP = null;
            HaltGemUpdate();
            NewGemPopup(_info.amount,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
                {
                    RemoveAllViews(UIView.UFO_IAP);
                    RemoveAllViews(UIView.Popup_Gem);
                    DOGemTrail(comp_popup_gem.btn_ok.transform.position);
                });
        }
        else if(_info.amount > 0)
        {
            HaltGemUpdate();
            NewGemPopup(_info.amount,Localization.Get("got_gems"),Localization.Get("confirm"),()=>
                {
                    RemoveAllViews(UIView.Popup_Gem);
                    DOGemTrail(comp_popup_gem.btn_ok.transform.position);
                });
        }

        // Every purchase is reported to the server, whichever popup branch ran.
        ClientServerController.Instance.ProcessIAP(_info);//send purchase signal

        // Item packs refresh the power buttons right away if the game screen is showing.
        if(_info.ID.StartsWith("freeItem") && comp_game.isShowing)
        {
            comp_game.UpdatePower();
        }
    }
    #endregion overrides

    void OnApplicationPause(bool _b)
    {
        // On resume, sent notifications are cancelled and logged, and the system chrome is set
        // again; on pause, the notifications are rescheduled.
        if(!_b)
        {
            string _s_notif_sent = NotificationController.Instance.detectAndCancelAllNotification();
            if(_s_notif_sent != null)
            {
                AnalyticsController.LogEvent(_s_notif_sent);
            }
            ApplicationChrome.Apply();
        }
        
        if(_b)
        {
            SetNotifications();
        }
    }
    void OnApplicationQuit()
    {
        //Actually, it's not reliable that if they quit before play, SP will still launch
        if(UIController.Instance.currentViewEnum==UIView.Start && !GameController.Instance.b_played)
            AnalyticsController.LogEvent("game_quit_without_play");

        SetNotifications();
    }
    #region unity
    protected override void Awake()
    {
        base.Awake();
        // Set after base.Awake, so the first Game or Start view can run the bundle recommendation.
        b_rec_bundle = true;
    }
    void OnEnable()
    {
        // Instance is set before the global components are registered and the listeners added, so
        // handlers that run on those events can use it.
        Instance = this;

        this.RefreshGlobalComponents();
        
        addGameListeners();
    }
    void OnDisable()
    {
        removeGameListeners();
    }

    protected override void Start()
    {
        base.Start();

        {
                 // At start-up, notifications are cancelled and the one that was sent, if any, is
                 // logged, the same as on resume.
                 string _s_notif_sent = NotificationController.Instance.detectAndCancelAllNotification();
                 if(_s_notif_sent!=null)
                     AnalyticsController.LogEvent(_s_notif_sent);
        }

        AudioSet.playBGM("theme", false);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    protected override void Update()
    {
        base.Update();

        // The back flag is raised only while no menu tween is running, so back presses during
        // transitions are dropped.
        if(Input.GetKeyDown(KeyCode.Escape) && this.CanClick())
        {
            b_pressedBack = true;
        }
        else
        {
            b_pressedBack = false;
        }

        if(b_choosingChar && !GameController.Instance.gc_time.CanSelectChar())
        {
            b_choosingChar = false;
            RemoveAllViews(UIView.Surv_Char);
        }

        // Both timers count down by frame time and stop at 0.
        if(f_shop_watchAd_invalidateTimer > 0)
        {
            f_shop_watchAd_invalidateTimer -= Time.deltaTime;
            f_shop_watchAd_invalidateTimer  = f_shop_watchAd_invalidateTimer<0?0:f_shop_watchAd_invalidateTimer;
        }
        if(f_game_continue_invalidateTimer > 0)
        {
            f_game_continue_invalidateTimer -= Time.deltaTime;
            f_game_continue_invalidateTimer  = f_game_continue_invalidateTimer<0?0:f_game_continue_invalidateTimer;
        }
    }
    protected override void onClicked(UIBtn _btn)
    {
        base.onClicked(_btn);

        switch(_btn)
        {
        // The back button in the wheel's star popup only pops the top view.
        case UIBtn.popup_star_in_wheel_back:
            {
                RemoveViewOnTop();
            }
            break;
        }
    }

    //To prevent accidental error, we must make sure only 1 tween can happen at once. Game stack will not be affected by this condition but controlled by "GameController". But UI might uses this function.
    /// <summary>
    /// Only checks the menu system. If more than 1 views, assumed to be blocking.
    /// </summary>
    public override bool CanClick()
    {
        // Clicks are refused while any menu tween is in flight; the game board's own stack is not
        // checked here.
        return viewController.l_menuTweens.Count == 0;
    }

    private bool HasPopupAtTop()
    {
        // True when the top view is one of these popup-style screens; the result is passed to
        // AddViewOnTop by every popup helper.
        return 
            currentViewEnum == UIView.Popup_MP ||
            currentViewEnum == UIView.Popup ||
            currentViewEnum == UIView.Popup_Comment ||
            currentViewEnum == UIView.Popup_Gem ||
            currentViewEnum == UIView.Popup_Rating ||
            currentViewEnum == UIView.UFO_Gem ||
            currentViewEnum == UIView.CP_Quit ||
            currentViewEnum == UIView.Daily_Reward ||
            currentViewEnum == UIView.UFO_IAP;
    }
    /// <summary>
    /// Returns true if the back key is pressed and the view is top
    /// </summary>
    /// <returns><c>true</c>, if the back key is pressed and the view is top, <c>false</c> otherwise.</returns>
    /// <param name="_view">View.</param>
    public bool LateUpdate_BackBtn(UIView _view)
    {
        if(currentViewEnum == _view && b_pressedBack)
        {
            // The flag is cleared on a match, so only the first view checked in a frame reacts to
            // one press.
            b_pressedBack = false;  //Make sure only 1 meet the condition //BUG - If we don't set it to false, it's possible to get caught in "ModeSelect-UIResult" switch
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true if the enter key is pressed and the view is top
    /// </summary>
    /// <returns><c>true</c>, if the enter key is pressed and the view is top, <c>false</c> otherwise.</returns>
    /// <param name="_view">View.</param>
    public bool LateUpdate_EnterBtn(UIView _view)
    {
        // Matches only when this frame's typed input is exactly one newline, so extra characters
        // typed in the same frame stop the match.
        if(currentViewEnum == _view && Input.inputString =="\n")
        {
            return true;
        }
        return false;
    }
    #endregion unity
    [ContextMenu("Find ref")]
    void d_debug()
    {
        // Editor helper that fills these five references from the open scene with
        // FindObjectOfType.
        comp_surv           = FindObjectOfType<MPComponent_Surv>();
        comp_mp_top         = FindObjectOfType<MPComponent_Top>();
        comp_popup_mp       = FindObjectOfType<MPComponent_Popup>();
        comp_headstart_dc   = FindObjectOfType<HeadstartComponent_DC>();
        comp_headstart_up   = FindObjectOfType<HeadstartComponent_Upgrade>();
    }

    [ContextMenu("d")]
    public void d()
    {
        // Editor check that pushes the Connecting view and removes it straight away.
        AddViewOnTop(UIView.Connecting);
        RemoveAllViews(UIView.Connecting);
    }
    [ContextMenu("recommend x5 item")]
    public void r5i()
    {
        // Editor previews of each offer popup, built the same way as the recommendation code
        // builds them.
        comp_popup_bundle.Init("freeItemFiveTimes",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemFiveTimes"},
                    (_x,_r)=> {
                        RemoveAllViews(UIView.Popup_Bundle);
                        comp_game.UpdatePower();
                    },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend x2 item upgrade")]
    public void r2iu()
    {
        comp_popup_bundle.Init("freeItemTwoTimesUpgradeSale",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemTwoTimesUpgradeSale"},
                    (_x,_r)=> {
                        RemoveAllViews(UIView.Popup_Bundle);
                        comp_game.UpdatePower();
                    },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend x2 item")]
    public void r2i()
    {
        comp_popup_bundle.Init("freeItemTwoTimesSale",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="freeItemTwoTimesSale"},
                    (_x,_r)=> {
                        RemoveAllViews(UIView.Popup_Bundle);
                        comp_game.UpdatePower();
                    },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend bundle 1")]
    public void rb1()
    {
        comp_popup_bundle.Init("bundle1",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle1"},
                    (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend bundle 2")]
    public void rb2()
    {
        comp_popup_bundle.Init("bundle2",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle2"},
                    (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend bundle 3")]
    public void rb3()
    {
        comp_popup_bundle.Init("bundle3",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="bundle3"},
                    (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle);},null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend headstart")]
    public void rh()
    {
        comp_popup_bundle.Init("headstartBuilding",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="headstartBuilding"},
                    (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
    [ContextMenu("recommend double gem")]
    public void rd()
    {
        comp_popup_bundle.Init("doubleGem",()=>
            {
                CN_PB.GameUtils.MakePurchase(new PriceData(){s_iapID="doubleGem"},
                    (_x,_r)=> { RemoveAllViews(UIView.Popup_Bundle); },null,null);
            });
        AddViewOnTop(UIView.Popup_Bundle);
    }
}
