/*
 * Merges a server JSON snapshot of the player into local state. PlayerData_Remote.DecodeJson walks
 * each top-level key, keeps the remote value in its own fields and mirrors changed values into the
 * given PlayerData. It hands character and sale sub-objects to CharData_Remote.DecodeJson and
 * SaleItem_Remote.DecodeJson, which write into the same PlayerData. Keyed dictionaries are
 * flattened into parallel lists after each section is decoded. A dirty flag decides whether
 * PlayerData is saved once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixnonia;


[Serializable]
public class PlayerData_Remote
{
	[JsonProperty("hc")]
	public string s_hash;

	[JsonProperty("c")]
	public int i_mpCoins;

	[JsonProperty("exp")]
	public int i_exp;

	[JsonProperty("gp")]
	public bool b_google;

	[JsonProperty("iOS")]
	public bool b_ios;

	[JsonProperty("g")]
	public int i_coins;

	[JsonProperty("lastC")]
	public string s_lastChar;

	[JsonProperty("lv")]
	public int i_lvl;

	[JsonProperty("n")]
	public string s_name;

	[JsonProperty("rm")]
	public int i_room;

	[JsonProperty("wb")]
	public double d_winBonus;

	[JsonProperty("a")]
	public Dictionary<string, int> d_achProgress = new Dictionary<string, int>();
	public List<AchievementController.Item> l_achProgress = new List<AchievementController.Item>();

	[JsonProperty("adItem")]
	public Dictionary<string, Dictionary<string, int>> d_adItems = new Dictionary<string, Dictionary<string, int>>();
	public List<AdCatergory_Remote> l_adCatergories = new List<AdCatergory_Remote>();

	[JsonProperty("chars")]
	public Dictionary<string, CharData_Remote> d_chars = new Dictionary<string, CharData_Remote>();
	public List<CharData_Remote> l_chars = new List<CharData_Remote>();

	[JsonProperty("so")]
	public Dictionary<string, SaleItem_Remote> d_charSaleItems = new Dictionary<string, SaleItem_Remote>();
	public List<SaleItem_Remote> l_charSaleItems = new List<SaleItem_Remote>();

	public PlayerData_Remote(){
	}

	/// <summary>
	/// Applies _j on top of the current remote state and returns this instance. With _reset false,
	/// keys missing from _j keep their earlier values, so repeated calls accumulate. With _reset
	/// true, each section present in _j first clears its dictionary and, for ad items and
	/// characters, the matching PlayerData list. Sections absent from _j are untouched even on
	/// reset, and the sale sections are never cleared by it.
	/// </summary>
	public PlayerData_Remote DecodeJson(JObject _j, PlayerData _data, bool _reset = false){
		bool _dirty = false;
		if (_j["a"] != null) {
			JObject _jObj = _j ["a"] as JObject;
			if (_reset) {
				d_achProgress.Clear ();
			}
			foreach (KeyValuePair<string, JToken> _kvp in _jObj) {
				// A key seen for the first time is added at 0 and marks the data dirty, even when
				// its incoming value is null.
				if (d_achProgress.ContainsKey (_kvp.Key) == false) {
					d_achProgress.Add (_kvp.Key, 0);
					_dirty = true;
				}
				if (_jObj [_kvp.Key].Type != JTokenType.Null) {
					d_achProgress [_kvp.Key] = _kvp.Value.ToObject<int> ();
					// Non-null values replace the stored progress and are pushed to
					// AchievementController, so dirtiness here depends on what UpdateProgress
					// returns.
					bool _isUpdate = AchievementController.Instance.UpdateProgress (_kvp.Key, d_achProgress [_kvp.Key]);
					if (_isUpdate) {
						_dirty = true;
					}
				}
			}
			l_achProgress = Utils.DictionaryToList (d_achProgress, (__k, __v) => {
				return new AchievementController.Item () { key = __k, i_current = __v };
			});
		}

		if (Utils.UpdateValueFromJson<string> (_j, "hc", ref s_hash)) {
			_dirty = true;
			_data.s_hash = s_hash;
		}

		if (_j ["adItems"] != null) {
			JObject _jObj = _j ["adItems"] as JObject;
			if (_reset) {
				d_adItems.Clear ();
				_data.l_adCount.Clear ();
			}
			foreach (KeyValuePair<string, JToken> _kvp in _jObj) {
				if (d_adItems.ContainsKey (_kvp.Key) == false) {
					d_adItems.Add (_kvp.Key, new Dictionary<string, int> ());
				}
				if (_jObj [_kvp.Key].Type != JTokenType.Null) {
					JObject _jItems = _jObj [_kvp.Key] as JObject;
					foreach (KeyValuePair<string, JToken> _kvp2 in _jItems) {

						// Every non-null count marks the data dirty, changed or not. It is copied
						// into PlayerData.l_adCount matched by item ID alone, so equal IDs under
						// two categories share one AdData holding the last count read.
						if (_kvp2.Value.Type != JTokenType.Null) {
							d_adItems [_kvp.Key] [_kvp2.Key] = _kvp2.Value.ToObject<int> ();
							_dirty = true;

							string _id = _kvp2.Key;
							AdData _ad = _data.l_adCount.Find (__v => __v.s_ID == _kvp2.Key);
							if (_ad == null) {
								_ad = new AdData ();
								_ad.s_ID = _kvp2.Key;
								_data.l_adCount.Add (_ad);
							}
							_ad.i_count = d_adItems [_kvp.Key] [_kvp2.Key];
						}
					}
				}
			}

			l_adCatergories = Utils.DictionaryToList (d_adItems, (__k, __v) => {
				return new AdCatergory_Remote () { s_catergory = __k, l_items = Utils.DictionaryToList (__v, (__k2, __v2) => {
						return new AdItem_Remote () { s_ID = __k2, i_count = __v2 };
					}) };
			});
		}

		if (Utils.UpdateValueFromJson<int> (_j, "c", ref i_mpCoins)) {
			_dirty = true;
			_data.i_mpCoins = i_mpCoins;
		}

		if (_j["chars"] != null) {
			JObject _jObj = _j["chars"] as JObject;
			if (_reset) {
				d_chars.Clear ();
				_data.l_charData.Clear ();
			}
			foreach (KeyValuePair<string, JToken> _kvp in _jObj) {
				if (d_chars.ContainsKey (_kvp.Key) == false) {
					d_chars [_kvp.Key] = new CharData_Remote ();
				}
				if (d_chars [_kvp.Key].DecodeJson (_kvp.Key, (JObject)_kvp.Value, _data)) {
					_dirty = true;
				}
			}
			l_chars = new List<CharData_Remote> (d_chars.Values);
		}

		if (Utils.UpdateValueFromJson<int> (_j, "exp", ref i_exp)) {
			_dirty = true;
			_data.f_mpExp = i_exp;
		}

		// The "g" value is kept here only: it is not mirrored into PlayerData and does not mark
		// the data dirty.
		Utils.UpdateValueFromJson<int> (_j, "g", ref i_coins);

		if (Utils.UpdateValueFromJson<string> (_j, "lastC", ref s_lastChar)) {
			_dirty = true;
			_data.s_cID = s_lastChar;
		}

		if (Utils.UpdateValueFromJson<int> (_j, "lv", ref i_lvl)) {
			_dirty = true;
			_data.i_mpLv = i_lvl;
		}

		if (Utils.UpdateValueFromJson<string> (_j, "n", ref s_name)) {
			_dirty = true;
			_data.s_name = s_name;
		}

		// A JSON null under "rm" sets i_room to -1, and any other value goes through the normal
		// update; the room never marks the data dirty.
		if (_j ["rm"] != null && _j ["rm"].Type == JTokenType.Null) {
			i_room = -1;
		} else if (Utils.UpdateValueFromJson<int> (_j, "rm", ref i_room)) {

		}

		if (Utils.UpdateValueFromJson<double> (_j, "wb", ref d_winBonus)) {
			_dirty = true;
			// The remote bonus is divided by 1000 before it is stored, so 2500 becomes 2.5.
			_data.d_firstWin = d_winBonus / 1000.0;
		}

		// Buy entries are merged one by one. A null value removes every local sale whose ID ends
		// with the key plus "_buy", while an object is decoded as a sale with that ID, so key "c2"
		// gives "c2_buy".
		if (_j ["so"] != null && _j ["so"] ["buy"] != null && _j ["so"] ["buy"].Type != JTokenType.Null) {
			JObject _so = _j ["so"] ["buy"] as JObject;
			foreach (KeyValuePair<string, JToken> _kvp in _so) {
				if (_kvp.Value.Type == JTokenType.Null) {
					_data.l_sales.RemoveAll (__x => __x.ID.EndsWith(_kvp.Key + "_buy"));
					d_charSaleItems.Remove (_kvp.Key);
				} else {
					if (d_charSaleItems.ContainsKey (_kvp.Key) == false) {
						d_charSaleItems.Add (_kvp.Key, new SaleItem_Remote ());
					}
					d_charSaleItems [_kvp.Key].DecodeJson (_kvp.Key, _kvp.Key + "_buy", (JObject)_kvp.Value, _data, false);
				}
			}
		}


		if (_j ["so"] != null && _j ["so"] ["skins"] != null && _j ["so"] ["skins"].Type != JTokenType.Null) {
			JObject _so = _j ["so"] ["skins"] as JObject;
			// Every local sale whose ID contains "skin" is dropped first, so afterwards the only
			// such sales are the ones re-added from this payload.
			_data.l_sales.RemoveAll (__x => __x.ID.Contains("skin"));

			foreach (KeyValuePair<string, JToken> _kvp in _so) {
				if (_kvp.Value.Type == JTokenType.Null) {
					_data.l_sales.RemoveAll (__x => __x.ID.EndsWith("skin_" + _kvp.Key));
					d_charSaleItems.Remove (_kvp.Key);
				} else {
					if (d_charSaleItems.ContainsKey (_kvp.Key) == false) {
						d_charSaleItems.Add (_kvp.Key, new SaleItem_Remote ());
					}
					d_charSaleItems[_kvp.Key].DecodeJson(_kvp.Key, "skin_" + _kvp.Key, (JObject) _kvp.Value, _data, false);
				}
			}
		}
		l_charSaleItems = new List<SaleItem_Remote> (d_charSaleItems.Values);

		// Saving happens once, after all sections, and is forced on reset even when nothing
		// changed.
		if (_dirty || _reset) {
			PlayerData.SaveAndWrite ();
		}
		return this;
	}
}

[Serializable]
public class SaleItem_Remote{
	public string s_ID;
	public string s_saleID;
	public string s_iap;
	public double d_start;
	public double d_end;
	public float f_multiplier = 0.5f;

	public SaleItem_Remote(){
	}
	/// <summary>
	/// Copies the sale fields from _j and registers a SaleData built from them on every call, even
	/// when nothing changed; _global chooses AddGlobalSaleData over AddSaleData. Returns whether
	/// the sale ID or any field was updated.
	/// </summary>
	public bool DecodeJson(string _id, string _saleID, JObject _j, PlayerData _data, bool _global){
		bool _dirty = false;

		s_ID = _id;
		if (s_saleID != _saleID) {
			s_saleID = _saleID;
			_dirty = true;
		}



		if (Utils.UpdateValueFromJson<string> (_j, "iap", ref s_iap)) {
			_dirty = true;
		}
		if (Utils.UpdateValueFromJson<double> (_j, "st", ref d_start)) {
			_dirty = true;
		}
		if (Utils.UpdateValueFromJson<double> (_j, "et", ref d_end)) {
			_dirty = true;
		}
		if (Utils.UpdateValueFromJson<float> (_j, "m", ref f_multiplier)) {
			_dirty = true;
		}
		// Discount is (1 - multiplier) * 100, so the default 0.5 gives 50 and 0.8 gives 20; start
		// and end are divided by 1000.
		if (_global) {
			_data.AddGlobalSaleData (new SaleData () {
				ID = _saleID,
				f_discount_off_percent = (1.0f - f_multiplier) * 100.0f,
				d_startTime = d_start / 1000.0,
				d_endTime = d_end / 1000.0,
				s_IAP = s_iap
			});
		} else {
			_data.AddSaleData (new SaleData () {
				ID = _saleID,
				f_discount_off_percent = (1.0f - f_multiplier) * 100.0f,
				d_startTime = d_start / 1000.0,
				d_endTime = d_end / 1000.0,
				s_IAP = s_iap
			});
		}
		return _dirty;
	}


}

[Serializable]
public class AdItem_Remote{
	public string s_ID;
	public int i_count;

	public AdItem_Remote(){ }

}

[Serializable]
public class AdCatergory_Remote{
	public string s_catergory;
	public List<AdItem_Remote> l_items = new List<AdItem_Remote>();
	public AdCatergory_Remote() { }
}

[Serializable]
public class CharData_Remote{
	[JsonProperty("e")]
	public int i_energy;
	[JsonProperty("exp")]
	public int i_exp;
	[JsonProperty("lv")]
	public int i_lvl;
	[JsonProperty("s")]
	public string s_sID;
	[JsonProperty("rest")]
	public double t_rest;
	[JsonProperty("skins")]
	public List<string> l_sIDs = new List<string>();

	[JsonProperty("so")]
	public SaleItem_Remote upgradeSale = new SaleItem_Remote();

	public CharData_Remote(){}

	/// <summary>
	/// Mirrors one character's remote entry into its local CharData, unlocking the character first
	/// when PlayerData has none for _cID. Returns true on unlock or a changed mirrored field; skin
	/// additions and upgrade sales never affect the result.
	/// </summary>
	public bool DecodeJson(string _cID, JObject _j, PlayerData _data){
		bool _dirty = false;

		CharData _char_data = _data.GetCharData (_cID);

		if (_char_data == null) {
			_dirty = true;
			_data.UnlockChar (_cID);
			_char_data = _data.GetCharData (_cID);
		}
		if (Utils.UpdateValueFromJson<int> (_j, "e", ref i_energy)) {
			_dirty = true;
			_char_data.i_energyLeft = i_energy;
		}

		if (Utils.UpdateValueFromJson<int> (_j, "exp", ref i_exp)) {
			_dirty = true;
			_char_data.f_exp = i_exp;
		}
		if (Utils.UpdateValueFromJson<int> (_j, "lv", ref i_lvl)) {
			_dirty = true;
			_char_data.i_lvl = i_lvl;
		}
		// The update runs before the character check, so s_sID follows the remote value for every
		// character, but PlayerData.s_csID is set only for the currently selected one.
		if (Utils.UpdateValueFromJson<string> (_j, "s", ref s_sID) && _data.s_cID == _cID) {
			_dirty = true;
			string __ss = s_sID;
			_data.s_csID = __ss;
		}

		// Skins are only appended to both lists, without duplicates; skins missing from the
		// payload are never removed.
		if (_j["skins"] != null) {
			foreach (JToken _t in _j["skins"]) {
				string _sID = _t.ToObject<string> ();
				if (l_sIDs.Contains (_sID) == false) {
					l_sIDs.Add (_sID);
				}
				string _local_skin = _sID;
				if (_char_data.l_csIDs.Contains (_local_skin) == false) {
					_char_data.l_csIDs.Add (_local_skin);
				}
			}
		}

		// A null "rest" leaves the refresh time as it was. Otherwise the refresh is the remote
		// value divided by 1000 plus the configured refresh time, so 60000 with 300 gives 360.
		if (_j ["rest"] != null && _j ["rest"].Type == JTokenType.Null) {
			
		} else if (Utils.UpdateValueFromJson<double> (_j, "rest", ref t_rest)) {
			_dirty = true;
			_char_data.d_energyRefresh = t_rest / 1000.0 + GameSettings.Instance.GetCharEnergyRefreshTime();
		}

		// Every sale whose ID contains the character ID plus "_lvl" is removed, and a non-null
		// "up" object is decoded again. This runs after "lv", so level 3 of "c1" gives ID
		// "c1_lvl_3".
		if (_j ["so"] != null && _j ["so"] ["up"] != null) {
			if (_j ["so"] ["up"].Type == JTokenType.Null) {
				_data.l_sales.RemoveAll (__x => __x.ID.Contains (_cID + "_lvl"));
				upgradeSale = new SaleItem_Remote ();
			} else {
				_data.l_sales.RemoveAll (__x => __x.ID.Contains (_cID + "_lvl"));
				string _id = _cID + "_lvl_" + i_lvl.ToString ();
				upgradeSale.DecodeJson (_id, _id, (JObject)_j ["so"] ["up"], _data, false);

			}
		}

		return _dirty;

	}

	/// <summary>
	/// Reads only the last character as a digit and subtracts one: "s1_3" gives "2", while "s1_1"
	/// or a non-digit last character gives the empty string.
	/// </summary>
	public static string GetLocalSkinID(string _remote){
		int _index = 0;
		int.TryParse (_remote [_remote.Length - 1].ToString (), out _index);
		_index--;
		string _returnValue = string.Empty;
		if (_index > 0) {
			_returnValue = _index.ToString ();
		}
		return _returnValue;
	}

	/// <summary>
	/// The local index is parsed, with empty counting as 0, then incremented and appended to _cID
	/// with each 'c' turned into 's'. ("c1", "2") gives "s1_3" and ("c1", "") gives "s1_1".
	/// </summary>
	public static string GetRemoteSkinID(string _cID, string _sID){
		int _index = 0;
		if (_sID != string.Empty) {
			int.TryParse (_sID, out _index);
		}
		_index++;
		string _prefix = _cID.Replace ('c', 's');
		return _prefix + "_" + _index.ToString ();
	}

}
