/*
 * Holds tuning values and toggles as a lazily created singleton, persisted as JSON in PlayerPrefs
 * under the "DebugSettings" key. The first Instance read loads the saved copy or builds Default(),
 * and Save writes the current instance back. DebugOptions beside it holds static switches kept in
 * memory only.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

[System.Serializable]
public class DebugSettings
{
    private static DebugSettings _Instance;

    [System.Serializable]
    public class _Color
    {
        public float r;
        public float g;
        public float b;

        public static implicit operator _Color(Color _c)
        {
            return new _Color() { r = _c.r, g = _c.g, b = _c.b };
        }
        public Color ToColor()
        {
            return new Color(r, g, b);
        }
    }


    public float f_dayNightUI;
    public bool b_alwaysContinue;

    public bool b_alwaysAskRating;
    public bool b_alwasyAskRating_later;
    
    /// <summary>
    /// Field initialisers also run for a freshly deserialised object, so a key missing from saved
    /// JSON keeps the value written here, not the one from Default().
    /// </summary>
    public float sensitivity_cm = 0.3f;
    public float sensitivity_remove_cm = 0.2f;

    public List<_Color> tints;
    public float f_dayNightCycle = 120.0f;

    public int i_fps_active = 60;
    public int i_fps_inactive = 30;

    public bool b_shakeWhenWrong = true;
    public bool b_sky = false;
    public bool b_srv_dryRun;

    public float i_textureDownscale = 1.0f;
    public float f_resDownscale = 1.0f;

    public float f_bloomThreshold = 0.5f;
    public float f_bloomIntensity = 1.0f;
    public float f_bloomSize = 4.5f;
    public int i_bloomIteration = 2;

    public int i_maxAI = 3;
    public float f_AIResponseTime = 0.4f;

    public int i_AI_1 = -1;
    public int i_AI_2 = -1;
    public int i_AI_0 = -1;

    public float f_sky = 0.0f;


    [Space(20)]
    public float f_surv_drop_start = 60.0f;
    public float f_surv_drop_freq_per_min = 6.0f;
    public float f_surv_drop_freq_inc_per_min = 6.0f;
    public int i_surv_stone2dia_lvl = 20;
    public int i_surv_stone_init_lvl = 5;
    public float f_surv_direction_duration = 30.0f;

    [Space(20)]
    public int i_surv_building2stone_lvl = 7;
    public int i_surv_building2stone_reduce_lvl = 3;

    [Space(20)]
    public float f_surv_bomb_interval = 30.0f;
    public int i_surv_bomb_pass_swipes = 10;

    [Space(20)]
    public float f_surv_pass_duration = 2.0f;

    [Space(20)]
    public int i_surv_flh_charge_total = 30;
    public float f_surv_flh_slow_mult = 5.0f;
    public float f_surv_flh_slow_time = 10.0f;
    public float f_surv_flh_rev_time = 3.0f;

    [Space(20)]
    public int i_surv_cwm_charge_total = 10;

    [Space(20)]
    public float f_surv_idle2building = 3.0f;
    public int i_surv_idle2building_count = 1;

    [Space(20)]
    public bool b_showMergedBuildings = true;
    public static DebugSettings Instance {
        get {
			// Loads on first access only; later reads return the same object.
			if (_Instance == null)
            {
                LoadDebugSettings();
            }

			return _Instance;
        }
    }

    private static void LoadDebugSettings()
    {
        if (PlayerPrefs.HasKey("DebugSettings"))
        {
            string s = PlayerPrefs.GetString("DebugSettings");
            _Instance = JsonConvert.DeserializeObject<DebugSettings>(s);

            // The frame rates are reset to 60 and 30 after every load, so saved values for them
            // never take effect.
            _Instance.i_fps_active = 60;
            _Instance.i_fps_inactive = 30;
        }
        else
        {
            _Instance = Default();
        }

        // Sky is switched off on every load, saved or default. _Instance is already set here, so
        // the getter returns it without reloading.
        Instance.b_sky = false;
    }

    public static void Save()
    {
		// Writes nothing before the first Instance access.
		if (_Instance != null) {
			PlayerPrefs.SetString ("DebugSettings", JsonConvert.SerializeObject (_Instance));
		}
    }

    /// <summary>
    /// Overrides only the touch sensitivity and bloom values; every other field keeps its
    /// initialiser. For example, sensitivity_cm becomes 0.4 instead of 0.3.
    /// </summary>
    public static DebugSettings Default()
    {
        return new DebugSettings()
        {
            sensitivity_cm = 0.4f,
            sensitivity_remove_cm = 0.35f,

            f_bloomSize = 7.0f,
            f_bloomThreshold = 0.28f,
            f_bloomIntensity = 0.5f,
            i_bloomIteration = 1
        };
    }
}

public static class DebugOptions
{
    public static bool b_mpMirror;
    public static int i_mpMirror;
    public static bool b_mpLog;

    public static bool b_stressTest;
    public static bool b_stressTestAlwaysRetry;
    public static float f_stressTestInputInterval;
}
