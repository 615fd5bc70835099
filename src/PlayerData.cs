/*
 * Holds the player's whole save state as one Json.NET-serialized object, plus the helpers that
 * change it: theme progress, characters and skins, multiplayer level and experience, ad counts,
 * sales, merged buildings and purchase bundles. The live object is reached through Instance, which
 * reads PlayerDataController's data, so the controller's Awake must run first. Changes are made in
 * memory and persisted with Save, which serializes into PlayerPrefs, and Write, which flushes to
 * disk; all three save calls are skipped while d_disableSave is set. Seen-building flags live
 * outside the JSON, as separate PlayerPrefs keys cached in a static per-theme dictionary.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

[System.Serializable]
public class PlayerData {
	/// <summary>
	/// Static, so Json.NET leaves it out of the save; SetCurrentHighestLevel passes it to the
	/// callback helper when a new best above level 2 is recorded.
	/// </summary>
	public static System.Action OnNewHighestLevel;

	public int i_hScore;
	public bool b_allTheme;
	public bool b_showedTutorial;
	public bool b_ufoOnce;
	public bool b_playedOnce;
	public double d_dailyReward;
	public int i_completedGames;
	public int i_completedGamesThisVersion;
	public int i_watchedAds;
	public double d_creationTime;
	public bool b_askedRating;
	public double d_askForRatingTime;
	public bool b_ratingLater;

	public int i_surv_rm_stone;
	public int i_surv_rm_building;

	public bool b_pendingTheme;

	public double d_doubleCoin;

	/// <summary>
	/// Four seed/position pairs; Validate treats a seed of 0 as unset, draws a new seed and resets
	/// its position to 0.
	/// </summary>
	public int seed_free;
	public int pos_free;
	public int seed_free_type;
	public int pos_free_type;
	public int seed_AD;
	public int pos_AD;
	public int seed_AD_type;
	public int pos_AD_type;

	/// <summary>
	/// These short JsonProperty names are the keys in the saved JSON; a C# field can be renamed
	/// freely, but changing a string makes existing saves load that field as its default.
	/// </summary>
	[JsonProperty ("iuc")]
	public int i_ufo_clicked;
	[JsonProperty ("icu")]
	public int i_cont_used;
	[JsonProperty ("fgt")]
	public float f_game_time;
	[JsonProperty ("ih")]
	public int i_headstart;
	[JsonProperty ("ihb")]
	public int i_headstart_b;
	[JsonProperty ("ihd")]
	public int i_headstart_dc;
	[JsonProperty ("iiu")]
	public int i_item_used;

	[JsonProperty ("brb1")]
	public bool b_rec_bundle1;
	[JsonProperty ("brb1eh")]
	public bool b_rec_bundle1_else_headstart;
	[JsonProperty ("brb1ed")]
	public bool b_rec_bundle1_else_doublegem;
	[JsonProperty ("brb2")]
	public bool b_rec_bundle2;
	[JsonProperty ("brb3")]
	public bool b_rec_bundle3;
	[JsonProperty ("brfi2")]
	public bool b_rec_freeItemTwoTimes;
	[JsonProperty ("brfi5")]
	public bool b_rec_freeItemFiveTimes;
	[JsonProperty ("brfi2u")]
	public bool b_rec_freeItemTwoTimesUpgrade;

	[JsonProperty ("bb1")]
	public bool b_bundle1;
	[JsonProperty ("bb2")]
	public bool b_bundle2;
	[JsonProperty ("bb3")]
	public bool b_bundle3;
	[JsonProperty ("bhb")]
	public bool b_headstartBuilding;
	[JsonProperty ("bdg")]
	public bool b_doubleGem;
	[JsonProperty ("bfi2")]
	public bool b_freeItemTwoTimes;
	[JsonProperty ("bfi5")]
	public bool b_freeItemFiveTimes;
	[JsonProperty ("bd3")]
	public bool b_tripleDaily;

	[JsonProperty ("drb1e")]
	public double d_rec_bundle1_else;
	[JsonProperty ("drb2b3")]
	public double d_rec_bundle2_bundle3;

	/// <summary>
	/// The later of d_creationTime and the stored value, e.g. creation 1000 with stored 0 gives
	/// 1000, and stored 1500 gives 1500. As a public getter it is written to the JSON but never
	/// read back.
	/// </summary>
	public double d_rec_bundle1_else_real {
		get {
			if (d_creationTime > d_rec_bundle1_else) {
				return d_creationTime;
			} else {
				return d_rec_bundle1_else;
			}
		}
	}

	/// <summary>
	/// Same rule as d_rec_bundle1_else_real, applied to d_rec_bundle2_bundle3.
	/// </summary>
	public double d_rec_bundle2_bundle3_real {
		get {
			if (d_creationTime > d_rec_bundle2_bundle3) {
				return d_creationTime;
			} else {
				return d_rec_bundle2_bundle3;
			}
		}
	}

	[JsonProperty ("bbiap")]
	public bool b_boughtIAP;
	[JsonProperty ("bjbiap")]
	public bool b_justBoughtIAP;

	/// <summary>
	/// Static, so outside the JSON; while true, Save, Write and SaveAndWrite return without doing
	/// anything.
	/// </summary>
	public static bool d_disableSave;

	/// <summary>
	/// Backing value for b_quality; _quality_cached marks that it has already been read from
	/// PlayerPrefs in this object.
	/// </summary>
	private bool _quality;
	private bool _quality_cached;

	/// <summary>
	/// Values for a fresh save; fields present in a loaded JSON replace them.
	/// </summary>
	public int i_coins = 1000;
	public int i_hLevel = 2;
	public List<ThemeData> l_theme = new List<ThemeData>();

	/// <summary>
	/// Linear search of l_theme; a theme with no entry yet reports 2, matching HasSeenBuilding
	/// treating levels up to 2 as already unlocked.
	/// </summary>
	public int GetCurrentHighestLevel(string _theme) {
		for (int i = 0; i < l_theme.Count; i++) {
			if (l_theme[i].s_key == _theme) {
				return l_theme[i].i_hLevel;
			}
		}
		return 2;
	}

	public void SetCurrentHighestLevel(int _i, string _theme) {
		// Creates the theme entry on first use. The value is stored even when lower, but the event
		// fires only for a level above 2 that beats the stored one, e.g. stored 4: passing 5
		// fires, passing 3 overwrites silently.
		ThemeData th = l_theme.Find(__x => __x.s_key == _theme);
		if (th == null) {
			th = new ThemeData();
			th.s_key = _theme;
			l_theme.Add(th);
		}
		bool newHighest = false;
		if (_i > 2 && _i > th.i_hLevel) {
			newHighest = true;
		}
		th.i_hLevel = _i;
		// Serialized before the callback, so listeners run with the new level already in
		// PlayerPrefs.
		Save();
		if (newHighest) {
			Ixnonia.Utils.Callback(OnNewHighestLevel);
		}
	}

	public bool b_notif = true;
	public string s_lang = string.Empty;
	public string s_version = string.Empty;
	public float f_sen = 0.3f;
	public string s_theme = "US";
	public bool b_multiTheme = true;
	public List<string> l_purchasedThemes = new List<string>();

	[JsonProperty ("new")]
	public bool b_new_player_free = true;

	/// <summary>
	/// Holds flags for the theme in s_seenBuildingTheme only.
	/// </summary>
	public static Dictionary<int, bool> d_seenBuilding = new Dictionary<int, bool>();
	private static string s_seenBuildingTheme;

	/// <summary>
	/// Clears the cache whenever a different theme is requested, so one theme's entries are never
	/// read for another.
	/// </summary>
	private static void UseSeenBuildingTheme(string _theme) {
		if (s_seenBuildingTheme != _theme) {
			d_seenBuilding.Clear();
			s_seenBuildingTheme = _theme;
		}
	}

	/// <summary>
	/// Requires PlayerDataController.Instance to be set, which happens first in its Awake;
	/// otherwise this dereference throws.
	/// </summary>
	public static PlayerData Instance {
		get {
			return PlayerDataController.Instance.data;
		}
	}

	/// <summary>
	/// Serializes into PlayerPrefs in memory only; Write or SaveAndWrite flush it to disk.
	/// </summary>
	public static void Save() {
		if (d_disableSave) {
			return;
		}
		PlayerDataController.Instance.Save();
	}

	public static void SaveAndWrite() {
		if (d_disableSave) {
			return;
		}
		PlayerDataController.Instance.Save();
		PlayerDataController.Instance.WriteToDisk();
	}

	public static void Write() {
		if (d_disableSave) {
			return;
		}
		PlayerDataController.Instance.WriteToDisk();
	}

	/// <summary>
	/// Builds a fresh save; Awake stamps d_creationTime afterwards.
	/// </summary>
	public static PlayerData Default() {
		PlayerData data = new PlayerData();
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
			data.f_sen = 0.35f;
		} else {
			data.f_sen = 0.3f;
		}
		data.i_mpLv = 1;
		data.f_mpExp = 30f;
		data.s_version = PlatformSettings.currentPlatform.version;

		// Device model cut to at most 16 characters, e.g. a 20-character model keeps its first 16,
		// a 10-character one stays whole.
		data.s_name = UnityEngine.SystemInfo.deviceModel.Substring(0, UnityEngine.Mathf.Min(16, UnityEngine.SystemInfo.deviceModel.Length));

		// set the default wolverine unlocked, to prevent some cases change default character
		data.UnlockChar(Chars.wolverine);
		// Keeps Validate from unlocking the "US" theme for this new save.
		data.b_pendingTheme = true;
		return data;
	}

	/// <summary>
	/// Checks levels 3 through i_levels. HasSeenBuilding is evaluated before the level bound, so
	/// every level in the range is looked up and cached, but only levels up to the theme's highest
	/// can return true; e.g. highest 4, level 3 seen, level 4 unseen gives true.
	/// </summary>
	public static bool AnyUnseenBuilding(string _theme) {
		for (int i = 3; i <= GameSettings.Instance.i_levels; i++) {
			if (!HasSeenBuilding(i, _theme) && i <= PlayerData.Instance.GetCurrentHighestLevel(_theme)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The cache is keyed by level and holds one theme at a time; it is cleared when another theme
	/// is asked for.
	/// </summary>
	public static bool HasSeenBuilding(int _i, string _theme) {
		// unlocked already
		if (_i <= 2) {
			return true;
		}
		UseSeenBuildingTheme(_theme);

		// all the info is already stored
		if (d_seenBuilding.ContainsKey(_i)) {
			return d_seenBuilding[_i];
		}

		// fetch the data and store it in the static variable
		string addon = "_" + _theme;
		addon = addon.Replace("_US", string.Empty);
		d_seenBuilding[_i] = UnityEngine.PlayerPrefs.HasKey("seen_" + _i + addon);
		return d_seenBuilding[_i];
	}

	public static void SetSeenBuilding(int _i, string _theme) {
		string addon = "_" + _theme;
		addon = addon.Replace("_US", string.Empty);
		// Same key scheme as HasSeenBuilding; it is not flushed to disk here.
		UnityEngine.PlayerPrefs.SetInt("seen_" + _i + addon, 1);
		// The cache switches theme before the entry is stored; in the other order a theme change
		// would clear the entry just written.
		UseSeenBuildingTheme(_theme);
		d_seenBuilding[_i] = true;
		if (PlayerDataController.OnSeenBuilding != null) {
			PlayerDataController.OnSeenBuilding(_i);
		}
	}

	/// <summary>
	/// On first read with no stored choice, picks high quality only with at least 1024 MB graphics
	/// memory, at least 2300 MHz CPU and more than 4 render targets, and stores that. As a public
	/// property it is also written into the JSON, and loading a save runs the setter.
	/// </summary>
	public bool b_quality {
		get {
			if (!_quality_cached) {
				if (!UnityEngine.PlayerPrefs.HasKey("quality")) {
					if (UnityEngine.SystemInfo.graphicsMemorySize >= 1024 && UnityEngine.SystemInfo.processorFrequency >= 2300 && UnityEngine.SystemInfo.supportedRenderTargetCount > 4) {
						UnityEngine.PlayerPrefs.SetInt("quality", 1);
					} else {
						UnityEngine.PlayerPrefs.SetInt("quality", 0);
					}
				}
				_quality = UnityEngine.PlayerPrefs.GetInt("quality", 0) == 1;
				_quality_cached = true;
			}
			return _quality;
		}
		// Stores the choice in PlayerPrefs and fires OnQualityChanged with the new value.
		set {
			UnityEngine.Debug.Log("quality: " + value);
			UnityEngine.PlayerPrefs.SetInt("quality", value ? 1 : 0);
			_quality = value;
			_quality_cached = true;
			if (PlayerDataController.OnQualityChanged != null) {
				PlayerDataController.OnQualityChanged(value);
			}
		}
	}

	/// <summary>
	/// Appends without checking for an existing entry; IsThemeUnlocked only tests membership, so a
	/// repeat changes nothing there.
	/// </summary>
	public void UnlockTheme(string _theme) {
		l_purchasedThemes.Add(_theme);
	}

	public bool IsThemeUnlocked(string _theme) {
		// b_allTheme, set by UnlockBundle3, unlocks every theme.
		return b_allTheme || l_purchasedThemes.Contains(_theme);
	}

	public List<CharData> l_charData = new List<CharData>();
	public List<AdData> l_adCount = new List<AdData>();

	public string s_name = string.Empty;
	public string s_cID = string.Empty;
	public string s_csID = string.Empty;

	public int i_mpCoins;

	public int i_mpLv = 1;
	public float f_mpExp;
	public double d_firstWin;

	// preload campaign
	public List<int> l_mergedBuildings = new List<int>(17);

	public List<SaleData> l_globalSales = new List<SaleData>();
	public List<SaleData> l_sales = new List<SaleData>();

	public string s_hash;

	/// <summary>
	/// True while below the max MP level and experience has reached the threshold for the current
	/// level.
	/// </summary>
	public bool CanLvlUp() {
		return i_mpLv < GameSettings.Instance.GetMaxMPLvl() && f_mpExp >= GameSettings.Instance.GetMPExpForLvlUp(i_mpLv);
	}

	public void LvlUp() {
		if (i_mpLv >= GameSettings.Instance.GetMaxMPLvl()) {
			UnityEngine.Debug.LogError("Already at max lvl");
			return;
		}
		i_mpLv++;
		// Experience restarts at 0; AddExp's clamp means nothing beyond the threshold was kept
		// anyway.
		f_mpExp = 0f;

		if (PlayerDataController.OnMPLvlUp != null) {
			PlayerDataController.OnMPLvlUp(i_mpLv);
		}
	}

	public void AddExp(float _e) {
		f_mpExp += _e;
		// Clamped to 0..threshold for the current level, e.g. threshold 100, experience 90, adding
		// 30 gives 100 and the excess is lost.
		f_mpExp = UnityEngine.Mathf.Clamp(f_mpExp, 0, GameSettings.Instance.GetMPExpForLvlUp(i_mpLv));
	}

	/// <summary>
	/// Also used on a character already present: resets it to level 1 with zero experience and full
	/// energy.
	/// </summary>
	public void UnlockChar(string _ID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		if (cd == null) {
			cd = new CharData();
			cd.ID = _ID;
			l_charData.Add(cd);
		}

		cd.b_locked = false;
		cd.i_lvl = 1;
		cd.f_exp = 0;
		cd.i_energyLeft = GameSettings.Instance.GetMaxCharEnergy();
		cd.d_energyRefresh = -1; // no refresh needed
		cd.b_readyEnergyFullNotified = false;
		// Default skin ID: every 'c' becomes 's', then "_1" is added, e.g. ID "c3" gives "s3_1".
		// Appended each time this runs.
		cd.l_csIDs.Add(_ID.Replace('c', 's') + "_1");
	}

	public void UnlockCharSkin(string _ID, string _sID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		// Needs an entry in l_charData, locked or not.
		if (cd == null) {
			UnityEngine.Debug.LogError("Cannot unlock skin before owning char");
			return;
		}
		cd.l_csIDs.Add(_sID);
	}

	/// <summary>
	/// False for an unknown character, at max level, or with experience below the threshold for its
	/// current level.
	/// </summary>
	public bool CanLvlUpChar(string _ID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		if (cd == null) {
			UnityEngine.Debug.LogError("Cannot lvl up char before owning char");
			return false;
		}
		if (cd.i_lvl >= GameSettings.Instance.GetCharMaxLvl()) {
			return false;
		}
		if (cd.f_exp < GameSettings.Instance.GetCharExpForLvlUp(_ID, cd.i_lvl)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Does not test experience; CanLvlUpChar holds that check.
	/// </summary>
	public void LvlUpChar(string _ID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		if (cd == null) {
			UnityEngine.Debug.LogError("Cannot lvl up char before owning char");
			return;
		}

		if (cd.i_lvl >= GameSettings.Instance.GetCharMaxLvl()) {
			UnityEngine.Debug.LogError("Char already at max lvl");
			return;
		}
		cd.i_lvl++;
		cd.f_exp = 0f;
	}

	/// <summary>
	/// Refills each owned character through the per-ID overload, which looks the entry up again.
	/// </summary>
	public void FullyRefillCharEnergy() {
		for (int i = 0; i < l_charData.Count; i++) {
			FullyRefillCharEnergy(l_charData[i].ID);
		}
	}

	public void FullyRefillCharEnergy(string _ID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		if (cd == null) {
			UnityEngine.Debug.LogError("Cannot lvl up char before owning char");
			return;
		}
		cd.d_energyRefresh = -1; // no refresh needed
		cd.b_readyEnergyFullNotified = false;
		cd.i_energyLeft = GameSettings.Instance.GetMaxCharEnergy();
	}

	public bool IsCharLocked(string _ID) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		// A character with no entry counts as locked.
		return cd == null || cd.b_locked;
	}

	public bool IsCharSkinLocked(string _ID, string _sID) {
		// The skin GameUtils.DefaultSkin gives for the character is never locked, even without an
		// entry.
		if (GameUtils.DefaultSkin(_ID) == _sID) {
			return false;
		}
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		return cd == null || !cd.l_csIDs.Contains(_sID);
	}

	public CharData GetCharData(string _ID) {
		return l_charData.Find(__c=>__c.ID == _ID);
	}

	public void AddCharExp(string _ID, float _e) {
		CharData cd = l_charData.Find(__c=>__c.ID == _ID);
		if (cd == null) {
			UnityEngine.Debug.LogError("Cannot lvl up char before owning char");
			return;
		}
		// OnCharReadyLvlUp fires only when this gain moves experience from below the threshold to
		// exactly it after clamping, e.g. threshold 50: 40 plus 20 clamps to 50 and fires, a
		// further gain from 50 does not. Negative gains clamp at 0.
		float beforeExp = cd.f_exp;
		cd.f_exp += _e;
		cd.f_exp = UnityEngine.Mathf.Clamp(cd.f_exp, 0, GameSettings.Instance.GetCharExpForLvlUp(_ID, cd.i_lvl));
		if (cd.f_exp == GameSettings.Instance.GetCharExpForLvlUp(_ID, cd.i_lvl) && beforeExp < GameSettings.Instance.GetCharExpForLvlUp(_ID, cd.i_lvl)) {
			if (PlayerDataController.OnCharReadyLvlUp != null) {
				PlayerDataController.OnCharReadyLvlUp(_ID, cd.i_lvl);
			}
		}
	}

	public void AddMPCoins(int _i) {
		i_mpCoins += _i;
	}

	public void FinishSurvAd(string _ID, ResultData _data) {
		// Ad-reward experience goes to the character, ad-reward coins to MP coins.
		AddCharExp(_ID, _data.f_charExp_gain_ad);
		AddMPCoins(_data.i_coin_gain_ad);
	}

	public int GetCurrentAdCount(string _ID) {
		AdData ad = l_adCount.Find(__x=>__x.s_ID == _ID);
		// Unknown IDs count 0.
		if (ad == null) {
			return 0;
		}
		return ad.i_count;
	}

	/// <summary>
	/// Creates the entry if missing; the count is replaced, not added to.
	/// </summary>
	public void UpdateAdCount(string _ID, int _count) {
		AdData ad = l_adCount.Find(__x=>__x.s_ID == _ID);
		if (ad == null) {
			ad = new AdData();
			ad.s_ID = _ID;
			ad.i_count = 0;
			l_adCount.Add(ad);
		}
		ad.i_count = _count;
	}

	/// <summary>
	/// Run after every load in Awake to repair and normalize the save.
	/// </summary>
	public void Validate() {
		// A locked or missing wolverine marks the save as broken: MP progress and name are reset
		// and the character unlocked again.
		if (IsCharLocked(Chars.wolverine)) {
			// something wrong, wolverine should be unlocked from the start
			i_mpLv = 1;
			f_mpExp = 0;
			s_name = UnityEngine.SystemInfo.deviceModel.Substring(0, UnityEngine.Mathf.Min(16, UnityEngine.SystemInfo.deviceModel.Length));
			UnlockChar(Chars.wolverine);
		}

		// unlock default skin
		if (IsCharSkinLocked(Chars.wolverine, "s1_1")) {
			UnlockCharSkin(Chars.wolverine, "s1_1");
		}

		// An empty list, including the capacity-17 field initializer that has count 0, becomes 17
		// zeros for AddMerged to increment.
		if (l_mergedBuildings.Count == 0) {
			l_mergedBuildings = new List<int>();
			for (int i = 0; i < 17; i++) {
				l_mergedBuildings.Add(0);
			}
		}

		// Sales are dropped on every load, so only ones added this session remain.
		l_sales.Clear();
		l_globalSales.Clear();

		// default theme
		if (!b_pendingTheme && l_purchasedThemes.Count == 0) {
			UnlockTheme("US");
		}

		// Integer Random.Range excludes the max, so new seeds fall in 1..255 and are never 0
		// again.
		if (seed_free == 0) {
			seed_free = UnityEngine.Random.Range(1, 256);
			pos_free = 0;
		}
		if (seed_AD == 0) {
			seed_AD = UnityEngine.Random.Range(1, 256);
			pos_AD = 0;
		}

		if (seed_free_type == 0) {
			seed_free_type = UnityEngine.Random.Range(1, 256);
			pos_free_type = 0;
		}
		if (seed_AD_type == 0) {
			seed_AD_type = UnityEngine.Random.Range(1, 256);
			pos_AD_type = 0;
		}
	}

	/// <summary>
	/// Replaces any sale with the same ID, keeping one entry per ID.
	/// </summary>
	public void AddGlobalSaleData(SaleData _s) {
		l_globalSales.RemoveAll(__v=>__v.ID == _s.ID);
		l_globalSales.Add(_s);
	}

	public void AddSaleData(SaleData _s) {
		l_sales.RemoveAll(__v=>__v.ID == _s.ID);
		l_sales.Add(_s);
	}

	public void AddMerged(int _lvl) {
		// Pads with zeros up to index _lvl, e.g. count 17 and _lvl 19 adds indices 17, 18 and 19,
		// then increments.
		for (int i = 0; i <= _lvl; i++) {
			if (l_mergedBuildings.Count <= i) {
				l_mergedBuildings.Add(0);
			}
		}
		l_mergedBuildings[_lvl]++;
	}

	public void ClearMerged() {
		// Zeroes counts but keeps the list length.
		for (int i = 0; i < l_mergedBuildings.Count; i++) {
			l_mergedBuildings[i] = 0;
		}
	}

	/// <summary>
	/// These write to PlayerData.Instance, not this object. Each higher bundle sets every flag of
	/// the lower ones; bundle 2 adds five free items and bundle 3 also unlocks all themes.
	/// </summary>
	public void UnlockBundle1() {
		Instance.b_headstartBuilding = true;
		Instance.b_doubleGem = true;
		Instance.b_tripleDaily = true;
		Instance.b_bundle1 = true;
	}
	public void UnlockBundle2() {
		Instance.b_freeItemFiveTimes = true;
		Instance.b_headstartBuilding = true;
		Instance.b_doubleGem = true;
		Instance.b_tripleDaily = true;
		Instance.b_bundle1 = true;
		Instance.b_bundle2 = true;
	}
	public void UnlockBundle3() {
		Instance.b_freeItemFiveTimes = true;
		Instance.b_headstartBuilding = true;
		Instance.b_doubleGem = true;
		Instance.b_tripleDaily = true;
		Instance.b_allTheme = true;
		Instance.b_bundle1 = true;
		Instance.b_bundle2 = true;
		Instance.b_bundle3 = true;
	}
}
