/*
 * Works out what characters, character level-ups and skins cost, and returns a PriceData that
 * names the currency (free, coin, MP coin, IAP or ads) and any discount. In a logged-in,
 * non-dry-run session, prices come from the cached server game profile and its active sales.
 * Otherwise, or when the profile gives no usable price, hard-coded fallback prices apply. Sales
 * are found by string key across the player, global and remote-config lists, and their time
 * windows are checked against TimeController. Listeners added in Start refresh the config lists
 * when remote app config arrives and remove expired player sales whenever time is refreshed.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;

/// <summary>A single source for the price of characters, char lvl & skins.
public class PriceController : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed; a second instance overwrites it.
    /// </summary>
    public static PriceController Instance { get; private set;}

    /// <summary>
    /// Sales read from the remote gameConfig; GetSaleData searches this list last.
    /// </summary>
    public List<SaleData> l_salesFromConfig = new List<SaleData>();

    /// <summary>
    /// Every theme discount from the last successful parse; the two dictionaries below split the
    /// same entries by b_isCoin and key them by ID.
    /// </summary>
    private List<ThemeDiscountInfo> l_themeDiscountInfo = new List<ThemeDiscountInfo>();
    private Dictionary<string, ThemeDiscountInfo> d_themeDiscountInfo_iap = new Dictionary<string, ThemeDiscountInfo>();
    private Dictionary<string, ThemeDiscountInfo> d_themeDiscountInfo_coin = new Dictionary<string, ThemeDiscountInfo>();

    /// <summary>
    /// Read through on each access, so it follows whatever instance ClientServerController holds at
    /// call time.
    /// </summary>
    private ClientServerController m_cs { get { return ClientServerController.Instance; } }

    #region API.
    /// <summary>Refreshs the config.
    public void RefreshConfig() {
        // Sale (Shop).
        string _s = AppConfigController.GetInstance().getCustomData<string>("gameConfig");
        // When the key is missing, the previous sales list stays in place; only a present value
        // replaces it.
        if (_s != null) {
            GameConfig _gameConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<GameConfig>(_s);
            // The list is replaced rather than cleared, so code still holding the old list keeps
            // seeing the old entries.
            l_salesFromConfig = new List<SaleData>();

            for (int i = 0; i < _gameConfig.l_sales.Count; i++) {
                l_salesFromConfig.Add(_gameConfig.l_sales[i]);
            }
        }

        // Discount (Shop).
        string _s1 = AppConfigController.GetInstance().getCustomData<string>("themeDiscountInfo");
        if (_s1 != null) {
            List<ThemeDiscountInfo> _l_themeDiscountInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ThemeDiscountInfo>>(_s1);
            // A JSON null deserializes to null here, and the previous discounts are then kept.
            if (_l_themeDiscountInfo != null) {
                l_themeDiscountInfo = _l_themeDiscountInfo;
                // Both maps are cleared before refilling, so themes dropped from the config
                // disappear; if two entries of the same kind share an ID, the later one wins
                // because the indexer overwrites.
                d_themeDiscountInfo_coin.Clear();
                d_themeDiscountInfo_iap.Clear();

                for (int i = 0; i < l_themeDiscountInfo.Count; i++) {
                    if (l_themeDiscountInfo[i].b_isCoin)
                        d_themeDiscountInfo_coin[l_themeDiscountInfo[i].ID] = l_themeDiscountInfo[i];
                    else
                        d_themeDiscountInfo_iap[l_themeDiscountInfo[i].ID] = l_themeDiscountInfo[i];
                }
            }
        }
    }

    /// <summary>Gets the price of a character.
    public PriceData GetCharUnlockPrice(string _ID) {
        // Server prices are used only in a logged-in session outside dry-run mode; otherwise
        // control goes to the fallbacks below.
        if (m_cs.b_isLoggedIn && !m_cs.b_dryRun) {
            // The unlock sale key is the character ID plus "_buy", e.g. "c2" gives "c2_buy". An
            // active sale turns the unlock into a discounted IAP, and the key is returned in
            // s_saleID.
            if (IsOnSale(_ID + "_buy")) {
                var _sale = GetSaleData(_ID + "_buy");
                PriceData _price = new PriceData {
                    type = PriceType.IAP,
                    s_iap = _sale.s_IAP,

                    b_discount = true,
                    f_discount_off_percent = _sale.f_discount_off_percent,

                    s_saleID = _ID + "_buy"
                };
                return _price;
            }

            CharProfile _charProfile = m_cs.cache_gameProfile.d_charProfile[_ID];
            // A price type with no case here, such as AD, leaves the switch and drops to the
            // fallback prices below.
            switch (_charProfile.priceType) {
            case PriceType.Free:
                return new PriceData { type = PriceType.Free };
            case PriceType.Coin:
                return new PriceData { type = PriceType.Coin, i_coin = _charProfile.i_coin };
            case PriceType.MPCoin:
                return new PriceData { type = PriceType.MPCoin, i_mpCoin = _charProfile.i_mpCoin };
            case PriceType.IAP:
                return new PriceData { type = PriceType.IAP, s_iap = _charProfile.s_iap };
            }
        }

        // Fallback prices, used when offline, in dry-run, or when the profile type matched no
        // case; any ID not listed ends up free.
        if (_ID == Chars.wolverine)
            return new PriceData { type = PriceType.Free };
        if (_ID == Chars.flash)
            return new PriceData { type = PriceType.Coin, i_coin = 25000 };
        if (_ID == Chars.catwoman) {
            // This fallback picks one of two IAP IDs depending on whether the character's "_buy"
            // sale is active.
            if (IsOnSale(Chars.catwoman + "_buy"))
                return new PriceData { type = PriceType.IAP, s_iapID = "coinPack1" };
            return new PriceData { type = PriceType.IAP, s_iapID = "coinPack2" };
        }
        if (_ID == Chars.joker)
            return new PriceData { type = PriceType.MPCoin, i_mpCoin = 10000 };

        return new PriceData { type = PriceType.Free };
    }

    /// <summary>Gets the price of a character's next lvl.
    public PriceData GetCharLvlUpPrice(string _ID, int _currentLvl) {
        if (m_cs.b_isLoggedIn && !m_cs.b_dryRun) {
            // The level-up sale key includes the current level, e.g. ID "c1" at level 3 gives
            // "c1_lvl_3".
            if (IsOnSale(_ID + "_lvl_" + _currentLvl)) {
                var _sale = GetSaleData(_ID + "_lvl_" + _currentLvl);
                return new PriceData { 
                    type = PriceType.IAP, 
                    s_iap = _sale.s_IAP,

                    b_discount = true,
                    f_discount_off_percent = _sale.f_discount_off_percent,

                    s_saleID = _ID + "_lvl_" + _currentLvl
                };
            }

            CharProfile _charProfile = m_cs.cache_gameProfile.d_charProfile[_ID];
            // The profile lists are indexed by the current level, so level 3 reads entry 3; Free
            // is priced like Coin through l_upCoin.
            switch (_charProfile.priceType) {
            case PriceType.Coin:
            case PriceType.Free:
                return new PriceData { type = PriceType.Coin, i_coin = _charProfile.l_upCoin[_currentLvl] };
            case PriceType.MPCoin:
                return new PriceData { type = PriceType.MPCoin, i_mpCoin = _charProfile.l_upMpCoin[_currentLvl] };
            case PriceType.IAP:
                return new PriceData { type = PriceType.IAP, s_iap = _charProfile.l_upIap[_currentLvl] };
            }
        }

        // The fallback table is keyed by the level being reached, so level 3 reads entry 4; a
        // missing entry means there is no next level, and the step is free.
        if (!GameSettingsController.Instance.d_mpCharLvl.ContainsKey(_currentLvl + 1))
            return new PriceData { type = PriceType.Free };

        if (_ID == Chars.wolverine)
            return new PriceData { type = PriceType.MPCoin, i_mpCoin = GameSettingsController.Instance.d_mpCharLvl[_currentLvl + 1].i_price_mpCoin };
        if (_ID == Chars.flash)
            return new PriceData { type = PriceType.Coin, i_coin = GameSettingsController.Instance.d_mpCharLvl[_currentLvl + 1].i_price_coin };
        if (_ID == Chars.catwoman) {
            if (IsOnSale(Chars.catwoman + "_lvl_" + _currentLvl))
                return new PriceData { type = PriceType.IAP, s_iapID = "coinPack1" };
            return new PriceData { type = PriceType.IAP, s_iapID = "coinPack2" };
        }
        if (_ID == Chars.joker)
            return new PriceData { type = PriceType.MPCoin, i_mpCoin = GameSettingsController.Instance.d_mpCharLvl[_currentLvl + 1].i_price_mpCoin };

        return new PriceData { type = PriceType.Free };
    }

    /// <summary>Gets the price of a character's skin.
    public PriceData GetCharSkinPrice(string _ID, string _sID) {
        if (m_cs.b_isLoggedIn && !m_cs.b_dryRun) {
            // A skin the profile does not hold, such as the default one, falls through to the defaults below.
            SkinProfile _sp;
            m_cs.cache_gameProfile.d_skinProfile.TryGetValue(_sID, out _sp);
            if (_sp != null) {
                // Either AD, Coin, or IAP.
                if (_sp.sale != null && _sp.sale.saleType != SaleType.None && TimeController.Instance.IsWithinTime(_sp.sale.d_start, _sp.sale.d_end)) {
                    // A sale counts only when its type is not None and TimeController.IsWithinTime
                    // accepts d_start to d_end. A Gem sale is priced in coins, and only IAP sales
                    // carry the discount flag.
                    switch (_sp.sale.saleType) {
                    case SaleType.IAP:
                        return new PriceData { type = PriceType.IAP, s_iap = _sp.sale.s_iap, b_discount = true, f_discount_off_percent = _sp.sale.f_discount };
                    case SaleType.MPCoin:
                        return new PriceData { type = PriceType.MPCoin, i_mpCoin = _sp.sale.i_mpCoin };
                    case SaleType.Gem:
                        return new PriceData { type = PriceType.Coin, i_coin = _sp.sale.i_coin };
                    }
                }
                // Without an active sale, the skin's own unlock type is returned with every price
                // field filled, so callers read the field that matches type.
                return new PriceData { 
                    type = _sp.unlockType, 
                    i_adCount = _sp.i_AD, 
                    s_adKey = _sp.s_ID, 
                    i_coin = _sp.i_coin, 
                    i_mpCoin = _sp.i_mpCoin,
                    s_iap = _sp.s_iap
                };
            }
        } 

        // Fallbacks: an empty skin ID is free, and three hard-coded skins unlock after five ads,
        // keyed by the skin ID.
        if (_sID == string.Empty)
            return new PriceData { type = PriceType.Free };
        if (_ID == Chars.wolverine && _sID == "s1_3")
            return new PriceData { type = PriceType.AD, i_adCount = 5, s_adKey = "s1_3" };
        if (_ID == Chars.flash && _sID == "s2_2")
            return new PriceData { type = PriceType.AD, i_adCount = 5, s_adKey = "s2_2" };
        if (_ID == Chars.joker && _sID == "s4_2")
            return new PriceData { type = PriceType.AD, i_adCount = 5, s_adKey = "s4_2" };

        // This calls GetSaleData rather than IsOnSale, so any "skin_" plus skin ID entry applies
        // whatever its time window; without one, the skin costs the standard IAP.
        SaleData _saleData = GetSaleData("skin_" + _sID);
        if (_saleData != null)
            return new PriceData { type = PriceType.IAP, b_discount = true, f_discount_off_percent = _saleData.f_discount_off_percent, s_iapID = _saleData.s_IAP };
        return new PriceData { type = PriceType.IAP, s_iapID = "coinPack2" };
    }
    #endregion

    #region Event.
    /// <summary>Validates if any sale are expired.
    private void ValidateSaleData() {
        // Both lists are walked backwards so RemoveAt does not shift items not yet visited, and
        // the data is saved after each removal. A sale that ends exactly now survives, matching
        // the inclusive end in IsOnSale.
        for (int i = PlayerData.Instance.l_sales.Count - 1; i >= 0; i--) {
            if (TimeController.Instance.d_currentTime > PlayerData.Instance.l_sales[i].d_endTime) {    // Expired.
                PlayerData.Instance.l_sales.RemoveAt(i);
                PlayerData.SaveAndWrite();
            }
        }
        for (int i = PlayerData.Instance.l_globalSales.Count - 1; i >= 0; i--) {
            if (TimeController.Instance.d_currentTime > PlayerData.Instance.l_globalSales[i].d_endTime) {    // Expired.
                PlayerData.Instance.l_globalSales.RemoveAt(i);
                PlayerData.SaveAndWrite();
            }
        }
    }

    /// <summary>Checks if a theme (ex. City) is on sale with IAP.
    public bool IsThemeOnSale_IAP(string _theme) {
        return false;
    }

    /// <summary>Gets the theme (ex. City) discount info with IAP.
    public ThemeDiscountInfo GetThemeDiscountInfo_IAP(string _theme) {
        // Returns null for a theme with no IAP discount; entries come from the last RefreshConfig.
        if (!d_themeDiscountInfo_iap.ContainsKey(_theme))
            return null;
        return d_themeDiscountInfo_iap[_theme];
    }

    /// <summary>Checks if a theme (ex. City) is on sale with Coin.
    public bool IsThemeOnSale_Coin(string _theme) {
        return false;
    }

    /// <summary>Gets the theme (ex. City) discount info with Coin.
    public ThemeDiscountInfo GetThemeDiscountInfo_Coin(string _theme) {
        // Returns null for a theme with no coin discount; filled from the b_isCoin entries.
        if (!d_themeDiscountInfo_coin.ContainsKey(_theme))
            return null;
        return d_themeDiscountInfo_coin[_theme];
    }

    private void OnLvUp(int _to) {
    }

    private void OnCharReadyLvlUp(string _cID, int _currentLvl) {
    }
    #endregion (Event)

    #region Unity.
    /// <summary>
    /// Subscribes to static events: RefreshConfig runs when remote app config arrives, and
    /// ValidateSaleData runs on each time refresh. Each call adds another handler, so it is paired
    /// with removeListeners in Start and OnDestroy.
    /// </summary>
    public void addListeners() {
        TimeController.OnRefreshed  += ValidateSaleData;
        PlayerDataController.OnMPLvlUp += OnLvUp;
        PlayerDataController.OnCharReadyLvlUp += OnCharReadyLvlUp;
        RemoteServiceController.OnGetRemoteAppConfigCompleted += RefreshConfig;
    }

    public void removeListeners() {
        TimeController.OnRefreshed -= ValidateSaleData;
        PlayerDataController.OnMPLvlUp -= OnLvUp;
        PlayerDataController.OnCharReadyLvlUp -= OnCharReadyLvlUp;
        RemoteServiceController.OnGetRemoteAppConfigCompleted -= RefreshConfig;
    }
    #endregion

    #region API.
    //= Sale Data =======================================================
    public bool IsOnSale(string _s) {
        // A sale is active when GetSaleData finds it and start <= now <= end, with both bounds
        // inclusive; e.g. start 100 and end 200 is on sale at 100 and at 200 but not at 201.
        SaleData _d = GetSaleData(_s);
        if (_d == null) return false;

        if (TimeController.Instance.d_currentTime < _d.d_startTime) return false;
        if (TimeController.Instance.d_currentTime > _d.d_endTime) return false;

        return true;
    }

    /// <summary>
    /// Searches player sales, then global sales, then config sales, and returns the first exact ID
    /// match or null; a player entry therefore shadows a global or config entry with the same ID.
    /// </summary>
    public SaleData GetSaleData(string _s) {
        SaleData _saleData = PlayerData.Instance.l_sales.Find(__x => __x.ID == _s);
        if (_saleData != null)
            return _saleData;

        _saleData = PlayerData.Instance.l_globalSales.Find(__x => __x.ID == _s);
        if (_saleData != null)
            return _saleData;
        return l_salesFromConfig.Find(__x => __x.ID == _s);
    }

    #endregion

    #region API_Skin.
    public bool IsSkinOnSale(string _sID) {
        // Checks only the sale's time window, not its saleType, and returns false whenever server
        // prices are not in use.
        if (m_cs.b_isLoggedIn && !m_cs.b_dryRun) {
            SkinProfile _sp;
            m_cs.cache_gameProfile.d_skinProfile.TryGetValue(_sID, out _sp);
            if (_sp != null && _sp.sale != null) {
                return TimeController.Instance.IsWithinTime(_sp.sale.d_start, _sp.sale.d_end);
            }
        }
        return false;
    }

    public SaleData GetSkinSaleData(string _sID) {
            // Builds a SaleData copy of an active skin sale; with no active sale, or a type other
            // than IAP, MPCoin or Gem, it returns an empty SaleData rather than null.
            SkinProfile _sp = m_cs.cache_gameProfile.d_skinProfile[_sID];
            if (_sp != null && _sp.sale != null && TimeController.Instance.IsWithinTime(_sp.sale.d_start, _sp.sale.d_end)) {
                switch (_sp.sale.saleType) {
                    case SaleType.IAP:
					return new SaleData { ID = _sID, type = _sp.sale.saleType, s_IAP = _sp.sale.s_iap, f_discount_off_percent = _sp.sale.f_discount, d_startTime = _sp.sale.d_start, d_endTime = _sp.sale.d_end };
                    case SaleType.MPCoin:
					return new SaleData { ID = _sID, type = _sp.sale.saleType, i_mpCoin = _sp.sale.i_mpCoin, d_startTime = _sp.sale.d_start, d_endTime = _sp.sale.d_end };
                    case SaleType.Gem:
					return new SaleData { ID = _sID, type = _sp.sale.saleType, i_coin = _sp.sale.i_coin, d_startTime = _sp.sale.d_start, d_endTime = _sp.sale.d_end };
                }
            }
        return new SaleData();
    }
    #endregion

    #region Unity.
    /// <summary>
    /// Sets Instance in Awake, before Start runs, so other components can use it from their own
    /// Start.
    /// </summary>
    private void Awake() {
        Instance = this;
    }

    private void Start() {
        addListeners();
    }

    private void OnDestroy() {
        removeListeners();
        Instance = null;
    }

    private void Update() {
    }
    #endregion

    #region IDE Callback.
    [ContextMenu("Debug")]
    private void d_debug() {
        // Editor menu helper: stores a sale under the bare catwoman ID that starts now and ends
        // one minute later, then saves the player data.
        SaleData _sale = new SaleData {
            ID = Chars.catwoman,
            d_startTime = TimeController.Instance.d_currentTime,
            d_endTime = Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime.AddMinutes(1d))
        };
        PlayerData.Instance.AddSaleData(_sale);
        PlayerData.SaveAndWrite();
    }
    #endregion
}
