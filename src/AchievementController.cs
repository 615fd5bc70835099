/*
 * Tracks achievement progress, stores it encrypted in PlayerPrefs and pays coin rewards.
 * Requirement and reward profiles live in d_profiles: Init fills them with local defaults, and
 * UpdateProfiles can override them. Per-key progress lives in data as a list of Item records.
 * Local achievements advance through Add, driven by the game events subscribed in addListeners,
 * while keys in l_remoteAchievements are set to absolute values through UpdateProgress. Every
 * change ends in CacheAchievements, which keeps b_available true while any stored item has reached
 * its requirement.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

using Newtonsoft;
using Newtonsoft.Json;


public class AchievementController : MonoBehaviour
{
    #region keys
    // need to be ordered in terms of scene unlocking
    public static string s_lvl_3 = "a_s1";
    public static string s_lvl_4 = "a_s2";
    public static string s_lvl_5 = "a_s3";
    public static string s_lvl_6 = "a_s4";
    public static string s_lvl_7 = "a_s5";
    public static string s_lvl_8 = "a_s6";
    public static string s_lvl_9 = "a_s7";
    public static string s_lvl_10 = "a_s8";
    public static string s_lvl_11 = "a_s9";
    public static string s_lvl_12 = "a_s10";
    public static string s_lvl_13 = "a_s11";
    public static string s_lvl_14 = "a_s12";
    public static string s_lvl_15 = "a_s13";
    public static string s_lvl_16 = "a_s14";
    public static string s_ufo = "a_s15";
    public static string s_cont = "a_s16";
    public static string s_item = "a_s17";

    public static string s_mp_win = "a1";
    public static string s_mp_game = "a2";
    public static string s_mp_refill = "a3";

    public static string s_mp_ad = "a4";

    public static string s_ad_10 = "a5";
    public static string s_ad_100 = "a6";
    public static string s_ad_1000 = "a7";

    /// <summary>
    /// Holds all 24 keys once each, level keys first, then the other single-player keys, then the
    /// remote ones.
    /// </summary>
    public static string[] l_order = new string[] { s_lvl_3, s_lvl_4, s_lvl_5, s_lvl_6, s_lvl_7, s_lvl_8, s_lvl_9, s_lvl_10, s_lvl_11, s_lvl_12, s_lvl_13, s_lvl_14, s_lvl_15, s_lvl_16,
        s_ufo, s_cont, s_item, s_mp_win, s_mp_game, s_mp_refill, s_mp_ad, s_ad_10, s_ad_100, s_ad_1000};

    /// <summary>
    /// Add refuses these keys, so their values change only through UpdateProgress.
    /// </summary>
    public static List<string> l_remoteAchievements = new List<string> { s_mp_win, s_mp_refill, s_mp_game, s_mp_ad, s_ad_10, s_ad_100, s_ad_1000 };
    /// <summary>
    /// Indexed by merge target level minus one; entries 0 and 1 are empty because OnMove only looks
    /// up targets above level 2. A merge into level 3 reads index 2, s_lvl_3, and any level from 16
    /// upward reads index 15, s_lvl_16.
    /// </summary>
    public static string[] l_merge = new string[] { string.Empty, string.Empty, s_lvl_3, s_lvl_4, s_lvl_5, s_lvl_6, s_lvl_7, s_lvl_8, s_lvl_9, s_lvl_10, s_lvl_11, s_lvl_12, s_lvl_13, s_lvl_14, s_lvl_15, s_lvl_16 };
    #endregion

    #region data
    [Serializable]
    public class Item
    {
        /// <summary>
        /// The one-letter JSON names are the stored format; changing them would leave the values in
        /// existing saves unread.
        /// </summary>
        [JsonProperty("k")]
        public string key;
        [JsonProperty("i")]
        public int i_current;

        [JsonProperty("b")]
        public bool b_completed;
    }

    [Serializable]
    public class Data
    {
        [JsonProperty("l")]
        public List<Item> l_items = new List<Item>();

        /// <summary>
        /// Linear search that returns the first item with the key, or null when none matches.
        /// </summary>
        public Item Find(string _s)
        {
            for (int i = 0; i < l_items.Count; ++i)
            {
                if (l_items[i].key == _s)
                {
                    return l_items[i];
                }
            }

            return null;
        }
    }
    #endregion

    public static AchievementController Instance { get; private set; }

    public static System.Action<string> OnCompletedAchievement;

    /// <summary>
    /// Replaced as a whole by Load; it stays null until Init calls Load.
    /// </summary>
    public Data data;

    public Dictionary<string, AchievementProfile> d_profiles = new Dictionary<string, AchievementProfile>();

    public bool b_available;

    public static string s_key = "ach";
    /*** PUBLIC ***/
    public void Init ()
    {
        // Registers 17 local profiles. Dictionary.Add throws on a duplicate key, so Init must run
        // only once per instance. Remote keys get no profile here and depend on UpdateProfiles.
        d_profiles.Add(s_lvl_3, new AchievementProfile { s_key = s_lvl_3, i_req = 100, i_coin = 20 });
        d_profiles.Add(s_lvl_4, new AchievementProfile { s_key = s_lvl_4, i_req = 100, i_coin = 30 });
        d_profiles.Add(s_lvl_5, new AchievementProfile { s_key = s_lvl_5, i_req = 100, i_coin = 40 });
        d_profiles.Add(s_lvl_6, new AchievementProfile { s_key = s_lvl_6, i_req = 100, i_coin = 50 });
        d_profiles.Add(s_lvl_7, new AchievementProfile { s_key = s_lvl_7, i_req = 100, i_coin = 60 });
        d_profiles.Add(s_lvl_8, new AchievementProfile { s_key = s_lvl_8, i_req = 100, i_coin = 70 });
        d_profiles.Add(s_lvl_9, new AchievementProfile { s_key = s_lvl_9, i_req = 25, i_coin = 80 });
        d_profiles.Add(s_lvl_10, new AchievementProfile { s_key = s_lvl_10, i_req = 25, i_coin = 90 });
        d_profiles.Add(s_lvl_11, new AchievementProfile { s_key = s_lvl_11, i_req = 25, i_coin = 100 });
        d_profiles.Add(s_lvl_12, new AchievementProfile { s_key = s_lvl_12, i_req = 5, i_coin = 200 });
        d_profiles.Add(s_lvl_13, new AchievementProfile { s_key = s_lvl_13, i_req = 5, i_coin = 400 });
        d_profiles.Add(s_lvl_14, new AchievementProfile { s_key = s_lvl_14, i_req = 2, i_coin = 800 });
        d_profiles.Add(s_lvl_15, new AchievementProfile { s_key = s_lvl_15, i_req = 2, i_coin = 1200 });
        d_profiles.Add(s_lvl_16, new AchievementProfile { s_key = s_lvl_16, i_req = 1, i_coin = 2000 });
        d_profiles.Add(s_ufo, new AchievementProfile { s_key = s_ufo, i_req = 25, i_coin = 500 });
        d_profiles.Add(s_cont, new AchievementProfile { s_key = s_cont, i_req = 10, i_coin = 500 });
        d_profiles.Add(s_item, new AchievementProfile { s_key = s_item, i_req = 10, i_coin = 500 });

        Load();
    }

    public void UpdateProfiles(List<AchievementProfile> _l)
    {
        for (int i = 0; i < _l.Count; ++i)
        {
            // Indexer assignment adds new keys and replaces existing ones, so incoming profiles
            // override the local defaults.
            d_profiles[_l[i].s_key] = _l[i];
        }

        CacheAchievements();
    }

    public void Load ()
    {
        if (PlayerPrefs.HasKey(s_key))
        {
            // The stored value is the encrypted JSON of Data, in the same format that Save writes.
            string _encrypted = SimpleEncryption.DecryptString(PlayerPrefs.GetString(s_key));
            data =  JsonConvert.DeserializeObject<Data>(_encrypted);
        }
        else
        {
            // With no saved key, progress starts as an empty record rather than null.
            data = new Data();
        }
    }

    public void Save ()
    {
        string _s = JsonConvert.SerializeObject(data);
        string _encrypted = SimpleEncryption.EncryptString(_s);
        PlayerPrefs.SetString(s_key, _encrypted);
    }

    public int GetCurrent (string _key)
    {
        Item _item = data.Find(_key);
        if (_item == null)
        {
            return 0;
        }
        return _item.i_current;
    }

    public int GetTotal(string _key)
    {
        if (!d_profiles.ContainsKey(_key))
        {
            // Unknown keys count as needing 1, which becomes the cap UpdateProgress applies to
            // them.
            return 1;
        }
        return d_profiles[_key].i_req;
    }

    public AchievementProfile GetProfile (string _key)
    {
        if (!d_profiles.ContainsKey(_key))
        {
            return null;
        }

        return d_profiles[_key];
    }

    public Item GetProgress (string _key)
    {
        Item _item = data.Find(_key);
        return _item;
    }

    public void Add (string _key, int _count = 1, bool _save = true)
    {
        if (l_remoteAchievements.Contains(_key))
        {
            Debug.LogError("Cannot use add on remote achievements: " + _key);
            return;
        }
        
        Item _item = data.Find(_key);
        AchievementProfile _profile = GetProfile(_key);

        // Keys without a profile are ignored, and no item is created for them.
        if (_profile == null)
        {
            return;
        }

        if (_item == null)
        {
            _item = new Item { key = _key };
            data.l_items.Add(_item);
        }

        // Once the requirement is reached, later calls change nothing and do not save. With a
        // requirement of 5 and a count of 4, adding 3 gives 7, which is clamped to 5, marked
        // completed and announced.
        if (_item.i_current < _profile.i_req)
        {
            _item.i_current += _count;

            if (_item.i_current >= _profile.i_req )
            {
                _item.i_current = _profile.i_req;

                // Reset leaves b_completed set, so through Add the event fires only the first time
                // a key completes.
                if (!_item.b_completed)
                {
                    _item.b_completed = true;
                    
                    if (OnCompletedAchievement != null)
                    {
                        OnCompletedAchievement(_key);
                    }
                }
            }
            
            // OnMove passes false, so merge progress is written by the next call that saves.
            if (_save)
            {
                Save();
            }
            CacheAchievements();
        }
    }

    public bool UpdateProgress (string _key, int _count)
    {
        Item _item = data.Find(_key);

        if (_item == null)
        {
            _item = new Item { key = _key };
            data.l_items.Add(_item);
        }
        
        // Returns true only when the stored value changed; an equal count leaves the item
        // untouched, and nothing is saved here.
        if (_item.i_current != _count)
        {
            _item.i_current = _count;
            
            int _limit = GetTotal(_key);
            // With a limit of 10 and a stored 4, a count of 12 is stored, clamped to 10, marked
            // completed and announced; a later count of 3 clears the completed flag.
            if (_item.i_current >= _limit && !_item.b_completed)
            {
                _item.i_current = _limit;
                _item.b_completed = true;
                
                if (OnCompletedAchievement != null)
                {
                    OnCompletedAchievement(_key);
                }
            }
            else if (_item.i_current < _limit)
            {
                _item.b_completed = false;
            }

            CacheAchievements();
            return true;
        }

        CacheAchievements();
        return false;
    }

    public void Reset (string _key)
    {
        Item _item = data.Find(_key);

        if (_item != null)
        {
            _item.i_current = 0;
        }

        CacheAchievements();
    }

    public int GetExpectedGemsAfter(string _key)
    {
        AchievementProfile _profile = GetProfile(_key);
        if (_profile != null)
        {
            // Preview only: with 150 coins and a reward of 500 this returns 650; unknown keys
            // return 0.
            return (PlayerData.Instance.i_coins + _profile.i_coin);
        }

        return 0;
    }

    public void GetRewardAndReset(string _key, bool _dryRun = false)
    {
        AchievementProfile _profile = GetProfile(_key);
        if (_profile != null)
        {
            PlayerData.Instance.i_coins += _profile.i_coin;
            // Multiplayer coins are added only while the server controller is in dry-run mode.
            if (ClientServerController.Instance.b_dryRun)
            {
                PlayerData.Instance.i_mpCoins += _profile.i_mpCoin;
            }
            // Progress is reset before Save, so the achievement data written here already holds a
            // count of zero.
            Reset(_key);
            Save();
            PlayerData.SaveAndWrite();
        }

        CacheAchievements();
    }

    public void GetLocalRewardOnly(string _key)
    {
        AchievementProfile _profile = GetProfile(_key);
        if (_profile != null)
        {
            // Pays the reward but keeps progress, so the key still counts as completed afterwards.
            PlayerData.Instance.i_coins += _profile.i_coin;
            Save();
            PlayerData.SaveAndWrite();
        }

        CacheAchievements();
    }

    public void WatchedAdsForSP ()
    {
        ClientServerController.Instance.WatchAdSingle(null, null);
    }

    public bool RequiresConnection (string _key)
    {
        AchievementProfile _profile = GetProfile(_key);
        // Any multiplayer coin reward means a connection is needed; unknown keys never need one.
        return _profile != null && _profile.i_mpCoin > 0;
    }

    public bool HasCompleted(string _key)
    {
        AchievementProfile _profile = GetProfile(_key);
        
        if (_profile == null)
        {
            return false;
        }
        
        // Judged by the count rather than b_completed, so a reset key reads as not completed.
        return _profile.i_req <= GetCurrent(_key);
    }

    public void CacheAchievements()
    {
        b_available = false;
        // Stops at the first item that has reached its requirement.
        for (int i = 0; i < data.l_items.Count; ++i)
        {
            if (HasCompleted(data.l_items[i].key))
            {
                b_available = true;
                break;
            }
        }
    }

    /*** MONO ***/
    public void addListeners ()
    {
        GameController.OnMove += OnMove;
        GC.GC_Power.OnUsedPowerPaid += OnUsedPower;
        GC.GC_Multiplayer.OnSelfFinish += OnSelfFinish;
    }

    public void removeListeners ()
    {
        GameController.OnMove -= OnMove;
        GC.GC_Power.OnUsedPowerPaid -= OnUsedPower;
        GC.GC_Multiplayer.OnSelfFinish -= OnSelfFinish;
    }

    void OnMove (MoveEvent _mv)
    {
        if (GameController.Instance.m_mode == GameController.Mode.SINGLE)
        {
            for (int i = 0; i < _mv.l_moves.Count; ++i)
            {
                // Only single-player merges into levels above 2 count, one step of progress per
                // merge.
                if (_mv.l_moves[i].b_merged && _mv.l_moves[i].toLevel > 2)
                {
                    Add(l_merge[Mathf.Min(15, _mv.l_moves[i].toLevel - 1)], 1, false);
                }
            }
        }
    }

    void OnUsedPower (GC.GC_Power.Type _type)
    {
        if (GameController.Instance.m_mode == GameController.Mode.SINGLE)
        {
            // Unlike merge progress, this saves at once.
            Add(s_item, 1);
        }
    }

    void OnSelfFinish ()
    {


    }

    void Awake()
    {
        Instance = this;
        // Init runs in Awake, so data is loaded before Start subscribes the handlers that use it.
        Init();
    }

    void Start ()
    {
        addListeners ();
    }

    void OnDestroy ()
    {
        removeListeners ();

        Instance = null;
    }

    private void UpdateProgress()
    {
    }

    [ContextMenu("Remove All")]
    void d_debug ()
    {
        // Deletes only the saved value; the in-memory data stays until the next Load.
        PlayerPrefs.DeleteKey(s_key);
    }
}
