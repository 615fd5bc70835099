/*
 * Decodes game configuration JSON into profile objects held by GameProfile. GameProfile.DecodeJson
 * is the entry point: it hands each top-level section to the matching class's own DecodeJson.
 * Keyed sections merge into dictionaries that persist across calls, and the parallel lists are
 * rebuilt from those dictionaries, so a later payload updates earlier state instead of replacing
 * it. An absent key generally leaves earlier values alone, while an explicit JSON null usually
 * means free or cleared. Prices share one key scheme (g, c, iap), picked by priority into a
 * PriceType or SaleType, and times arrive in milliseconds but are stored in seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixnonia;

using Newtonsoft.Json;

using JProperty = Newtonsoft.Json.Linq.JProperty;
using JObject = Newtonsoft.Json.Linq.JObject;
using JArray = Newtonsoft.Json.Linq.JArray;
using JToken = Newtonsoft.Json.Linq.JToken;
using JValue = Newtonsoft.Json.Linq.JValue;
using JTokenType = Newtonsoft.Json.Linq.JTokenType;

/// <summary>
/// Experience table and multiplier lists for the player, filled from the PP section.
/// </summary>
[Serializable]
public class PlayerProfile
{
    public List<int> l_exps = new List<int>();
    public List<float> l_charExpMultiplier = new List<float>();
    public List<float> l_mpCoinMultiplier = new List<float>();

    public PlayerProfile()
    {

    }

    /// <summary>
    /// Each of the three keys is handled on its own. A present key replaces the whole list with its
    /// array, in order. An absent key leaves the list as an earlier decode left it, so a payload
    /// such as {"em":[1.5]} updates only l_charExpMultiplier.
    /// </summary>
    public void DecodeJson(JObject _j)
    {
        ///exp
        if (_j["exp"] != null)
        {
            l_exps.Clear();

            JArray arr = _j["exp"] as JArray;
            foreach (JToken t in arr)
            {
                l_exps.Add(t.ToObject<int>());
            }
        }
        ///exp
        //em - charExpMultiplier
        if (_j["em"] != null)
        {
            l_charExpMultiplier.Clear();

            JArray arr = _j["em"] as JArray;
            foreach (JToken t in arr)
            {
                l_charExpMultiplier.Add(t.ToObject<float>());
            }
        }
        //cm - mpCoinMultiplier
        if (_j["cm"] != null)
        {
            l_mpCoinMultiplier.Clear();

            JArray arr = _j["cm"] as JArray;
            foreach (JToken t in arr)
            {
                l_mpCoinMultiplier.Add(t.ToObject<float>());
            }
        }
    }
}

/// <summary>
/// Price of one character and its upgrade costs. priceType tells which of i_coin, i_mpCoin or
/// s_iap, and which upgrade list, is meaningful.
/// </summary>
[Serializable]
public class CharProfile
{
    public string s_ID;
    public PriceType priceType;
    public string s_iap;
    public int i_coin;
    public int i_mpCoin;
    public string s_skin;

    public List<int> l_upCoin = new List<int>();
    public List<int> l_upMpCoin = new List<int>();
    public List<string> l_upIap = new List<string>();
    
    public CharProfile()
    {
    }

    /// <summary>
    /// The dictionary key becomes s_ID. The up section decides priceType, and the fee section then
    /// reads only the price field that matches it.
    /// </summary>
    public void DecodeJson(string _key, JObject _j)
    {
        s_ID = _key;

        /// update
        if (_j["up"] != null)
        {
            // Starting from Free means an up object that carries none of g, c or iap marks the
            // character free.
            priceType = PriceType.Free;

            //g : \uC5C5\uADF8\uB808\uC774\uB4DC \uAE30\uB85C \uC815\uBCF4. \uB9E4 \uB808\uBCA8\uC5C5\uC5D0 \uD544\uC694\uD55C \uAE08\uC561
            JToken jToken_update_reqGem = _j["up"]["g"];
            // Keys are tried in the order g, c, iap, and only the first one present is read, so an
            // up object with both g and c yields Coin and ignores c. Only the chosen branch's list
            // is cleared; the other two lists keep whatever an earlier decode stored.
            if (jToken_update_reqGem != null)
            {
                priceType = PriceType.Coin;

                //Coin - g: Gem
                l_upCoin.Clear();
                JToken jToken_level = jToken_update_reqGem as JArray;
                foreach (JToken t in jToken_level)
                {
                    l_upCoin.Add(t.ToObject<int>());
                }
            }
            else
            {
                //Coin - c : coin
                JToken jToken_update_reqMpCoin = _j["up"]["c"];
                if (jToken_update_reqMpCoin != null)
                {
                    priceType = PriceType.MPCoin;

                    l_upMpCoin.Clear();
                    JToken jToken_level = jToken_update_reqMpCoin as JArray;
                    foreach (JToken t in jToken_level)
                    {
                        l_upMpCoin.Add(t.ToObject<int>());
                    }
                }
                else
                {
                    //IAP
                    JToken jToken_update_reqIap = _j["up"]["iap"];
                    if (jToken_update_reqIap != null)
                    {
                        priceType = PriceType.IAP;
                        l_upIap.Clear();
                        JToken jToken_level = jToken_update_reqIap as JArray;
                        foreach (JToken t in jToken_level)
                        {
                            // A null entry is kept as null rather than skipped, so each position
                            // in l_upIap still matches the same position in the server array.
                            if (t == null || t.Type == JTokenType.Null)
                            {
                                l_upIap.Add(null);
                            }
                            else
                            {
                                l_upIap.Add(t.ToObject<string>());
                            }
                        }
                    }
                }
            }
        }
        ///update

        ///fee
        if (_j["fee"] == null)
        {
            // An absent fee keeps the current price values.
        }
        else if (_j["fee"].Type == JTokenType.Null)
        {
            // An explicit JSON null fee overrides whatever up selected and makes the character
            // free.
            priceType = PriceType.Free;
        }
        else if (priceType == PriceType.Coin)
        {
            // priceType comes from up in this call or, when up is absent, from the previous
            // decode. So fee {g:5} reaches i_coin only for a Coin-priced character, and a Free
            // character ignores any fee object.
            Utils.UpdateValueFromJson(_j["fee"] as JObject, "g", ref i_coin);
        }
        else if (priceType == PriceType.MPCoin)
        {
            Utils.UpdateValueFromJson(_j["fee"] as JObject, "c", ref i_mpCoin);
        }
        else if (priceType == PriceType.IAP)
        {
            Utils.UpdateValueFromJson(_j["fee"] as JObject, "iap", ref s_iap);
        }
        ///fee

        ///s - \uC2A4\uD0A8
        Utils.UpdateValueFromJson(_j, "s", ref s_skin);
        ///s - \uC2A4\uD0A8
    }
}

/// <summary>
/// Shared upgrade tables used for characters: experience per level and the cost lists in each
/// currency.
/// </summary>
[Serializable]
public class CharUpgradeProfile
{
    public List<int> l_exp = new List<int>();
    public List<int> l_coin = new List<int>();
    public List<int> l_mpCoin = new List<int>();
    public List<string> l_iap = new List<string>();

    public CharUpgradeProfile()
    {
    }

    /// <summary>
    /// exp is optional. Whenever fee is present, all three arrays g, c and iap are read, and each
    /// replaces its list wholesale; g fills l_coin and c fills l_mpCoin.
    /// </summary>
    public void DecodeJson(JObject _j)
    {
        ///exp
        if (_j["exp"] != null)
        {
            l_exp.Clear();

            JArray jArray_level = _j["exp"] as JArray;
            foreach (JToken t in jArray_level)
            {
                l_exp.Add(t.ToObject<int>());
            }
        }
        ///exp

        if (_j["fee"] != null)
        {
            ///g: Gem
            JArray jArray_level = _j["fee"]["g"] as JArray;
            l_coin.Clear();
            foreach (JToken t in jArray_level)
            {
                l_coin.Add(t.ToObject<int>());
            }

            ///c: coin
            JArray jArray_cjk = _j["fee"]["c"] as JArray;
            l_mpCoin.Clear();
            foreach (JToken t in jArray_cjk)
            {
                l_mpCoin.Add(t.ToObject<int>());
            }

            ///iap
            JArray jArray_iap = _j["fee"]["iap"] as JArray;
            l_iap.Clear();
            foreach (JToken t in jArray_iap)
            {
                l_iap.Add(t.ToObject<string>());
            }
        }
    }
}

/// <summary>
/// Unlock price and availability window of one skin, plus an optional sale that keeps its own price
/// and window in the nested Sale.
/// </summary>
[Serializable]
public class SkinProfile
{
    /// <summary>
    /// Sale price for a skin. saleType says which price field was filled, and it stays None when
    /// the server sends a null so.
    /// </summary>
    [Serializable]
    public class Sale
    {
        public string s_iap;
        public int i_coin;
        public int i_mpCoin;
        public int i_AD;
        public SaleType saleType = SaleType.None;
        public float f_discount;
        public double d_start;
        public double d_end;
    }

    public string s_ID;
    public PriceType unlockType;
    public string s_iap;
    public int i_coin;
    public int i_mpCoin;
    public int i_AD;
    public double d_start;
    public double d_end;

    public Sale sale;

    public SkinProfile()
    {
    }

    public void DecodeJson(string _key, JObject _j)
    {
        s_ID = _key;

        ///fee
        if (_j["fee"] != null)
        {
            // Price keys are tried in the order g, c, iap, ad, and the first one present wins. A
            // fee object with none of them leaves unlockType and the price fields as they were.
            if (_j["fee"].Type == JTokenType.Null)
            {
                unlockType = PriceType.Free;
            }
            else if (_j["fee"]["g"] != null)
            {
                unlockType = PriceType.Coin;
                i_coin = _j["fee"]["g"].ToObject<int>();
            }
            else if (_j["fee"]["c"] != null)
            {
                unlockType = PriceType.MPCoin;
                i_mpCoin = _j["fee"]["c"].ToObject<int>();
            }
            else if (_j["fee"]["iap"] != null)
            {
                unlockType = PriceType.IAP;
                s_iap = _j["fee"]["iap"].ToObject<string>();
            }
            else if (_j["fee"]["ad"] != null)
            {
                unlockType = PriceType.AD;
                i_AD = _j["fee"]["ad"].ToObject<int>();
            }
        }

        if (_j["st"] != null)
        {
            // st and et arrive in milliseconds and are stored as seconds, so 90000 becomes 90.0.
            // An absent key keeps the previous value.
            d_start = _j["st"].ToObject<double>() / 1000.0;
        }
        if (_j["et"] != null)
        {
            d_end = _j["et"].ToObject<double>() / 1000.0;
        }

        ///so
        if (_j["so"] != null)
        {
            // A null so replaces any earlier sale with an empty one of type None, so a withdrawn
            // sale does not linger.
            if (_j["so"].Type == JTokenType.Null)
            {
                sale = new Sale();
                sale.saleType = SaleType.None;
            }
            else
            {
                // A fresh Sale is built on every decode, so fields the new so omits fall back to
                // defaults instead of keeping earlier values. A non-null so is read through its
                // fee object, and a fee with none of g, c or iap leaves saleType None.
                sale = new Sale();

                //fee_t
                if (_j["so"]["fee"]["g"] != null)
                {
                    sale.saleType = SaleType.Gem;
                    sale.i_coin = _j["so"]["fee"]["g"].ToObject<int>();
                }
                else if (_j["so"]["fee"]["c"] != null)
                {
                    sale.saleType = SaleType.MPCoin;
                    sale.i_mpCoin = _j["so"]["fee"]["c"].ToObject<int>();
                }
                else if (_j["so"]["fee"]["iap"] != null)
                {
                    sale.saleType = SaleType.Discount;
                    sale.s_iap = _j["so"]["fee"]["iap"].ToObject<string>();
                }
                //fee_t

                //st
                if (_j["so"]["st"] != null)
                {
                    // Converted from milliseconds to seconds, the same way as the skin's own
                    // window.
                    sale.d_start = _j["so"]["st"].ToObject<double>() / 1000.0;
                }
                //st

                //et
                if (_j["so"]["et"] != null)
                {
                    sale.d_end = _j["so"]["et"].ToObject<double>() / 1000.0;
                }
                //et
            }
        }
        ///so
    }
}

[Serializable]
public class RankRewardProfile
{
    public int i_rank;
    public int i_exp;
    public int i_cExp;
    public int i_mpCoin;

    public RankRewardProfile()
    {
    }

    /// <summary>
    /// The rank comes from the caller, based on the entry's position, and is not read from JSON.
    /// The key c fills i_mpCoin, following the coin-key scheme used elsewhere in this file.
    /// </summary>
    public void DecodeJson(int _rank, JObject _j)
    {
        i_rank = _rank;

        Utils.UpdateValueFromJson(_j, "exp", ref i_exp);
        Utils.UpdateValueFromJson(_j, "cExp", ref i_cExp);
        Utils.UpdateValueFromJson(_j, "c", ref i_mpCoin);
    }
}

[Serializable]
public class AchievementProfile
{
    public string s_key;
    public int i_req;
    public int i_coin;
    public int i_mpCoin;

    public AchievementProfile()
    {
    }

    public void DecodeJson(string _key, JObject _j)
    {
        s_key = _key;

        Utils.UpdateValueFromJson(_j, "req", ref i_req);
        // Rewards are read only when rd is a non-null object; a missing or null rd leaves i_coin
        // and i_mpCoin at their earlier values. Inside rd, g goes to i_coin and c goes to
        // i_mpCoin.
        if (_j["rd"] != null && _j["rd"].Type != JTokenType.Null)
        {
            Utils.UpdateValueFromJson(_j["rd"] as JObject, "g", ref i_coin);
            Utils.UpdateValueFromJson(_j["rd"] as JObject, "c", ref i_mpCoin);
        }
    }
}

/// <summary>
/// Root of the game configuration. The JsonProperty names let Newtonsoft serialize it under the
/// same keys DecodeJson reads, and each dictionary is paired with a list of its values.
/// </summary>
[Serializable]
public class GameProfile
{
    [JsonProperty("achvRD")]
    public Dictionary<string, AchievementProfile> d_achProfile = new Dictionary<string, AchievementProfile>();
    public List<AchievementProfile> l_achProfile = new List<AchievementProfile>();

    [JsonProperty("CP")]
    public Dictionary<string, CharProfile> d_charProfile = new Dictionary<string, CharProfile>();
    public List<CharProfile> l_charProfile = new List<CharProfile>();

    [JsonProperty("upCP")]
    public CharUpgradeProfile charUpgradeProfile = new CharUpgradeProfile();

    [JsonProperty("PP")]
    public PlayerProfile playerProfile = new PlayerProfile();

    [JsonProperty("SP")]
    public Dictionary<string, SkinProfile> d_skinProfile = new Dictionary<string, SkinProfile>();
    public List<SkinProfile> l_skinProfile = new List<SkinProfile>();

    [JsonProperty("rankRD")]
    public List<RankRewardProfile> l_rankRewardProfile = new List<RankRewardProfile>();

    [JsonProperty("restT")]
    public float f_restTime;
    [JsonProperty("maxE")]
    public int i_maxEnergy;

    [JsonProperty("so")]
    public Dictionary<string, SaleItem_Remote> d_charSaleItems = new Dictionary<string, SaleItem_Remote>();
    public List<SaleItem_Remote> l_charSaleItems = new List<SaleItem_Remote>();

    public GameProfile()
    {
    }

    /// <summary>
    /// Each top-level key is optional and handled independently, so a payload carrying only CP
    /// updates characters and leaves everything else as it was. _data is used only by the so
    /// section, which edits its l_globalSales.
    /// </summary>
    public void DecodeJson(JObject _j, PlayerData _data)
    {
        ///achvRD
        if (_j["achvRD"] != null)
        {
            JObject jObj_achProfile = _j["achvRD"] as JObject;
            foreach (var item in jObj_achProfile)
            {
                // An existing entry is updated in place rather than replaced, so fields this
                // payload omits keep their earlier values. Keys missing from the payload are never
                // removed from the dictionary.
                if (!d_achProfile.ContainsKey(item.Key))
                {
                    d_achProfile[item.Key] = new AchievementProfile();
                }
                d_achProfile[item.Key].DecodeJson(item.Key, item.Value as JObject);
            }
            // The list is rebuilt from every dictionary value, including entries from earlier
            // payloads, and then handed to AchievementController.
            l_achProfile = new List<AchievementProfile>(d_achProfile.Values);
            AchievementController.Instance.UpdateProfiles(l_achProfile);
        }
        ///achvRD

        ///CP
        if (_j["CP"] != null)
        {
            JObject jObj_charProfile = _j["CP"] as JObject;
            foreach (var item in jObj_charProfile)
            {
                if (!d_charProfile.ContainsKey(item.Key))
                {
                    d_charProfile[item.Key] = new CharProfile();
                }
                d_charProfile[item.Key].DecodeJson(item.Key, item.Value as JObject);
            }
            // Like the achievement list, this includes characters decoded by earlier calls as well
            // as this one.
            l_charProfile = new List<CharProfile>(d_charProfile.Values);
        }
        ///CP


        ///upCP
        if (_j["upCP"] != null)
        {
            charUpgradeProfile.DecodeJson(_j["upCP"] as JObject);
        }
        ///upCP

        ///PP
        if (_j["PP"] != null)
        {
			playerProfile.DecodeJson(_j["PP"] as JObject);
        }
        ///PP

        ///skin profile
        if (_j["SP"] != null)
        {
            JObject jObj_skinProfile = _j["SP"] as JObject;
            foreach (var item in jObj_skinProfile)
            {
                if (!d_skinProfile.ContainsKey(item.Key))
                {
                    d_skinProfile[item.Key] = new SkinProfile();
                }
                d_skinProfile[item.Key].DecodeJson(item.Key, item.Value as JObject);
            }
            l_skinProfile = new List<SkinProfile>(d_skinProfile.Values);
        }
        ///skin profile

        ///rankRD
        if (_j["rankRD"] != null)
        {
            // Exactly four default profiles are created, and array element k (counting from 0)
            // becomes rank k+1 at index k. With a three-element array, the fourth profile stays at
            // rank 0 with zero rewards.
            JArray arr = _j["rankRD"] as JArray;
            l_rankRewardProfile.Clear();
            for (int i = 0; i < 4; i++)
            {
                l_rankRewardProfile.Add(new RankRewardProfile());
            }
            int rank = 1;
            foreach (JToken t in arr)
            {
                l_rankRewardProfile[rank - 1].DecodeJson(rank, t as JObject);
                ++rank;
            }
        }

        ///so 
        #region /// SO buy

		if (_j[ "so" ] != null)
		{
			// A null so, or a so whose buy is null, clears every global sale whose ID ends with
			// buy. An absent buy key leaves those sales untouched.
			if( (_j[ "so" ].Type == JTokenType.Null) 
				|| ((_j[ "so" ][ "buy" ] != null) && (_j[ "so" ][ "buy" ].Type == JTokenType.Null)))
			{
				_data.l_globalSales.RemoveAll( __x => __x.ID.EndsWith( "buy" ) );
			}
			else if( (_j[ "so" ][ "buy" ] != null) && (_j[ "so" ][ "buy" ].Type != JTokenType.Null) )
			{
				JObject jObj_charSaleProfile = _j[ "so" ][ "buy" ] as JObject;
				// Existing buy sales are removed before decoding so that offers the server dropped
				// disappear. Each item's ID, its key plus _buy, ends with buy, which is what this
				// filter matches on the next update.
				_data.l_globalSales.RemoveAll( __x => __x.ID.EndsWith( "buy" ) );

				foreach ( var item in jObj_charSaleProfile )
				{
					if( !d_charSaleItems.ContainsKey( item.Key ))
					{
						d_charSaleItems.Add( item.Key, new SaleItem_Remote() );
					}

					d_charSaleItems[ item.Key ].DecodeJson(item.Key, item.Key + "_buy", item.Value as JObject, _data, true);
				}
			}
		}

		// This guard only requires "so" to be present; a null "so" or a null "so.skins" clears
		// skin offers here, while an absent "skins" key leaves them untouched.
		if (_j["so"] != null)
		{
			if ( (_j[ "so" ].Type == JTokenType.Null) || ((_j[ "so" ][ "skins" ] != null) && (_j[ "so" ][ "skins" ].Type == JTokenType.Null)) )
			{
                _data.l_globalSales.RemoveAll(__x => __x.ID.Contains("skin"));
            }

            else if (_j["so"]["skins"] != null && _j["so"]["skins"].Type != JTokenType.Null)
            {

                JObject jObj_charSaleProfile = _j["so"]["skins"] as JObject;
                _data.l_globalSales.RemoveAll(__x => __x.ID.Contains("skin"));

                foreach (var item in jObj_charSaleProfile)
                {
                    if (!d_charSaleItems.ContainsKey(item.Key))
                    {
                        d_charSaleItems.Add(item.Key, new SaleItem_Remote());
                    }

                    // Skin offers get IDs prefixed with skin_, which matches the Contains("skin")
                    // filter used to clear them.
                    d_charSaleItems[item.Key].DecodeJson(item.Key, "skin_" + item.Key, item.Value as JObject, _data, true);
                }
            }
        }

        #endregion

        // Rebuilt on every call, even when so is absent, from all buy and skin offers decoded so
        // far.
        l_charSaleItems = new List<SaleItem_Remote>(d_charSaleItems.Values);

        ///so

        //restT
        Utils.UpdateValueFromJson(_j, "restT", ref f_restTime);
        //maxE
        Utils.UpdateValueFromJson(_j, "maxE", ref i_maxEnergy);
    }
}
