/*
 * Serializable settings holder for rewards, prices, intervals and prompt thresholds, plus a nested
 * GameConfig_v1040 block. Fields with initializers take those values in a newly constructed
 * instance; the other fields keep their type defaults until they are set.
 */
using System;
using System.Collections.Generic;





[System.Serializable]
public class GameConfig
{
	public List<int>				i_ufoReward;
	public List<int>				i_ufoMultiplier;
	public Range_Float				f_ufoInterval;
	public int						i_cost_rewind;
	public int						i_cost_remove;
	public int						i_cost_remove2;
	public int						i_cost_upgrade;

	public int						i_adsReward;
	public float					f_adsInterval;

	/// <summary>
	/// A separate block with its own values for many of the same settings names.
	/// </summary>
	public GameConfig_v1040 		v1040;

	public int i_gamesAskRating = 10;
	public int i_adsAskRating = 5;
	public List<SaleData> 			l_sales = new List<SaleData>();


	/// <summary>
	/// Minimum multiplayer versions are stored as plain strings, and any comparison happens
	/// wherever they are read.
	/// </summary>
	public string					s_mp_min_ver_Android = "2.1.0";
	public string					s_mp_min_ver_iOS = "2.1.0";

	public int						i_cost_theme = 500000;

	public int						i_headstart_dc_min = 10;

	public int						i_ufo_free = 10;
	public int						i_cont_free = 3;
	public float					f_ad_free_min = 10f;

	public int						i_rec_headstartBuilding = 10;
	public int						i_rec_doubleGem = 10;
	public int						i_rec_freeItemTwoTimes = 20;
	public int						i_rec_freeItemFiveTimes = 30;
	public int						i_rec_freeItemTwoTimesUpgrade = 50;
	public int						i_rec_bundle1 = 10;
	public int						i_rec_bundle2_day = 3;
	public int						i_rec_bundle3_day = 5;
}

[System.Serializable]
public class GameConfig_v1040
{
	public int 						i_ufoReward_noADs;
	public List<int>				i_ufoReward;
	public float					f_ufoInterval_first;
	public Range_Float				f_ufoInterval;
	public int 						i_cost_rewind;
	public int 						i_cost_remove;
	public int 						i_cost_remove2;
	public int 						i_cost_upgrade;
	public int i_adsReward;
	public float f_adsInterval;
	public int i_gamesAskRating = 10;
	public int i_adsAskRating = 5;

	public float					f_ufoIAPChance = 0.1f;
	public float					f_ufoGemADChance = 0.4f;
	public float					f_ufoGemChance = 0.5f;


	public float					f_autofill_AI_max = 3f;
	public float					f_autofill_AI_min = 1f;
}
