/*
 * Declares the data shapes sent over Photon and kept locally: network messages, character and
 * skill IDs, player, room and bomb states, elimination patterns, prices, sales and results. Two
 * message classes carry static Serialize and Deserialize pairs taking a Photon StreamBuffer, each
 * writing or reading through its own static byte buffer held under a lock. Other network types use
 * one- or two-letter JsonProperty names, which keeps their JSON short. Character IDs are turned
 * into small integers so a message can carry them as single bytes.
 */
using System.Collections.Generic;

using UnityEngine;

using ExitGames.Client.Photon;
using Newtonsoft.Json;

#region Messages
[System.Serializable]
public class PUNMessage_SRV_CHAR {
    /// <summary>
    /// Scratch buffer shared by every Serialize and Deserialize call of this class; each use holds
    /// a lock on it, so two calls cannot write into it at once.
    /// </summary>
    public static readonly byte[] _mem = new byte[8];

    public string uID;
    public string cID;

    public PUNMessage_SRV_CHAR() {
    }

    public static short Serialize(StreamBuffer outStream, object customobject) {
        PUNMessage_SRV_CHAR o = (PUNMessage_SRV_CHAR)customobject;

        int bytesWritten = 0;

        // Falls back to player index 0 when the sender ID is not among the known players.
        int uindex = 0;
        if (GameController.Instance.gc_multiplayer.HasPlayerByID(o.uID)) {
            uindex = GameController.Instance.gc_multiplayer.GetPlayerByID(o.uID).i_index;
        }
        lock (_mem) {
            byte[] buf = _mem;
            int index = 0;

            // Wire format is two bytes: player index, then character number. Each is cast to byte,
            // so values above 255 wrap. Example: index 2 and cID "c4" give bytes 2 and 4.
            buf[index++] = (byte)uindex;
            buf[index++] = (byte)Chars.ToIndex(o.cID);

            bytesWritten = index;

            outStream.Write(buf, 0, bytesWritten);
        }
        return (short)bytesWritten;
    }

    public static object Deserialize(StreamBuffer inStream, short length) {
        PUNMessage_SRV_CHAR result = new PUNMessage_SRV_CHAR();
        lock (_mem) {
            // A negative length is read as zero, and a payload longer than the scratch buffer gets
            // its own array so the read cannot overrun it.
            int count = length < 0 ? 0 : length;
            byte[] buf = count > _mem.Length ? new byte[count] : _mem;
            inStream.Read(buf, 0, count);
            int index = 0;

            // Reads the two bytes in write order and maps them back to a player ID and a
            // "c"-prefixed character ID.
            result.uID = GameController.Instance.gc_multiplayer.GetID(buf[index++]);
            result.cID = Chars.ToID(buf[index++]);
        }

        return result;
    }
}

/// <summary>
/// State sent to a rejoining client: room state, ghost sync entries and all player states, under
/// one-letter JSON keys.
/// </summary>
[System.Serializable]
public class PUNMessage_SRV_REJOIN {
    [JsonProperty("r")]
    public RoomState room;
    [JsonProperty("s")]
    public List<GhostIDSync_Serialized> l_sync = new List<GhostIDSync_Serialized>();
    [JsonProperty("p")]
    public List<PlayerState> l_players = new List<PlayerState>();
}

[System.Serializable]
public class PUNMessage_SRV_JOIN {
    [JsonProperty("i")]
    public int i_index;
    [JsonProperty("b")]
    public bool b_valid;
}

[System.Serializable]
public class PUNMessage_SYNC {
    /// <summary>
    /// Scratch buffer of 10,000 bytes, shared and locked the same way as in the character message.
    /// </summary>
    public static readonly byte[] _mem = new byte[10 * 1000];

    [JsonProperty("g")]
    public GhostData ghostData;

    public PUNMessage_SYNC() {
    }

