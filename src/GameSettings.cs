using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tuning data and the rules read from it: board levels, scores and gems per merge,
/// power and theme costs, rewards, animation times, the UFO, the multiplayer levels and
/// characters. The values that GameConfig defines are kept in <see cref="config"/> and read from
/// there.
/// </summary>
public class GameSettings
{
	static GameSettings s_instance;
	public static GameSettings Instance { get { return s_instance ?? (s_instance = new GameSettings()); } }

	/// <summary>The themes that can be played; any other theme shows as coming soon.</summary>
	public static List<string> themes = new List<string>() { "US", "RU", "UK" };

	public GameConfig config = new GameConfig() {
		v1040 = new GameConfig_v1040() {
			i_cost_rewind = 100,
			i_cost_remove = 50,
			i_cost_remove2 = 200,
			i_cost_upgrade = 300,
			i_adsReward = 500,
			i_ufoReward_noADs = 50,
			i_ufoReward = new List<int>() { 100, 200, 300 },
			f_ufoInterval_first = 30f,
			f_ufoInterval = new Range_Float() { from = 60f, to = 120f },
		},
	};

	#region board

	/// <summary>Building levels of a theme; merges past the top level keep going (see l_scores, l_coins).</summary>
	public int i_levels = 16;

	/// <summary>Score of a merge into each level (index = level, 0..i_levels).</summary>
	public List<int> l_scores = new List<int>() { 0, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536 };
	public int i_maxLvlScore = 65536;
	public int i_maxLvlScoreInc = 65536;

	/// <summary>Gems of a merge into each level (index = level, 0..i_levels).</summary>
	public List<int> l_coins = new List<int>() { 0, 0, 0, 1, 2, 4, 8, 15, 25, 40, 60, 100, 150, 250, 400, 600, 1000 };
	public int i_maxLvlCoins = 1000;
	public int i_maxLvlCoinsInc = 500;

	/// <summary>Chance that a new tile is level 2 instead of level 1.</summary>
	public float f_genLvl2Chance = 0.1f;

	/// <summary>Widget depths reserved for each logical depth step of a tile.</summary>
	public int i_indicePerLogicalDepth = 10;

	/// <summary>Seconds a move, an undo and a shuffle hold the board.</summary>
	public float f_totalAnimationTime = 0.15f;
	public float f_totalAnimationTime_reverse = 0.3f;
	public float f_totalAnimationTime_shuffle = 0.6f;

	public int GetCoins(int _lvl) {
		if (_lvl <= 0)
			return 0;
		if (_lvl <= i_levels)
			return l_coins[_lvl];
		return i_maxLvlCoins + (_lvl - i_levels) * i_maxLvlCoinsInc;
	}

	#endregion

	#region costs and rewards

	public int i_cost_rewind { get { return config.v1040.i_cost_rewind; } }
	public int i_cost_remove { get { return config.v1040.i_cost_remove; } }
	public int i_cost_remove2 { get { return config.v1040.i_cost_remove2; } }
	public int i_cost_upgrade { get { return config.v1040.i_cost_upgrade; } }
	public int i_cost_shuffle = 100;
	public int i_cost_theme { get { return config.i_cost_theme; } }

	public int i_adsReward { get { return config.v1040.i_adsReward; } set { config.v1040.i_adsReward = value; } }
	public int i_dailyReward = 300;
	public int i_headstart_dc_min { get { return config.i_headstart_dc_min; } }

	/// <summary>The first continues of a player are free (no ad).</summary>
	public bool FreeContinue() {
		return PlayerData.Instance.i_cont_used < config.i_cont_free;
	}

	/// <summary>
	/// The first UFOs of a player are free (shown as a tutorial, no ad). _clickCounted: the current
	/// click is already in i_ufo_clicked.
	/// </summary>
	public bool FreeUFO(bool _clickCounted = false) {
		return PlayerData.Instance.i_ufo_clicked - (_clickCounted ? 1 : 0) < config.i_ufo_free;
	}

	#endregion

	#region UFO

	public float f_ufoInterval_first { get { return config.v1040.f_ufoInterval_first; } }
	public Range_Float range_ufoInterval { get { return config.v1040.f_ufoInterval; } }
	public float f_ufoIAPChance { get { return config.v1040.f_ufoIAPChance; } }
	public float f_ufoGemADChance { get { return config.v1040.f_ufoGemADChance; } }
	public int i_ufoGemReward_first = 200;
	public int i_ufoGemReward_noAds { get { return config.v1040.i_ufoReward_noADs; } }
	public int[] i_ufoADsReward { get { return config.v1040.i_ufoReward.ToArray(); } }

	/// <summary>The discounted packs a UFO may offer, with the full-price pack of each.</summary>
	public List<string> l_ufoIAPID = new List<string>() { "ufoCoinPack1", "ufoCoinPack2", "ufoCoinPack3" };
	public List<string> l_ufoIAPID_original = new List<string>() { "coinPack1", "coinPack2", "coinPack3" };

	#endregion

	#region multiplayer

