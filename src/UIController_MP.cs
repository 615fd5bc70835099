/*
 * Drives the multiplayer menus and match flow, taking the player from the mode screen through
 * character and skin choice, the lobby, the survival match and the result screens, and handling
 * disconnects and reconnects. Each public method is an entry point for a view button or a
 * callback. It pushes or removes views on the shared UIController stack, calls the server through
 * ClientServerController and the match layer through PUNConnectionTester. Purchases share one
 * shape: guard checks, then either a store purchase that is later claimed on the server or a
 * direct server call, with a Connecting overlay shown until a success or error callback removes
 * it. The chosen mode, character, skin and last result stay in fields so later screens reuse them,
 * and a timer in Update bounds each reconnect attempt.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// MonoBehaviour published through Instance in OnEnable, which also subscribes it to the match
/// events it reacts to.
/// </summary>
public class UIController_MP : MonoBehaviour
{

    /// <summary>
    /// Screen components, assigned in the inspector or by the Find ref context menu; each screen's
    /// component is initialised before its view is pushed.
    /// </summary>
    public MPComponent_Top comp_top;

    public MPComponent_Main comp_main;
    public MPComponent_Char comp_char;
    public MPComponent_Skin comp_skin;
    public MPComponent_Join comp_join;
    public MPComponent_Lobby comp_lobby;

    public MPComponent_Surv comp_surv;

    public MPComponent_Result comp_result;
    public MPComponent_Result_Place comp_result_place;
    public MPComponent_Result_Lvl comp_result_lvl;
    public MPComponent_Result_Char comp_result_char;

    public WebviewComponent comp_web;

    /// <summary>
    /// Assigned in OnEnable and left unchanged by OnDisable.
    /// </summary>
    public static UIController_MP Instance { get; private set; }

    /// <summary>
    /// Reads UIController.Instance on every access instead of caching it.
    /// </summary>
    public UIController uiMain { get { return UIController.Instance; } }

    /// <summary>
    /// Read once from ClientServerController.Instance when this component is constructed. Some
    /// callbacks below read ClientServerController.Instance directly instead.
    /// </summary>
    private ClientServerController m_cs = ClientServerController.Instance;

    /// <summary>
    /// Set in Main_Next; Skin_ToLobby, Surv_Start and the finish and result handlers branch on it.
    /// </summary>
    public MPType lastSelectedMPType;
    /// <summary>
    /// The setters below keep this field and the PlayerPrefs key of the same name in step. The
    /// tutorial override in Main_Next changes only the field.
    /// </summary>
    public string s_lastSelectedChar = string.Empty;
    public string s_lastSelectedCharSkin = string.Empty;

    /// <summary>
    /// Copy of the match result used by every result screen. It is refreshed in the finish
    /// coroutine and again in Surv_Finish_All for non-public matches.
    /// </summary>
    public ResultData lastResultData = new ResultData();

    /// <summary>
    /// Set by Game_Reconnect. While it is true, Update adds frame time to f_reconnecting and treats
    /// the attempt as failed once 8 seconds have passed.
    /// </summary>
    public bool b_reconnecting = false;
    public float f_reconnecting = 0;

    // Main
    public void Main_Init()
    {
        // Three outcomes in order: no connection shows a popup, a version below the configured
        // minimum for this platform offers the store page, and only otherwise is the multiplayer
        // menu opened, after a login if one is needed.
        if (!ConnectionTester.Instance.b_hasConnection)
        {
            AnalyticsController.LogEvent("game_mp_mode_no_internet");
            uiMain.NewPopup(Localization.Get("no_internet"));
        }
        else if (!GameUtils.CheckVersion(PlatformSettings.currentPlatform.version, GameSettings.Instance.s_mp_min_ver_Android, GameSettings.Instance.s_mp_min_ver_iOS))
        {
            AnalyticsController.LogEvent("game_mp_mode_ask_update");
            uiMain.NewPopup(Localization.Get("require_update"), Localization.Get("OK"), Localization.Get("cancel"), () =>
            {
                Singleton<AppstoreHandler>.Instance.openAppInStore(PlatformSettings.currentPlatform.platformID);  
            }, null);
        }
        else
        {
            AnalyticsController.LogEvent("game_mp_mode");
            if (!m_cs.b_isLoggedIn)
            {
                // The Logging_In overlay stays up until _Main_Init_Success removes it, or until
                // Popup_Error removes it when the login fails.
                uiMain.AddViewOnTop(UIView.Logging_In, true, false);
                m_cs.Login(_Main_Init_Success, Popup_Error);
            }
            else
            {
                _Main_Init_LoggedIn();
            }
        }
    }

    /// <summary>
    /// Login success path. It differs from _Main_Init_LoggedIn by clearing the Logging_In overlay
    /// and requesting simultaneous tweening before the menu is pushed.
    /// </summary>
    private void _Main_Init_Success() 
    {
        uiMain.RemoveAllViews(UIView.Logging_In);

        AdsController.Instance.HideBanner();

        // Starts each multiplayer session from the character and skin saved in PlayerData,
        // overwriting whatever was picked last time in this session.
        s_lastSelectedChar = PlayerData.Instance.s_cID;
        s_lastSelectedCharSkin = PlayerData.Instance.s_csID;

        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        comp_main.Init(true);
        uiMain.AddViewOnTop(UIView.MP_Main, true, false);
    }

    private void _Main_Init_LoggedIn()
    {
        AdsController.Instance.HideBanner();

        s_lastSelectedChar = PlayerData.Instance.s_cID;
        s_lastSelectedCharSkin = PlayerData.Instance.s_csID;

        comp_main.Init(true);
        uiMain.AddViewOnTop(UIView.MP_Main, true, false);
    }

    /// <summary>
    /// Rejects names that fail Ixnonia.Utils.NameValidation with limit 24. The popup is shown only
    /// when _popup is true, so a silent caller gets no feedback.
    /// </summary>
    public void Main_ChangeName(string _s, bool _popup)
    {
        if (!Ixnonia.Utils.NameValidation(_s, 24))
        {
            if (_popup)
            {
                uiMain.NewPopup(Localization.Get("invalid_name"));
            }
        }
        else
        {
            AnalyticsController.LogEvent("mp_clicked_change_name");
            // The name is saved locally before the server call, and SetName gets null callbacks,
            // so a server failure is not reported from here.
            PlayerData.Instance.s_name = _s;
            PlayerData.SaveAndWrite();
            m_cs.SetName(_s, null, null);
        }
    }

    public void Main_Next(MPType _type)
    {
        // Falls back to the fixed default character from Chars, and to that character's default
        // skin, when no character is stored or the stored one is locked. It also writes both
        // PlayerPrefs keys.
        if (String.IsNullOrEmpty(s_lastSelectedChar) || GameUtils.IsCharLocked(s_lastSelectedChar))
        {
            s_lastSelectedChar = Chars.wolverine;
            PlayerPrefs.SetString("s_lastSelectedChar", Chars.wolverine);

            s_lastSelectedCharSkin = GameUtils.DefaultSkin(s_lastSelectedChar);
            PlayerPrefs.SetString("s_lastSelectedCharSkin", GameUtils.DefaultSkin(s_lastSelectedChar));
        }

        lastSelectedMPType = _type;

        // Until the tutorial key exists, the character screen always opens on the default
        // character. Only the field changes here, not PlayerPrefs or the skin.
        if (!PlayerPrefs.HasKey("tut_mp_char_done")) {
            s_lastSelectedChar = Chars.wolverine;
        }
        comp_char.Init(s_lastSelectedChar);

        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        uiMain.AddViewOnTop(UIView.MP_Char, true, false);
    }

    /// <summary>
    /// Stores the id without any lock check; Char_SkinSelect and Skin_ToLobby check the lock later.
    /// </summary>
    public void Char_SelectChar(string _cID)
    {
        s_lastSelectedChar = _cID;
        PlayerPrefs.SetString("s_lastSelectedChar", s_lastSelectedChar);
    }

    /// <summary>
    /// Guard chain: a locked character, then the maximum level, then affordability. Only a
    /// character that passes all three reaches the purchase.
    /// </summary>
    public void Char_LvlUp(string _cID)
    {
        if (GameUtils.IsCharLocked(_cID))
        {
            Debug.LogError("Char Locked");
        }
        else
        {
            CharData _data = PlayerData.Instance.GetCharData(_cID);

            if (_data.i_lvl >= GameSettings.Instance.GetCharMaxLvl())
            {
                Debug.LogError("Char max level");
            }
            else
            {
                var _price = PriceController.Instance.GetCharLvlUpPrice(_cID, _data.i_lvl);

                if (!GameUtils.IsAffordable(_price))
                {
                    uiMain.NewNotEnoughCurrencyPopup(_price);
                }
                else
                {
                    // IAP prices go through the store and are then claimed on the server. Other
                    // price types go straight to UnlockCharLv, and the cost is applied in
                    // _Char_LvlUp_Success.
                    if (_price.type == PriceType.IAP)
                    {
                        uiMain.AddViewOnTop(UIView.Connecting, false, false);

                        // Callbacks in order: store success passes the product and a string on to
                        // _Char_LvlUp_Success_IAP, failure clears the overlay and shows
                        // purchase_failed, and the third clears the overlay only.
                        bool _confirm = GameUtils.MakePurchase(_price, (__x, __r) => { _Char_LvlUp_Success_IAP(_cID, __x, __r); }, () =>
                        {
                            uiMain.RemoveAllViews(UIView.Connecting);
                            uiMain.NewPopup(Localization.Get("purchase_failed"));
                        },
                        () =>
                        {
                            uiMain.RemoveAllViews(UIView.Connecting);
                        });
                    }
                    else
                    {
                        uiMain.AddViewOnTop(UIView.Connecting, false, false);
                        m_cs.UnlockCharLv(_cID, () => { _Char_LvlUp_Success(_price, _cID); }, Popup_Error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after a successful store purchase. The Connecting overlay pushed in Char_LvlUp stays up
    /// until ClaimIAP succeeds or Popup_Error clears it.
    /// </summary>
    private void _Char_LvlUp_Success_IAP(string _cID, CN_PB.Product _p, string _r) 
    {
        ClientServerController.Instance.ClaimIAP(_p, _r, () =>
        {
            // The level is read after the claim succeeds, so the event carries whatever level
            // PlayerData holds at that moment.
            AnalyticsController.LogEvent(string.Format("mp_char_level_{0}_{1}", _cID, PlayerData.Instance.GetCharData(_cID).i_lvl));
            uiMain.RemoveAllViews(UIView.Connecting);
            comp_char.CharLvledUp();
        }, Popup_Error);
    }

    /// <summary>
    /// Server success path for non-IAP level ups. Only in dry-run mode does this method change the
    /// level and save PlayerData itself.
    /// </summary>
    private void _Char_LvlUp_Success(PriceData _price, string _cID)
    {
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.LvlUpChar(_cID);
            PlayerData.SaveAndWrite();
        }

        // Called with no callbacks and only after the server call has succeeded, so nothing here
        // runs on the purchase result.
        GameUtils.MakePurchase(_price, null, null, null);
        AnalyticsController.LogEvent(string.Format("mp_char_level_{0}_{1}", _cID, PlayerData.Instance.GetCharData(_cID).i_lvl));
        uiMain.RemoveAllViews(UIView.Connecting);
        comp_char.CharLvledUp();
    }

    /// <summary>
    /// On iPhone the native web view opens the video. Elsewhere the in-game Webview view is used,
    /// and Char_SkillPreview_Close removes it.
    /// </summary>
    public void Char_SkillPreview(string _ytID)
    {
        if (!ConnectionTester.Instance.b_hasConnection)
        {
            uiMain.NewPopup(Localization.Get("no_internet"));
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Singleton<NativeWebViewHandler>.Instance.openVideo(_ytID);
            }
            else
            {
                comp_web.InitVideo(_ytID);
                uiMain.AddViewOnTop(UIView.Webview, false, false);
            }
        }
    }

    public void Char_SkillPreview_Close()
    {
        uiMain.RemoveAllViews(UIView.Webview);
    }

    public void Char_Unlock(string _cID)
    {
        // Refuses characters that are already unlocked, or that IsCharLockedByGameID reports for
        // the current GameUtils.GameID(); Char_GoToAppStore opens the store page of the game that
        // owns such a character.
        if (GameSettings.Instance.IsCharLockedByGameID(_cID, GameUtils.GameID()) || !GameUtils.IsCharLocked(_cID))
        {
            Debug.LogError("Char unlocked or unavailable");
        }
        else
        {
            var _price = PriceController.Instance.GetCharUnlockPrice(_cID);

            if (!GameUtils.IsAffordable(_price))
            {
                uiMain.NewNotEnoughCurrencyPopup(_price);
            }
            else
            {
                if (_price.type == PriceType.IAP)
                {
                    // Click event logged before the store flow, and the completed purchase is
                    // logged again with the same id in _Char_Unlock_Success_IAP.
                    AnalyticsController.LogEvent(string.Format("_IAP_char_{0}_clicked", _cID));
                    uiMain.AddViewOnTop(UIView.Connecting, false, false);

                    bool _confirm = GameUtils.MakePurchase(_price, (__x, __r) => { _Char_Unlock_Success_IAP(_cID, __x, __r); }, () =>
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                        uiMain.NewPopup(Localization.Get("purchase_failed"));
                    },
                    () =>
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                    });
                }
                else
                {
                    uiMain.AddViewOnTop(UIView.Connecting, false, false);
                    m_cs.BuyChar(_cID, () => { _Char_Unlock_Success(_price, _cID); }, Popup_Error);
                }
            }
        }
    }

    /// <summary>
    /// After the claim succeeds, the new character also becomes the selected one, both in the field
    /// and in PlayerPrefs.
    /// </summary>
    private void _Char_Unlock_Success_IAP(string _cID, CN_PB.Product _p, string _r)
    {
        ClientServerController.Instance.ClaimIAP(_p, _r, () =>
        {
            uiMain.RemoveAllViews(UIView.Connecting);
            s_lastSelectedChar = _cID;
            PlayerPrefs.SetString("s_lastSelectedChar", _cID);

            comp_char.CharUnlocked();

            AnalyticsController.LogEvent(string.Format("_IAP_char_{0}", _cID));
            AnalyticsController.LogEvent("mp_iap_char_by_self");
        }, Popup_Error);
    }

    /// <summary>
    /// The overlay is removed first, so it is already gone when comp_char.CharUnlocked runs;
    /// dry-run mode unlocks and saves locally.
    /// </summary>
    private void _Char_Unlock_Success(PriceData _price, string _cID)
    {
        uiMain.RemoveAllViews(UIView.Connecting);
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.UnlockChar(_cID);
            PlayerData.SaveAndWrite();
        }

        GameUtils.MakePurchase(_price, null, null, null);
        s_lastSelectedChar = _cID;
        PlayerPrefs.SetString("s_lastSelectedChar", _cID);

        AnalyticsController.LogEvent(string.Format("mp_buy_char_{0}", _cID));
        comp_char.CharUnlocked();
    }

    /// <summary>
    /// Refills need energy below GetMaxCharEnergy and an available incentivized ad. Either failure
    /// only logs, with no popup.
    /// </summary>
    public void Char_RefillEnergy(string _cID)
    {
        if (PlayerData.Instance.GetCharData(_cID).i_energyLeft >= GameSettings.Instance.GetMaxCharEnergy())
        {
            Debug.LogError("Already full energy");
        }
        else
        {
            if (!AdsController.Instance.CanShowIncentivizedAd())
            {
                Debug.LogError("Ads not available");
            }
            else
            {
                // The callback passed here is the only path to the server refill.
                AdsController.Instance.ShowIncentivizedAd(() =>
                {
                    _Char_RefillEnergy_Success(_cID);
                });
            }
        }
    }

    /// <summary>
    /// The Connecting overlay is pushed only after the ad callback fires, right before the server
    /// RefillEnergy call.
    /// </summary>
    private void _Char_RefillEnergy_Success(string _cID)
    {
        uiMain.AddViewOnTop(UIView.Connecting, false, false);
        AnalyticsController.LogEvent("_ads_refill_energy");
        AnalyticsController.LogEvent("mp_refill_char_page");
        m_cs.RefillEnergy(_cID, () => { _Char_RefillEnergy_Success_Success(_cID); }, Popup_Error);
    }

    /// <summary>
    /// Named for the second success step: the server refill has returned.
    /// </summary>
    private void _Char_RefillEnergy_Success_Success(string _cID)
    {
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.FullyRefillCharEnergy(_cID);
            PlayerData.SaveAndWrite();
        }

        uiMain.RemoveAllViews(UIView.Connecting);
        comp_char.CharRefilledEnergyByAd();
    }

    public void Char_GoToAppStore(string _cID)
    {
        // Opens the store URL for the game that owns the character, looked up through
        // GetGameIDOfChar.
        Application.OpenURL(ResourceController.Instance.GetGameStoreURL(GameSettings.Instance.GetGameIDOfChar(_cID)));
    }

    public void Char_SkinSelect()
    {
        // Before the skin screen opens, a locked character or a locked stored skin resets the
        // selection to the character's default skin, so the screen starts on an owned skin.
        if (GameUtils.IsCharLocked(s_lastSelectedChar) || PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, s_lastSelectedCharSkin))
        {
            s_lastSelectedCharSkin = GameUtils.DefaultSkin(s_lastSelectedChar);
            PlayerPrefs.SetString("s_lastSelectedCharSkin", GameUtils.DefaultSkin(s_lastSelectedChar));
        }

        comp_skin.Init(lastSelectedMPType, s_lastSelectedChar, s_lastSelectedCharSkin);
        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        uiMain.AddViewOnTop(UIView.MP_Skin, true, false);
    }

    /// <summary>
    /// Locked skins are ignored here, so the stored skin only ever moves to an unlocked one; a
    /// locked choice goes through Skin_Buy, Skin_AD or the popups in Skin_ToLobby.
    /// </summary>
    public void Skin_SelectSkin(string _sID)
    {
        if (!PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, _sID))
        {
            s_lastSelectedCharSkin = _sID;
            PlayerPrefs.SetString("s_lastSelectedCharSkin", _sID);
        }
    }

    /// <summary>
    /// Unlike Char_Unlock, a locked character makes this return without a log or popup. The price
    /// is looked up for the currently selected character.
    /// </summary>
    public void Skin_Buy(string _sID, bool _popup = false)
    {
        if (!PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, _sID))
        {
            Debug.LogError("Already unlocked skin");
        }
        else
        {
            if (PlayerData.Instance.IsCharLocked(s_lastSelectedChar))
            {
                return;
            }
            else
            {
                var _price = PriceController.Instance.GetCharSkinPrice(s_lastSelectedChar, _sID);

                if (!GameUtils.IsAffordable(_price))
                {
                    uiMain.NewNotEnoughCurrencyPopup(_price);
                }
                else
                {
                    if (_price.type == PriceType.IAP)
                    {
                        uiMain.AddViewOnTop(UIView.Connecting, false, false);

                       bool _confirm = GameUtils.MakePurchase(_price, (__x, __r) => { _Skin_Buy_Success_IAP(_sID, __x, __r, _popup); }, () =>
                        {
                            uiMain.RemoveAllViews(UIView.Connecting);
                            uiMain.NewPopup(Localization.Get("purchase_failed"));
                        }, 
                        () =>
                        {
                            uiMain.RemoveAllViews(UIView.Connecting);
                        });
                    }
                    else
                    {
                        uiMain.AddViewOnTop(UIView.Connecting, false, false);
                        m_cs.BuySkin(_sID, () => { _Skin_Buy_Success(_price, _sID); }, Popup_Error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// _popup only changes which analytics event is logged after the claim; the selection and
    /// screen update are the same either way.
    /// </summary>
    private void _Skin_Buy_Success_IAP(string _sID, CN_PB.Product _p, string _r, bool _popup)
    {
        ClientServerController.Instance.ClaimIAP(_p, _r, () =>
        {
            AnalyticsController.LogEvent(string.Format("mp_buy_skin_{0}", _sID));
            if (_popup)
            {
                AnalyticsController.LogEvent("mp_buy_skin_popup");
            }
            else
            {
                AnalyticsController.LogEvent("mp_buy_skin_by_self");
            }
            uiMain.RemoveAllViews(UIView.Connecting);

            s_lastSelectedCharSkin = _sID;
            PlayerPrefs.SetString("s_lastSelectedCharSkin", _sID);

            comp_skin.UnlockedSkin(s_lastSelectedChar, _sID);
        }, Popup_Error);
    }

    private void _Skin_Buy_Success(PriceData _price, string _sID)
    {
        uiMain.RemoveAllViews(UIView.Connecting);
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.UnlockCharSkin(s_lastSelectedChar, _sID);
            PlayerData.SaveAndWrite();
        }

        GameUtils.MakePurchase(_price, null, null, null);

        s_lastSelectedCharSkin = _sID;
        PlayerPrefs.SetString("s_lastSelectedCharSkin", _sID);
        comp_skin.UnlockedSkin(s_lastSelectedChar, _sID);
    }

    /// <summary>
    /// Ad-unlocked skins need i_adCount views counted under s_adKey. Reaching the total without the
    /// skin unlocked skips the ad and re-runs the success step; for example a count of 3 with 3
    /// needed goes straight to _Skin_AD_Success.
    /// </summary>
    public void Skin_AD(string _sID, bool _popup = false)
    {
        if (!PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, _sID))
        {
            Debug.LogError("Already unlocked skin");
        }
        else
        {
            var _price = PriceController.Instance.GetCharSkinPrice(s_lastSelectedChar, _sID);

            if (_price.type != PriceType.AD) 
            {
                Debug.LogError("Skin is not unlocked by ads");
            }
            else
            {
                if (PlayerData.Instance.GetCurrentAdCount(_price.s_adKey) >= _price.i_adCount) 
                {
                    Debug.LogWarning("Skin already unlocked by ad");
                    _Skin_AD_Success(_price.i_adCount, _price.s_adKey, _sID, _popup);
                }
                else
                {
                    if (!AdsController.Instance.CanShowIncentivizedAd())
                    {
                        Debug.LogError("Ads not available");
                    }
                    else
                    {
                        AdsController.Instance.ShowIncentivizedAd(() =>
                        {
                            _Skin_AD_Success(_price.i_adCount, _price.s_adKey, _sID, _popup);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every counted view, including the skipped-ad case above, is reported through WatchAdFor for
    /// this skin.
    /// </summary>
    private void _Skin_AD_Success(int _total, string _aID, string _sID, bool _popup)
    {
        AnalyticsController.LogEvent("_ads_get_skin");
        if (_popup)
        {
            AnalyticsController.LogEvent("mp_watch_ads_skin_popup");
        }
        else
        {
            AnalyticsController.LogEvent("mp_watch_ads_skin_self");
        }

        uiMain.AddViewOnTop(UIView.Connecting, false, false);
        m_cs.WatchAdFor(_sID, () => { _Skin_AD_Success_Success(_total, _aID, _sID); }, Popup_Error);
    }

    private void _Skin_AD_Success_Success(int _total, string _aID, string _sID)
    {
        if (m_cs.b_dryRun)
        {
            // Dry run counts the view locally, clamped to the total. With a total of 3, a count of
            // 2 becomes 3 and the skin unlocks, while a count of 3 stays 3.
            PlayerData.Instance.UpdateAdCount(_aID, Mathf.Clamp(PlayerData.Instance.GetCurrentAdCount(_aID) + 1, 0, _total));
        }

        // The skin counts as earned when the count reaches the total or PlayerData already reports
        // it unlocked. Otherwise the skin screen is told one more ad was watched.
        if (PlayerData.Instance.GetCurrentAdCount(_aID) >= _total || PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, _sID) == false)
        {
            if (m_cs.b_dryRun)
            {
                PlayerData.Instance.UnlockCharSkin(s_lastSelectedChar, _sID);
            }

			s_lastSelectedCharSkin = _sID;
            PlayerPrefs.SetString("s_lastSelectedCharSkin", _sID);
            
			comp_skin.UnlockedSkin(s_lastSelectedChar, _sID);

            AnalyticsController.LogEvent(string.Format("mp_watch_ads_skin_{0}", _sID));
        }
        else
        {
            comp_skin.WatchedAd();
        }

        uiMain.RemoveAllViews(UIView.Connecting);
        // Dry-run saving happens once at the end, covering both the ad count and any unlock made
        // above.
        if (m_cs.b_dryRun)
        {
            PlayerData.SaveAndWrite();
        }
    }

    /// <summary>
    /// Character unlock from the skin screen; the guard is the same as in Char_Unlock, but success
    /// goes to comp_skin and leaves the selected character unchanged.
    /// </summary>
    public void Skin_UnlockChar(string _cID)
    {
        if (GameSettings.Instance.IsCharLockedByGameID(_cID, GameUtils.GameID()) || !GameUtils.IsCharLocked(_cID))
        {
            Debug.LogError("Char unlocked or unavailable");
        }
        else
        { 
            var _price = PriceController.Instance.GetCharUnlockPrice(_cID);

            if (!GameUtils.IsAffordable(_price))
            {
                uiMain.NewNotEnoughCurrencyPopup(_price);
            }
            else
            {		
                if (_price.type == PriceType.IAP)
                {
                    AnalyticsController.LogEvent(string.Format("_IAP_char_{0}_clicked", _cID));
                    uiMain.AddViewOnTop(UIView.Connecting, false, false);

                   bool _confirm = GameUtils.MakePurchase(_price, (__x, __r) => { _Skin_UnlockChar_Success_IAP(_cID, __x, __r); }, () =>
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                        uiMain.NewPopup(Localization.Get("purchase_failed"));
                    },
                    () =>
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                    });
                }
                else
                {
                    uiMain.AddViewOnTop(UIView.Connecting, false, false);
                   // For non-IAP prices the purchase runs first and BuyChar is called from its
                   // success callback, so _Skin_UnlockChar_Success does no MakePurchase of its
                   // own.
                   bool _confirm = GameUtils.MakePurchase(_price, (__x, __r) => { m_cs.BuyChar(_cID, () => { _Skin_UnlockChar_Success(_cID); }, Popup_Error); }, 
                    () => 
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                        uiMain.NewPopup(Localization.Get("purchase_failed"));
                    },
                    () =>
                    {
                        uiMain.RemoveAllViews(UIView.Connecting);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Same claim flow as _Char_Unlock_Success_IAP, but logged as a popup purchase and reported to
    /// the skin screen.
    /// </summary>
    private void _Skin_UnlockChar_Success_IAP(string _cID, CN_PB.Product _p, string _r)
    {
        ClientServerController.Instance.ClaimIAP(_p, _r, () =>
        {
            uiMain.RemoveAllViews(UIView.Connecting);
            comp_skin.UnlockedChar();
            AnalyticsController.LogEvent(string.Format("_IAP_char_{0}", _cID));
            AnalyticsController.LogEvent("mp_iap_char_popup");
        }, Popup_Error);
    }

    private void _Skin_UnlockChar_Success(string _cID)
    {
        uiMain.RemoveAllViews(UIView.Connecting);
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.UnlockChar(_cID);
            PlayerData.SaveAndWrite();
        }

        AnalyticsController.LogEvent(string.Format("mp_buy_char_{0}", _cID));
        comp_skin.UnlockedChar();
    }

    /// <summary>
    /// Same checks and flow as Char_RefillEnergy, with skin screen events and a skin screen update
    /// at the end.
    /// </summary>
    public void Skin_RefillEnergy(string _cID)
    {
        if (PlayerData.Instance.GetCharData(_cID).i_energyLeft >= GameSettings.Instance.GetMaxCharEnergy())
        {
            Debug.LogError("Already full energy");
        }
        else
        {
            if (!AdsController.Instance.CanShowIncentivizedAd())
            {
                Debug.LogError("Ads not available");
            }
            else
            {
                AdsController.Instance.ShowIncentivizedAd(() =>
                {
                    _Skin_RefillEnergy_Success(_cID);
                    });
            }
        }
    }

    private void _Skin_RefillEnergy_Success(string _cID)
    {
        AnalyticsController.LogEvent("_ads_refill_energy");
        AnalyticsController.LogEvent("mp_refill_skin page");
        uiMain.AddViewOnTop(UIView.Connecting, false, false);
        m_cs.RefillEnergy(_cID, () => { _Skin_RefillEnergy_Success_Success(_cID); }, Popup_Error);
    }

    private void _Skin_RefillEnergy_Success_Success(string _cID)
    {
        if (m_cs.b_dryRun)
        {
            PlayerData.Instance.FullyRefillCharEnergy(_cID);
            PlayerData.SaveAndWrite();
        }

        uiMain.RemoveAllViews(UIView.Connecting);
        comp_skin.CharRefilledEnergyByAd();
    }

    public void Skin_GoToAppStore()
    {
        Application.OpenURL(ResourceController.Instance.GetGameStoreURL(GameSettings.Instance.GetGameIDOfChar(s_lastSelectedChar)));
    }

    /// <summary>
    /// Last gate before the lobby. A locked skin turns into an offer popup, an empty public energy
    /// pool blocks the start, and only then is the mode's flow started.
    /// </summary>
    public void Skin_ToLobby(string _sID)
    {
        if (GameUtils.IsCharLocked(s_lastSelectedChar))
        {
            Debug.LogError("char is locked");
        }
        else
        {
            if (PlayerData.Instance.IsCharSkinLocked(s_lastSelectedChar, _sID))
            {
                PriceData _price = PriceController.Instance.GetCharSkinPrice(s_lastSelectedChar, _sID);

                if (_price.type == PriceType.AD)
                {
                    // The ad popup shows the views still needed, i_adCount minus the current
                    // count; for example 3 needed with 1 counted shows 2.
                    uiMain.NewSADPopup(_price.i_adCount - PlayerData.Instance.GetCurrentAdCount(_price.s_adKey), () =>
                    {
                        uiMain.RemoveViewOnTop();
                        Skin_AD(_sID, true);
                    }, 
                    () =>
                    {
                        uiMain.RemoveViewOnTop();
                        // Declining retries with the stored skin. Skin_SelectSkin and
                        // Char_SkinSelect keep it pointed at an unlocked skin, so the retry
                        // normally goes on to the lobby branch.
                        Skin_ToLobby(s_lastSelectedCharSkin);
                    });
                }
                else
                {
                    // Non-ad locked skins show the store's localized price of the IAP product for
                    // this price.
                    uiMain.NewSkinPopup(GameUtils.GetIAPProduct(_price).metadata.localizedPriceString, () =>
                    {
                        uiMain.RemoveViewOnTop();
                        Skin_Buy(_sID, true);
                    }, 
                    () =>
                    {
                        uiMain.RemoveViewOnTop();
                        Skin_ToLobby(s_lastSelectedCharSkin);
                    });
                }
            }
            else
            {
                // Energy is required only for public matches; host and join modes start even at
                // zero energy.
                if (lastSelectedMPType == MPType.Public && PlayerData.Instance.GetCharData(s_lastSelectedChar).i_energyLeft <= 0)
                {
                    uiMain.NewPopup(Localization.Get("no_energy"));
                }
                else
                {
                     // Join first asks for a room code in the join view; Join_Confirm then
                     // connects and opens the lobby.
                     if (lastSelectedMPType == MPType.Join)
                    {
                        comp_join.Init();
                        uiMain.AddViewOnTop(UIView.MP_Join, false, false);
                    }
                    else
                    {
                        if (lastSelectedMPType == MPType.Public)
                        {
                            PUNConnectionTester.Instance.PUN_Public(s_lastSelectedChar, s_lastSelectedCharSkin, Lobby_Fail);
                        }
                        else if (lastSelectedMPType == MPType.Host)
                        {
                            PUNConnectionTester.Instance.PUN_PrivateHost(s_lastSelectedChar, s_lastSelectedCharSkin, Lobby_Fail);
                        }

                        // The lobby gets an empty code for public and host matches; only
                        // Join_Confirm passes one.
                        comp_lobby.Init(lastSelectedMPType, s_lastSelectedChar, s_lastSelectedCharSkin, string.Empty);

                        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
                        uiMain.AddViewOnTop(UIView.MP_Lobby, true, false);
                    }
                }
            }
        }
    }

    public void Join_Confirm(string _pw)
    {
        // The join attempt starts before the lobby view is shown. Lobby_Fail and Lobby_NotFound
        // remove that lobby view again if the attempt fails.
        PUNConnectionTester.Instance.PUN_PrivateJoin(_pw, s_lastSelectedChar, s_lastSelectedCharSkin, Lobby_Fail, Lobby_NotFound);
        comp_lobby.Init(lastSelectedMPType, s_lastSelectedChar, s_lastSelectedCharSkin, _pw);
        uiMain.RemoveAllViews(UIView.MP_Join);
        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        uiMain.AddViewOnTop(UIView.MP_Lobby, true, false);
    }

    public void Lobby_Start()
    {
        PUNConnectionTester.Instance.PUN_PsuedoStart();
    }

    public void Lobby_Cancel()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        // Unlike the failure handlers, cancelling also removes the Game_mp view.
        uiMain.RemoveAllViews(UIView.MP_Lobby);
        uiMain.RemoveAllViews(UIView.Game_mp);
    }

    public void Lobby_Fail()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.NewPopup(Localization.Get("connection_error"));
        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        uiMain.RemoveAllViews(UIView.MP_Lobby);
    }

    public void Lobby_NotFound()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.NewPopup(Localization.Get("room_not_found"));
        uiMain.viewController.SetSimultaneousTweeningForNextUpdate();
        uiMain.RemoveAllViews(UIView.MP_Lobby);
    }

    /// <summary>
    /// Does nothing outside Survival mode. Before the match view is pushed it logs by mode, clears
    /// the lobby and result views and resets the survival component.
    /// </summary>
    public void Surv_Start()
    {
        if (GameController.Instance.m_mode == GameMode.Survival)
        {
            if (lastSelectedMPType == MPType.Public)
            {
                // Only public matches report the start to the server, passing the cached room id
                // and the local player's character; both callbacks are null.
                m_cs.StartBattle(PUNConnection.Instance.s_cachedRoomID, GameController.Instance.gc_multiplayer.selfPlayer.s_cID, null, null);
                AnalyticsController.LogEvent("mp_started_game");
                int humanCount = 0;


                // Counts players without the b_AI flag; for example players human, AI, human, AI
                // give 2 and log the mp_started_game event with 2 appended.
                for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; i++)
                {
                    if (!GameController.Instance.gc_multiplayer.l_players[i].b_AI)
                    {
                        humanCount += 1;
                    }
                }
                AnalyticsController.LogEvent("mp_started_game_" + humanCount);
            }
            else if (lastSelectedMPType == MPType.Host)
            {
                AnalyticsController.LogEvent("mp_host_game");
                int humanCount = 0;
                for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; i++)
                {
                    if (!GameController.Instance.gc_multiplayer.l_players[i].b_AI)
                    {
                        humanCount += 1;
                    }
                }
                AnalyticsController.LogEvent("mp_host_game" + humanCount);
            }
            else
            {
                AnalyticsController.LogEvent("mp_join_game");
            }

            uiMain.RemoveAllViews(UIView.MP_Lobby);
            uiMain.RemoveAllViews(UIView.MP_Result);

            comp_surv.Reset();
            comp_surv.SyncViewsFromMeta();
            uiMain.AddViewOnTop(UIView.Game_mp, true, false);
        }
    }

    public void Surv_Forfeit()
    {
        ASCSDKBridge.Instance.Quit();
    }

    /// <summary>
    /// Reacts to the OnSelfFinish event subscribed in addListeners; the work runs in a coroutine so
    /// it can wait first.
    /// </summary>
    public void Surv_Finish()
    {
		StartCoroutine (Surv_Finish_Coroutine ());
    }

	public IEnumerator Surv_Finish_Coroutine(){
		// Results are computed 0.3 seconds after the local player finishes.
		yield return new WaitForSeconds (0.3f);
		GameController.Instance.gc_multiplayer.CalculateResult();
		
		lastResultData = GameController.Instance.gc_multiplayer.resultData;

		if (lastSelectedMPType == MPType.Public)
		{
			// Only places after first cost energy: place 1 keeps it, place 2 or lower uses one
			// charge of the selected character's energy.
			if (lastResultData.i_selfPlace > 1)
			{
				EnergyController.Instance.UseEnergy(s_lastSelectedChar);
			}

			// The success callback is empty. On failure the error popup's OK button returns to the
			// multiplayer menu through Game_ReturnMPMain.
			m_cs.CompleteBattle(lastResultData.i_selfPlace, () =>
				{
				},
				(__i, __s) => { Popup_Error_Action(__i, __s, Game_ReturnMPMain); });
			
			AnalyticsController.LogEvent("mp_finished_game");
			AnalyticsController.LogEvent(string.Format("mp_used_char_{0}", lastResultData.s_cID));
			// Player level event only when i_curLvl is above i_orgLvl, the level before the match.
			if (lastResultData.i_orgLvl < lastResultData.i_curLvl)
			{
				AnalyticsController.LogEvent(string.Format("mp_player_level_{0}", lastResultData.i_curLvl));
			}
		}
		comp_result_place.Init(lastResultData.i_selfPlace, lastSelectedMPType == MPType.Public);
		
		// Public matches call AutoClose(false) at once. Other modes wait for Surv_Finish_All,
		// which calls AutoClose(true) when everyone has finished.
		if (lastSelectedMPType == MPType.Public)
		{
			comp_result_place.AutoClose(false);
		}
		
		uiMain.AddViewOnTop(UIView.MP_Result_Place, false, false);
	}

    /// <summary>
    /// Reacts to OnAllFinish. For non-public matches it takes the result again, replacing the copy
    /// taken in the finish coroutine.
    /// </summary>
    public void Surv_Finish_All()
    {
        if (lastSelectedMPType != MPType.Public)
        {
            lastResultData = GameController.Instance.gc_multiplayer.resultData;
            comp_result_place.AutoClose(true);
        }
    }

    public void ResultPlace_Next()
    {
        // Updates the places inside lastResultData before the result screen reads it.
        GameController.Instance.gc_multiplayer.UpdateResultDataPlaces(lastResultData);

        comp_result.Init(lastSelectedMPType, lastResultData);
        uiMain.RemoveAllViews(UIView.MP_Result_Place);
        uiMain.AddViewOnTop(UIView.MP_Result, true, false);
    }

    public void Result_ToLvl()
    {
        comp_result_lvl.Init(lastResultData);
        uiMain.AddViewOnTop(UIView.MP_Result_Lvl, true, false);
    }

    public void Result_VoteRematch()
    {
        GameController.Instance.gc_multiplayer.SendVoteRestart();
    }

    /// <summary>
    /// Disconnects, empties the whole view stack and leaves only the Start view, pushed without the
    /// flag Result_Char_Home and Game_ReturnTitle set.
    /// </summary>
    public void Result_Home()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, false, false);
    }

    public void ResultLvl_ToChar()
    {
        comp_result_char.Init(lastResultData);
        uiMain.AddViewOnTop(UIView.MP_Result_Char, true, false);
    }

    public void ResultChar_WatchAds()
    {
        if (!AdsController.Instance.CanShowIncentivizedAd())
        {
            Debug.LogWarning("Ads not available");
        }
        else
        {
            // _ResultChar_WatchAds_Success runs only if the ad callback fires; if no ad is
            // available only a warning is logged.
            AdsController.Instance.ShowIncentivizedAd(_ResultChar_WatchAds_Success);
        }
    }

    private void _ResultChar_WatchAds_Success()
    {
        AnalyticsController.LogEvent("_ads_double_reward");
        uiMain.AddViewOnTop(UIView.Connecting, false, false);
        
        // On failure the overlay is removed and the error popup's OK returns to the multiplayer
        // menu.
        m_cs.DoubleReward(_ResultChar_WatchAds_Success_Success, (__i, __s) => {
            uiMain.RemoveAllViews(UIView.Connecting);
            Popup_Error_Action(__i, __s, Game_ReturnMPMain);
        });
    }

    private void _ResultChar_WatchAds_Success_Success() 
    {
        if (m_cs.b_dryRun)
        {
            // Dry run applies the doubled reward locally from the stored character and last
            // result, then saves.
            PlayerData.Instance.FinishSurvAd(s_lastSelectedChar, lastResultData);
            PlayerData.SaveAndWrite();
        }

        uiMain.RemoveAllViews(UIView.Connecting);
        comp_result_char.WatchedAds(lastResultData);
    }

    /// <summary>
    /// Rebuilds the stack as Start, multiplayer menu, character screen, so leaving the character
    /// screen lands on the menu. The menu is initialised with whether the last match was public.
    /// </summary>
    public void ResultChar_Replay()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);

        comp_main.Init(lastSelectedMPType == MPType.Public);
        uiMain.AddViewOnTop(UIView.MP_Main, true, false);
        comp_char.Init(s_lastSelectedChar);
        uiMain.AddViewOnTop(UIView.MP_Char, true, false);
    }

    public void ResultChar_Home()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);
    }

    /// <summary>
    /// Same stack as Game_ReturnMPMain, plus a disconnected popup on top.
    /// </summary>
    public void Game_Disconnect()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);
        comp_main.Init(lastSelectedMPType == MPType.Public);
        uiMain.AddViewOnTop(UIView.MP_Main, true, false);
        uiMain.NewPopup(Localization.Get("disconnected"));
    }

    public void Game_ReturnMPMain()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);
        comp_main.Init(lastSelectedMPType == MPType.Public);
        uiMain.AddViewOnTop(UIView.MP_Main, true, false);
    }

    public void Game_ReturnTitle()
    {
        PUNConnectionTester.Instance.PUN_Disconnect();
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);
    }

    /// <summary>
    /// Starts the 8-second timer in Update, then asks PUNConnectionTester to rejoin room _ID. The
    /// stack is reset to Start with a Logging_In overlay until one of the three callbacks runs.
    /// </summary>
    public void Game_Reconnect(string _ID)
    {
        Debug.Log("Attempt Reconnect");

        b_reconnecting = true;
        f_reconnecting = 0;
        PUNConnectionTester.Instance.PUN_DisconnectAndRejoin(_ID, Game_Reconnect_Success, Game_Reconnect_Fail, Game_Reconnect_Room_Not_Found);
        uiMain.RemoveAllViews();
        uiMain.AddViewOnTop(UIView.Start, true, false);
        uiMain.AddViewOnTop(UIView.Logging_In, true, false);
    }

    /// <summary>
    /// Stops the timeout and removes the overlay; the view stack is otherwise left as
    /// Game_Reconnect set it.
    /// </summary>
    public void Game_Reconnect_Success()
    {
        Debug.Log("Attempt Reconnect Success");
        b_reconnecting = false;
        uiMain.RemoveAllViews(UIView.Logging_In);
    }

    /// <summary>
    /// Stops the timeout, calls CheckGiveUp on the server controller and falls back to the
    /// multiplayer menu. The popup is added after Game_ReturnMPMain has rebuilt the stack, so it
    /// sits on top.
    /// </summary>
    public void Game_Reconnect_Room_Not_Found()
    {
        Debug.LogWarning("Attempt Reconnect Fail, room not found");
        b_reconnecting = false;
        ClientServerController.Instance.CheckGiveUp();
        Game_ReturnMPMain();
        uiMain.NewPopup(Localization.Get("cant_reconnect"));
    }

    /// <summary>
    /// Reached from the rejoin failure callback and from the timeout in Update. It offers a retry
    /// or a cancel through the same handlers as a lost connection.
    /// </summary>
    public void Game_Reconnect_Fail()
    {
        Debug.LogWarning("Attempt Reconnect Fail");
        uiMain.NewPopup(Localization.Get("cant_reconnect"), Localization.Get("reconnect"), Localization.Get("cancel"), Game_Lost_Connection_Retry, Game_Lost_Connection_Cancel);
    }

    public void Game_Lost_Connection()
    {
        // Pushes the Logging_In overlay under the popup, and the popup's choices decide what
        // follows.
        uiMain.AddViewOnTop(UIView.Logging_In, true, false);
        uiMain.NewPopup(Localization.Get("disconnected"), Localization.Get("reconnect"), Localization.Get("cancel"), Game_Lost_Connection_Retry, Game_Lost_Connection_Cancel);
    }

    public void Game_Lost_Connection_Retry()
    {
        // Back closes the popup before the rejoin uses the room id cached in PUNConnection.
        uiMain.Back();
        Game_Reconnect(PUNConnection.Instance.s_cachedRoomID);
    }

    public void Game_Lost_Connection_Cancel()
    {
        // Closes the popup, stops the reconnect timer and gives up like the room-not-found path,
        // without the extra popup.
        uiMain.Back();
        b_reconnecting = false;
        ClientServerController.Instance.CheckGiveUp();
        Game_ReturnMPMain();
    }

    /// <summary>
    /// Matches the error callback signature of the ClientServerController calls. It clears both
    /// overlays so no spinner is left behind whichever flow failed, then formats the code and
    /// message into the server_error text.
    /// </summary>
    public void Popup_Error(int _code, string _message)
    {
        uiMain.RemoveAllViews(UIView.Connecting);
        uiMain.RemoveAllViews(UIView.Logging_In);
        uiMain.NewPopup(string.Format(Localization.Get("server_error"), _code, _message));
    }

    /// <summary>
    /// Same as Popup_Error, but the popup's OK runs _ok. Callers pass Game_ReturnMPMain to leave a
    /// match screen that can no longer continue.
    /// </summary>
    public void Popup_Error_Action(int _code, string _message, Action _ok = null)
    {
        uiMain.RemoveAllViews(UIView.Connecting);
        uiMain.RemoveAllViews(UIView.Logging_In);
        uiMain.NewPopup(string.Format(Localization.Get("server_error"), _code, _message), _ok);
    }

    private static Action cul;
    /// <summary>
    /// Subscribes to the restart and finish events. Each call adds one subscription, so it is
    /// paired with removeListeners through OnEnable and OnDisable.
    /// </summary>
    public void addListeners()
    {
        GameController.OnRestartSurv += OnRestartSurv;

        GC.GC_Multiplayer.OnSelfFinish += Surv_Finish;
        GC.GC_Multiplayer.OnAllFinish += Surv_Finish_All;
    }

    public void removeListeners()
    {
        GameController.OnRestartSurv -= OnRestartSurv;

        GC.GC_Multiplayer.OnSelfFinish -= Surv_Finish;
        GC.GC_Multiplayer.OnAllFinish -= Surv_Finish_All;
    }

    /// <summary>
    /// A restarted survival round removes the result view left from the previous match.
    /// </summary>
    private void OnRestartSurv()
    {
        uiMain.RemoveAllViews(UIView.MP_Result);
    }

    void Awake()
    {

    }

    /// <summary>
    /// Subscriptions are made before Instance is assigned, both on every enable.
    /// </summary>
    void OnEnable()
    {
        addListeners();
        Instance = this;
    }

    void Start()
    {

    }

    /// <summary>
    /// Unsubscribes so a disabled controller no longer receives finish events.
    /// </summary>
    void OnDisable()
    {
        removeListeners();
    }

    // Update is called once per frame
    void Update()
    {
        // Adds frame time only while a reconnect is pending. At about 60 frames per second this
        // passes 8 after roughly 480 frames, then the flag is cleared before the failure popup is
        // shown, so it fires once per attempt.
        if (b_reconnecting)
        {
            f_reconnecting += Time.deltaTime;
            if (f_reconnecting >= 8f)
            {
                b_reconnecting = false;
                Game_Reconnect_Fail();
            }
        }
    }

    /// <summary>
    /// Editor context menu entry that fills every screen reference with the first matching
    /// component found in the loaded scenes.
    /// </summary>
    [ContextMenu("Find ref")]
    void d_debug()
    {
        comp_main = FindObjectOfType<MPComponent_Main>();
        comp_char = FindObjectOfType<MPComponent_Char>();
        comp_join = FindObjectOfType<MPComponent_Join>();
        comp_lobby = FindObjectOfType<MPComponent_Lobby>();
        comp_result = FindObjectOfType<MPComponent_Result>();
        comp_result_char = FindObjectOfType<MPComponent_Result_Char>();
        comp_result_lvl = FindObjectOfType<MPComponent_Result_Lvl>();
        comp_result_place = FindObjectOfType<MPComponent_Result_Place>();
        comp_skin = FindObjectOfType<MPComponent_Skin>();
        comp_surv = FindObjectOfType<MPComponent_Surv>();
        comp_web = FindObjectOfType<WebviewComponent>();
        comp_top = FindObjectOfType<MPComponent_Top>();

    }
}