    public static short Serialize(StreamBuffer outStream, object customobject) {
        PUNMessage_SYNC o = (PUNMessage_SYNC)customobject;

        int bytesWritten = 0;
        lock (_mem) {
            byte[] buf = _mem;
            int index = 0;

            // GhostData.Serialize fills the buffer from offset 0, and its return value is taken as
            // the byte count to send; that count is then narrowed to short.
            index += o.ghostData.Serialize(_mem, true);

            bytesWritten = index;

            outStream.Write(buf, 0, bytesWritten);
        }
        return (short)bytesWritten;
    }

    public static object Deserialize(StreamBuffer inStream, short length) {
        PUNMessage_SYNC result = new PUNMessage_SYNC();
        lock (_mem) {
            int count = length < 0 ? 0 : length;
            byte[] buf = count > _mem.Length ? new byte[count] : _mem;
            inStream.Read(buf, 0, count);
            int index = 0;

            result.ghostData = new GhostData();
            // The whole read buffer is handed to GhostData without a separate byte count.
            result.ghostData.Deserialize(buf);
        }

        return result;
    }
}
#endregion

#region Characters
/// <summary>
/// ToIndex maps the six skill IDs to 1 to 6 and ToID maps them back; anything else maps to 0 or
/// string.Empty, so only the six known IDs survive a round trip.
/// </summary>
[System.Serializable]
public class Skill {
    public static string joker = "jkr";
    public static string flash = "flh";
    public static string flash_self = "flhs";
    public static string wolverine = "wvr";
    public static string catwoman = "cwm";
    public static string peter = "ptr";

    public string ID;
    public int lvl = 1;

    public static int ToIndex(string _ID) {
        // Example: flash_self gives 3, and ToID(3) gives flash_self again.
        if (_ID == joker) {
            return 1;
        } else if (_ID == flash) {
            return 2;
        } else if (_ID == flash_self) {
            return 3;
        } else if (_ID == wolverine) {
            return 4;
        } else if (_ID == catwoman) {
            return 5;
        } else if (_ID == peter) {
            return 6;
        } else {
            return 0;
        }
    }

    public static string ToID(int _index) {
        if (_index == 1) {
            return joker;
        } else if (_index == 2) {
            return flash;
        } else if (_index == 3) {
            return flash_self;
        } else if (_index == 4) {
            return wolverine;
        } else if (_index == 5) {
            return catwoman;
        } else if (_index == 6) {
            return peter;
        } else {
            return string.Empty;
        }
    }
}

[System.Serializable]
public class ActiveSkill {
    public List<string> l_IDs;
    public Skill skill;
    public float timer;
}

/// <summary>
/// Character IDs are "c" followed by a number, which ToIndex and ToID convert directly. The ids and
/// names arrays are parallel, in the same order, and cover four of the eight declared IDs.
/// </summary>
[System.Serializable]
public class Chars {
    public static string joker = "c4";
    public static string flash = "c2";
    public static string wolverine = "c1";
    public static string catwoman = "c3";
    public static string gagarin = "c5";
    public static string dmitri = "c6";
    public static string catherine = "c7";
    public static string peter = "c8";

    public static string[] ids = new string[] { wolverine, flash, catwoman, joker };
    public static string[] names = new string[] { "Wolverine", "Flash", "Catwoman", "Joker" };

    public string ID;
    public int lvl = 1;

    public static int ToIndex(string _ID) {
        // Parses everything after the first character, so "c4" gives 4. A null, empty or
        // non-numeric ID throws from Substring or int.Parse.
        return int.Parse(_ID.Substring(1));
    }

    public static string ToID(int _index) {
        // Inverse of ToIndex for any integer: 4 gives "c4", with no check that such a character
        // exists.
        return "c" + _index;
    }
}
#endregion

#region IAP
/// <summary>
/// Constant string keys, one per country theme.
/// </summary>
public class Games {
    public static string US = "countryCreatorUS";
    public static string RU = "countryCreatorRU";
    public static string UK = "countryCreatorUK";
}
#endregion