	public string s_mp_min_ver_Android { get { return config.s_mp_min_ver_Android; } }
	public string s_mp_min_ver_iOS { get { return config.s_mp_min_ver_iOS; } }

	/// <summary>Seconds the computer players wait before filling a free seat.</summary>
	public float f_autofill_ai_min { get { return config.v1040.f_autofill_AI_min; } }
	public float f_autofill_ai_max { get { return config.v1040.f_autofill_AI_max; } }

	/// <summary>Colours of players 1 to 4.</summary>
	public List<Color> l_playerColors = new List<Color>() {
		new Color(0.91f, 0.26f, 0.24f),
		new Color(0.22f, 0.52f, 0.95f),
		new Color(0.30f, 0.78f, 0.33f),
		new Color(0.98f, 0.78f, 0.18f),
	};

	public int i_maxMPLvl = 20;
	public int i_charMaxLvl = 5;
	public int i_maxCharEnergy = 5;
	public float f_charEnergyRefreshTime = 300f;

	/// <summary>Rewards by place 1 to 4: player experience, character experience and MP coins.</summary>
	public List<float> l_rewardExp = new List<float>() { 60f, 40f, 25f, 10f };
	public List<float> l_rewardCharExp = new List<float>() { 40f, 30f, 20f, 10f };
	public List<int> l_rewardMPCoins = new List<int>() { 100, 60, 40, 20 };

	/// <summary>Bonus of each player level above 1, as a fraction of the base reward.</summary>
	public float f_mpCoinMultiplierPerLvl = 0.05f;
	public float f_mpCharExpMultiplierPerLvl = 0.05f;

	/// <summary>The first win of the day adds these.</summary>
	public float f_mpCharExp_FW = 50f;
	public int i_mpCoin_FW = 100;

	/// <summary>Each character, with the theme of the game it belongs to.</summary>
	Dictionary<string, string> d_charTheme = new Dictionary<string, string>() {
		{ Chars.wolverine, "US" }, { Chars.flash, "US" }, { Chars.catwoman, "US" }, { Chars.joker, "US" },
		{ Chars.gagarin, "RU" }, { Chars.dmitri, "RU" }, { Chars.catherine, "RU" }, { Chars.peter, "RU" },
	};

	public int GetMaxMPLvl() { return i_maxMPLvl; }

	public float GetMPExpForLvlUp(int _lvl) { return 100f + 50f * (_lvl - 1); }

	public float GetMPCoinMultiplier(int _lvl) { return f_mpCoinMultiplierPerLvl * (_lvl - 1); }

	public float GetMPCharExpMultiplier(int _lvl) { return f_mpCharExpMultiplierPerLvl * (_lvl - 1); }

	public float GetMPCharExp_FW(int _lvl) { return f_mpCharExp_FW; }

	public int GetMPCoin_FW(int _lvl) { return i_mpCoin_FW; }

	public float GetRewardExp(int _place) { return _place >= 1 && _place <= l_rewardExp.Count ? l_rewardExp[_place - 1] : 0f; }

	public float GetRewardCharExp(int _place) { return _place >= 1 && _place <= l_rewardCharExp.Count ? l_rewardCharExp[_place - 1] : 0f; }

	public int GetRewardMPCoins(int _place) { return _place >= 1 && _place <= l_rewardMPCoins.Count ? l_rewardMPCoins[_place - 1] : 0; }

	public int GetCharMaxLvl() { return i_charMaxLvl; }

	public float GetCharExpForLvlUp(string _cID, int _lvl) { return 100f * Mathf.Clamp(_lvl, 1, i_charMaxLvl); }

	public int GetMaxCharEnergy() { return i_maxCharEnergy; }

	/// <summary>Seconds for one energy point to come back.</summary>
	public float GetCharEnergyRefreshTime() { return f_charEnergyRefreshTime; }

	/// <summary>The character's skins, default first: "s1_1", "s1_2", "s1_3" for "c1".</summary>
	public List<string> GetCharSkinList(string _cID) {
		List<string> _l = new List<string>();
		for (int i = 1; i <= 3; i++)
			_l.Add(_cID.Replace('c', 's') + "_" + i);
		return _l;
	}

	public string GetThemeFromCharID(string _cID) {
		string _theme;
		return _cID != null && d_charTheme.TryGetValue(_cID, out _theme) ? _theme : "US";
	}

	public string GetGameIDOfChar(string _cID) {
		switch (GetThemeFromCharID(_cID)) {
		case "RU": return Games.RU;
		case "UK": return Games.UK;
		default: return Games.US;
		}
	}

	public List<string> CharIDListByGameID(string _gameID) {
		List<string> _l = new List<string>();
		foreach (string _cID in d_charTheme.Keys) {
			if (GetGameIDOfChar(_cID) == _gameID)
				_l.Add(_cID);
		}
		return _l;
	}

	/// <summary>A character of another game is played in that game only.</summary>
	public bool IsCharLockedByGameID(string _cID, string _gameID) {
		return GetGameIDOfChar(_cID) != _gameID;
	}

	#endregion
}