#region Network
/// <summary>
/// CompareTo orders players by i_index, so sorting a list of them gives lobby-index order.
/// </summary>
[System.Serializable]
public class PlayerState : System.IComparable {
    [JsonProperty("u")]
    public string s_uID;
    [JsonProperty("n")]
    public string s_name;
    [JsonProperty("i")]
    public int i_index;
    [JsonProperty("th")]
    public string s_theme = "US";
    [JsonProperty("c")]
    public string s_cID;
    [JsonProperty("cs")]
    public string s_sID;
    [JsonProperty("l")]
    public int i_cLvl = 1;
    [JsonProperty("w")]
    public bool b_win;
    [JsonProperty("f")]
    public bool b_finished;
    [JsonProperty("ft")]
    public float f_finish;
    [JsonProperty("p")]
    public int i_place;
    [JsonProperty("d")]
    public bool b_disconnected;
    [JsonProperty("a")]
    public bool b_AI;
    [JsonProperty("cc")]
    public int i_catwoman_charge;
    [JsonProperty("bo")]
    public int i_bombs;
    [JsonProperty("t")]
    public float f_idleTimer;
    [JsonProperty("v")]
    public bool b_votedRestart;
    [JsonProperty("vn")]
    public bool b_votedRestartNo;
    [JsonProperty("pa")]
    public List<PassState> l_passes = new List<PassState>();

    /// <summary>
    /// Identity, character and finish fields are always copied; place, catwoman charge, bombs, idle
    /// timer, passes and restart votes are copied only when _full is true.
    /// </summary>
    public void UpdateByProperty(PlayerState _state, bool _full = false) {
        s_uID = _state.s_uID;
        s_name = _state.s_name;
        i_index = _state.i_index;
        s_theme = _state.s_theme;
        s_cID = _state.s_cID;
        s_sID = _state.s_sID;
        i_cLvl = _state.i_cLvl;

        b_finished = _state.b_finished;
        b_win = _state.b_win;
        f_finish = _state.f_finish;
        b_disconnected = _state.b_disconnected;
        b_AI = _state.b_AI;

        if (_full) {
            i_place = _state.i_place;

            i_catwoman_charge = _state.i_catwoman_charge;
            i_bombs = _state.i_bombs;

            f_idleTimer = _state.f_idleTimer;

            // Assigns the same list object, so both states then share one passes list and a change
            // made through either shows in both.
            l_passes = _state.l_passes;

            b_votedRestart = _state.b_votedRestart;
            b_votedRestartNo = _state.b_votedRestartNo;
        }
    }

    #region IComparable
    public int CompareTo(object obj) {
        // A null or non-PlayerState argument leaves state null, and the next line then throws
        // NullReferenceException.
        PlayerState state = obj as PlayerState;
        return i_index.CompareTo(state.i_index);
    }
    #endregion
}

[System.Serializable]
public class PassState {
    public string s_from;
    public string s_to;
    public int x_from;
    public int y_from;
    public int x_to;
    public int y_to;
    public int level;
    public float timer;
    public int belong;
    public bool b_hole;
    public int s_bID = -1;
    public bool b_new;
}

[System.Serializable]
public class PassStateSmall {
    public float f_time;
    public int i_tile;
    public int i_lvl;
    public int i_from;
    public int i_bID;
    public IndicatorType type;

    public PassStateSmall(float _time, int _tile, int _lvl, int _from, int _bID, IndicatorType _type) {
        this.f_time = _time;
        this.i_tile = _tile;
        this.i_lvl = _lvl;
        this.i_from = _from;
        this.i_bID = _bID;
        this.type = _type;
    }
}

/// <summary>
/// Room snapshot carried inside the rejoin message: start time plus bomb and pass lists.
/// </summary>
[System.Serializable]
public class RoomState {
    [JsonProperty("s")]
    public float f_startTime;
    [JsonProperty("b")]
    public List<BombState> l_bombs = new List<BombState>();
    [JsonProperty("p")]
    public List<PassState> l_pass = new List<PassState>();
}

[System.Serializable]
public class BombState {
    [JsonProperty("s")]
    public int i_bID;
    [JsonProperty("t")]
    public float f_timer;
    [JsonProperty("c")]
    public int i_charge;
}
#endregion

[System.Serializable]
public class EliminationPattern {
    public List<int> tiles;

    /// <summary>
    /// The params array is copied into a new list, so later changes to an array passed in do not
    /// reach tiles.
    /// </summary>
    public EliminationPattern(params int[] val) {
        tiles = new List<int>(val);
    }
}

[System.Serializable]
public static class EliminationPatterns {
    /// <summary>
    /// Sixteen patterns, each holding four distinct tile numbers from 0 to 15; a pattern's list
    /// position is the number Get takes.
    /// </summary>
    public static List<EliminationPattern> patterns = new List<EliminationPattern>() {
        new EliminationPattern(0,1,2,3), //ч 0
        new EliminationPattern(3,7,11,15), //п 1
        new EliminationPattern(12,13,14,15),//н 2
        new EliminationPattern(0,4,8,12), //л 3
        new EliminationPattern(2,3,6,7),//ч 4
        new EliminationPattern(10,11,14,15), //п 5
        new EliminationPattern(0,1,4,5),  //ч 6
        new EliminationPattern(8,9,12,13),//н 7
        new EliminationPattern(0,3,12,15),//н+п 8
        new EliminationPattern(2,7,8,13 ),//ч+л 9
        new EliminationPattern(0,5,10,15),//н+п 10
        new EliminationPattern(3,6,9,12), //ч+л 11
        new EliminationPattern(1,4,11,14), //н+л 12
        new EliminationPattern(1,6,11,12), //н+л 13
        new EliminationPattern(2,5,10,13), //ч+л 14
        new EliminationPattern(3,4,9,14),//н+п 15
    };

    public static EliminationPattern Get(int _i) {
        // No range check: an index outside 0 to 15 throws ArgumentOutOfRangeException from the
        // list indexer.
        return patterns[_i];
    }
}

#region PersistentData
[System.Serializable]
public class EliminationStageScore {
    public string ID;
    public int score;
    public int finalScore;
    public List<int> buildings;
}
#endregion

[System.Serializable]
public class PriceData {
    public PriceType type;
    public string s_iap;
    public string s_iapID;
    public int i_coin;
    public int i_mpCoin;
    public int i_adCount;
    public string s_adKey;
    public bool b_discount;
    public float f_discount_off_percent;
    public string s_saleID;
}

#region Sale
[System.Serializable]
public class SaleData {
    public double d_startTime;
    public double d_endTime;

    public string ID;
    public SaleType type;
    public string s_IAP;
    public float f_discount_off_percent;

    public int i_coin;
    public int i_mpCoin;
    public int i_adCount;
    public string s_adKey;
}
#endregion

/// <summary>
/// Match summary holding starting values, gains split into parts and current values for level,
/// experience, character experience and coins, plus the players in lobby order.
/// </summary>
[System.Serializable]
public class ResultData {
    public int i_selfPlace;

    public string s_cID;
    public string s_sID;
    public int i_orgLvl;
    public float f_orgExp;
    public float f_exp_gain_org;
    public int i_orgCharLvl;
    public float f_orgCharExp;
    public float f_charExp_gain_org;
    public float f_charExp_gain_mul;
    public float f_charExp_gain_fw;
    public float f_charExp_gain_ad;
    public int i_orgCoin;
    public int i_coin_gain_org;
    public int i_coin_gain_mul;
    public int i_coin_gain_fw;
    public int i_coin_gain_ad;

    public int i_curLvl;
    public float f_curExp;
    public int i_curCharLvl;
    public float f_curCharExp;
    public int i_curCoin;
        
    public List<string> l_IDs = new List<string>();

    // order of players in lobby
    public List<PlayerState> l_players = new List<PlayerState>();
}

#region Temp
[System.Serializable]
public class ThemeDiscountInfo {
    public string ID;
    public float f_priceOff_pc;
    public double d_from;
    public double d_to;
    public bool b_isCoin;

    public bool b_forever;
}
#endregion

#region UFO
[System.Serializable]
public class UFORewardChance {
    public UFOReward reward;
    public float chance_show;
    public int chance_real;

    /// <summary>
    /// Returns the reward's own string, so each entry prints as its reward.
    /// </summary>
    public override string ToString() {
        return reward.ToString();
    }
}
#endregion
