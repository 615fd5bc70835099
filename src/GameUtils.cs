/*
 * Static helpers used across the game: whether a store offer may be shown, version comparison,
 * mapping of IDs and enum values to NGUI sprites and labels, the int encoding of tiles and their
 * merge rules, board rotation paths, player and character index conversions, and purchases. Most
 * methods read singletons such as PlayerData.Instance, GameSettings.Instance, IAPController and
 * ClientServerController rather than taking that state as arguments. A purchase goes through
 * IsAffordable first. MakePurchase then either deducts and saves local balances, or starts the
 * MakeIAPPurchase coroutine, whose result reaches the caller later through IAPController
 * callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameUtils {

    public void addListeners() {
    }

    public void removeListeners() {
    }

    void Awake() {
    }

    void Start() {
        this.addListeners();
    }

    void OnDestroy() {
        this.removeListeners();
    }

    void Update() {
    }

    /// <summary>
    /// The offer is hidden when the store has no product for the ID or already holds a receipt for
    /// it. Both checks run before the per-ID rules, so even freeItemTwoTimesUpgrade needs a store
    /// product without a receipt. Each known ID is then hidden by the PlayerData ownership flags
    /// below. An ID that is not listed falls through to true.
    /// </summary>
    public static bool CanShowBundle(string _ID) {
        if (!IAPController.GetInstance().hasStoreKitProductByID(_ID)) {
            return false;
        }

        if (IAPController.GetInstance().getStoreKitProductByID(_ID).hasReceipt) {
            return false;
        }

        if (_ID == "headstartBuilding") {
            if (PlayerData.Instance.b_headstartBuilding) {
                return false;
            }
        } else if (_ID == "doubleGem") {
            if (PlayerData.Instance.b_doubleGem) {
                return false;
            }
        } else if (_ID == "freeItemTwoTimes") {
            if (PlayerData.Instance.b_freeItemTwoTimes || PlayerData.Instance.b_freeItemFiveTimes) {
                return false;
            }
        } else if (_ID == "freeItemFiveTimes") {
            if (PlayerData.Instance.b_freeItemTwoTimes || PlayerData.Instance.b_freeItemFiveTimes) {
                return false;
            }
        } else if (_ID == "freeItemTwoTimesUpgrade") {
            // This is shown only with b_freeItemTwoTimes true and b_freeItemFiveTimes false. Every
            // other combination returns false, including owning both.
            if (PlayerData.Instance.b_freeItemTwoTimes && !PlayerData.Instance.b_freeItemFiveTimes) {
                return true;
            } else {
                return false;
            }
        } else if (_ID == "bundle1") {
            // bundle1 is hidden by owning bundle2 or bundle3, or by owning all three of
            // tripleDaily, headstartBuilding and doubleGem together. Owning only some of those
            // three keeps it visible.
            if (PlayerData.Instance.b_bundle2 || PlayerData.Instance.b_bundle3 || (PlayerData.Instance.b_tripleDaily && PlayerData.Instance.b_headstartBuilding && PlayerData.Instance.b_doubleGem)) {
                return false;
            }
        } else if (_ID == "bundle2") {
            if (PlayerData.Instance.b_bundle3 || (PlayerData.Instance.b_bundle1 && PlayerData.Instance.b_freeItemFiveTimes)) {
                return false;
            }
        } else if (_ID == "bundle3") {
            if (PlayerData.Instance.b_allTheme && PlayerData.Instance.b_bundle1 && PlayerData.Instance.b_freeItemFiveTimes) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each dot-separated part becomes two decimal digits, with the first part highest: in a list
    /// of n parts, part i gets 2·(n−i) trailing zeros. For "1.2.3" the sum is 1000000 + 20000 + 300
    /// = 1020300. Comparing two results is reliable when both have the same number of parts and
    /// every part is below 100. A part that fails to parse, including one too long for int after
    /// padding, adds 0, because TryParse leaves tmp at 0.
    /// </summary>
    public static int VersionNumber(string _v) {
        int ret = 0;
        string[] sp = _v.Split('.');

        for (int i = 0; i < sp.Length; i++) {
            int tmp = 0;
            string str = sp[i];
            for (int j = 0; j < sp.Length - i; j++) {
                str += "00";
            }
            int.TryParse(str, out tmp);
            ret += tmp;
        }

        return ret;
    }

    /// <summary>
    /// Returns true when version _v is at least the minimum for the running platform. That minimum
    /// is _and on Android and _ios on every other platform, the editor included.
    /// </summary>
    public static bool CheckVersion(string _v, string _and, string _ios) {
        if (Application.platform == RuntimePlatform.Android) {
            return VersionAtLeast(_v, _and);
        } else {
            return VersionAtLeast(_v, _ios);
        }
    }

    // Both versions are padded to the same number of parts, so that VersionNumber orders them.
    private static bool VersionAtLeast(string _v, string _min) {
        // Example: "1.2" against "1.2.1" pads to "1.2.0", giving 1020000 against 1020100.
        // Unpadded, "1.2" would give 10200, far below 1020100.
        int parts = Mathf.Max(_v.Split('.').Length, _min.Split('.').Length);
        return (VersionNumber(_v, parts) >= VersionNumber(_min, parts));
    }

    /// <summary>
    /// Appends ".0" until the version has _parts parts, then packs it. A version that already has
    /// that many parts or more is packed as it is.
    /// </summary>
    private static int VersionNumber(string _v, int _parts) {
        while (_v.Split('.').Length < _parts) {
            _v += ".0";
        }
        return VersionNumber(_v);
    }

    /// <summary>
    /// Maps an achievement ID to its sprite name. An ID not listed gets the fallback name at the
    /// end.
    /// </summary>
    public static string AchSpriteName(string _id) {
        switch (_id) {
        case "a_s1":
            return "Achievement_Lvl3";
        case "a_s2":
            return "Achievement_Lvl4";
        case "a_s3":
            return "Achievement_Lvl5";
        case "a_s4":
            return "Achievement_Lvl6";
        case "a_s5":
            return "Achievement_Lvl7";
        case "a_s6":
            return "Achievement_Lvl8";
        case "a_s7":
            return "Achievement_Lvl9";
        case "a_s8":
            return "Achievement_Lvl10";
        case "a_s9":
            return "Achievement_Lvl11";
        case "a_s10":
            return "Achievement_Lvl12";
        case "a_s11":
            return "Achievement_Lvl13";
        case "a_s12":
            return "Achievement_Lvl14";
        case "a_s13":
            return "Achievement_Lvl15";
        case "a_s14":
            return "Achievement_Lvl16";
        case "a_s15":
            return "Achievement_UFO";
        case "a_s16":
            return "Achievement_continue";
        case "a_s17":
            return "Achievement_useitems";
        case "a1":
            return "Achievement_wingame";
        case "a2":
            return "Achievement_finishgame";
        case "a3":
            return "Achievement_refill";
        case "a4":
            return "Achievement_double";
        case "a5":
            return "Achievement_10ads";
        case "a6":
            return "Achievement_100ads";
        case "a7":
            return "Achievement_1000ads";                        
        }
        return "Achievement_lvl3";
    }

    /// <summary>
    /// Every 'c' in the character ID becomes 's', then "_1" is appended, so "c2" gives "s2_1".
    /// </summary>
    public static string DefaultSkin(string _cid) {
        return _cid.Replace('c', 's') + "_1";
    }

    /// <summary>
    /// A bomb belongs to the player whose index has the same remainder mod 4. Bomb 6 and index 2
    /// both give 2; bomb 8 and index 4 both give 0.
    /// </summary>
    public static bool BombBelongsTo(int _bid, int _index) {
        return (_bid % 4) == (_index % 4);
    }

    /// <summary>
    /// Returns false when the multiplayer controller has no player with this ID. Otherwise it
    /// compares the bomb against that player's index.
    /// </summary>
    public static bool BombBelongsTo(int _bid, string _uid) {
        if (!GameController.Instance.gc_multiplayer.HasPlayerByID(_uid)) {
            return false;
        }

        return BombBelongsTo(_bid, GameController.Instance.gc_multiplayer.GetPlayerByID(_uid).i_index);
    }

    /// <summary>
    /// Remainder 0 is mapped to 4, so the result is a 1-based player index: bomb 8 gives 4 and bomb
    /// 5 gives 1.
    /// </summary>
    public static int Bomb2Index(int _bid) { // 1 2 3 4
        return (_bid % 4) == 0 ? 4 : (_bid % 4);
    }

    // UFO Reward
    public static void SetWidgetByUFOReward(UISprite _spr, UILabel _lbl, UFOReward _type, UILabel _lbl_always_shown, string _theme) {
        if (_lbl != null) {
            _lbl.text = string.Empty;
        }

        if (_lbl_always_shown != null) {
            _lbl_always_shown.text = string.Empty;
        }

        _spr.color = Color.white;

        switch (_type) {
        case UFOReward.Remove:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_remove" : "icon_remove";
            
            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }
            if (_lbl != null) {
                _lbl.text = Localization.Get("remove");
            }
            break;
        case UFOReward.Renew:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_renew" : "icon_removeminors";

            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }

            if (_lbl != null) {
                _lbl.text = Localization.Get("renew");
            }
            break;
        case UFOReward.Rewind:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_rewind" : "icon_rewind";
            
            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }

            if (_lbl != null) {
                _lbl.text = Localization.Get("rewind");
            }
            break;
        case UFOReward.Shuffle:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_shuffle" : "icon_shuffle";
            
            
            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }

            if (_lbl != null) {
                _lbl.text = Localization.Get("shuffle");
            }
            break;
        case UFOReward.Upgrade:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_upgrade" : "icon_upgrade";
           
            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }

            if (_lbl != null) {
                _lbl.text = Localization.Get("upgrade");
            }
            break;
        case UFOReward.Swap:
            _spr.spriteName = _theme == ThemeType.RU.ToString() ? "icon_item_swap" : "icon_swap";
            
            if (_theme == ThemeType.UK.ToString()) {
                _spr.color = new Color(0.043137256f, 0.23921569f, 0.47843137f, 1.0f);
            }

            if (_lbl != null) {
                _lbl.text = Localization.Get("swap");
            }
            break;
        case UFOReward.gem_30:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "30";
            }
            break;
        case UFOReward.gem_40:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "40";
            }
            break;
        case UFOReward.gem_50:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "50";
            }
            break;
        case UFOReward.gem_1000:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "1000";
            }
            break;
        case UFOReward.gem_1500:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "1500";
            }
            break;
        case UFOReward.gem_2000:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "2000";
            }
            break;
        case UFOReward.gem2_3m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                // The number fills {0}, followed by a space and the localized word for minutes.
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 3);
            }
            break;
        case UFOReward.gem2_10m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 10);
            }
            break;
        case UFOReward.gem2_30m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 30);
            }
            break;
        // An unlisted reward still gets a sprite: the rewind icon, with the raw enum name written
        // to _lbl.
        default:
            _spr.spriteName = "icon_rewind";
            if (_lbl != null) {
                _lbl.text = _type.ToString();
            }
            break;
        }

        // NGUI's MakePixelPerfect resizes the widget to the native size of the sprite just chosen.
        _spr.MakePixelPerfect();
    }

    // UFO Reward Wheel RU
    public static void SetWidgetByUFOReward_Wheel_RU(UISprite _spr, UILabel _lbl, UFOReward _type, UILabel _lbl_always_shown) {
        switch (_type) {
        case UFOReward.Remove:
            _spr.spriteName = "icon_item_remove";
            if (_lbl != null) {
                _lbl.text = Localization.Get("remove");
            }
            break;
        case UFOReward.Renew:
            _spr.spriteName = "icon_item_renew";
            if (_lbl != null) {
                _lbl.text = Localization.Get("renew");
            }
            break;
        case UFOReward.Rewind:
            _spr.spriteName = "icon_item_rewind";
            if (_lbl != null) {
                _lbl.text = Localization.Get("rewind");
            }
            break;
        case UFOReward.Shuffle:
            _spr.spriteName = "icon_item_shuffle";
            if (_lbl != null) {
                _lbl.text = Localization.Get("shuffle");
            }
            break;
        case UFOReward.Upgrade:
            _spr.spriteName = "icon_item_upgrade";
            if (_lbl != null) {
                _lbl.text = Localization.Get("upgrade");
            }
            break;
        case UFOReward.Swap:
            _spr.spriteName = "icon_swap";
            if (_lbl != null) {
                _lbl.text = Localization.Get("swap");
            }
            break;
        case UFOReward.gem_30:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "30";
            }
            break;
        case UFOReward.gem_40:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "40";
            }
            break;
        case UFOReward.gem_50:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "50";
            }
            break;
        case UFOReward.gem_1000:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "1000";
            }
            break;
        case UFOReward.gem_1500:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "1500";
            }
            break;
        case UFOReward.gem_2000:
            _spr.spriteName = "currency";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = "2000";
            }
            break;
        case UFOReward.gem2_3m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 3);
            }
            break;
        case UFOReward.gem2_10m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 10);
            }
            break;
        case UFOReward.gem2_30m:
            _spr.spriteName = "icon_doubleGem";
            if (_lbl_always_shown != null) {
                _lbl_always_shown.text = string.Format("{0} " + Localization.Get("minutes"), 30);
            }
            break;
        default:
            _spr.spriteName = "icon_rewind";
            if (_lbl != null) {
                _lbl.text = _type.ToString();
            }
            break;
        }

        _spr.MakePixelPerfect();
    }

    // skill
    public static void SetWidgetBySkill(UISprite _spr, string _ID) {
        if (_ID == Skill.wolverine) {
            _spr.spriteName = "ingame_icon_char_3";
        } else if (_ID == Skill.flash) {
            _spr.spriteName = "ingame_icon_char_2";
        } else if (_ID == Skill.catwoman) {
            _spr.spriteName = "ingame_icon_char_4";
        } else if (_ID == Skill.joker) {
            _spr.spriteName = "ingame_icon_char_1";
        }

        _spr.MakePixelPerfect();
    }

    // Game Utils

    /// <summary>
    /// A quarter turn of a square board of _size cells, clockwise (anticlockwise when _AC) with y
    /// counting rows down. Each tile travels along its own ring of the board, so its path is an L:
    /// from (_x, _y) to the corner _middle, then on to _final, its cell after the turn. Returns the
    /// path length in cells (the ring's side), at least 1.
    /// </summary>
    public static int RotateBoard(int _size, int _x, int _y, ref Vector2 _middle, ref Vector2 _final, bool _AC) {
        // lo is the ring the tile sits on, meaning its distance to the nearest edge; hi is that
        // ring's far edge, and len is the number of steps to walk. On a 5-cell board, tile (1,0)
        // gives lo 0, hi 4 and len 4, while the centre (2,2) gives len 0.
        int lo = Mathf.Min(Mathf.Min(_x, _y), Mathf.Min(_size - 1 - _x, _size - 1 - _y));
        int hi = _size - 1 - lo;
        int len = hi - lo;
        int x = _x, y = _y;
        int dx0 = 0, dy0 = 0;
        _middle = new Vector2(_x, _y);
        bool turned = false;
        // Each step's direction depends on which side of the ring the current cell lies on. Trace
        // for size 5, tile (1,0), clockwise: three steps right reach (4,0), then one step down
        // reaches (4,1). That matches (size−1−y, x).
        for (int i = 0; i < len; i++) {
            int dx = 0, dy = 0;
            if (!_AC) {
                if (y == lo && x < hi) dx = 1;
                else if (x == hi && y < hi) dy = 1;
                else if (y == hi && x > lo) dx = -1;
                else dy = -1;
            } else {
                // Anticlockwise trace for size 5, tile (1,0): one step left reaches (0,0), then
                // three steps down reach (0,3). That matches (y, size−1−x).
                if (y == lo && x > lo) dx = -1;
                else if (x == lo && y < hi) dy = 1;
                else if (y == hi && x < hi) dx = 1;
                else dy = -1;
            }
            if (i == 0) {
                dx0 = dx; dy0 = dy;
            } else if (!turned && (dx != dx0 || dy != dy0)) {
                _middle = new Vector2(x, y);
                turned = true;
            }
            x += dx; y += dy;
        }
        _final = new Vector2(x, y);
        // With no turn, as for a corner tile or the centre, the path is a straight line, so the
        // midpoint is set to the end point.
        if (!turned) {
            _middle = _final;
        }
        // The centre of an odd-sized board has len 0 and stays in place, yet the method still
        // returns 1.
        return Mathf.Max(len, 1);
    }

    /// <summary>
    /// Converts an index to coordinates with five cells per x: x = i / 5 and y = i % 5, so 13 gives
    /// (2,3).
    /// </summary>
    public static Vector2 Int2Tile(int _i) {
        return new Vector2(_i / 5, _i % 5);
    }

    /// <summary>
    /// This is the inverse of Int2Tile while y is in 0..4: (2,3) gives 2·5 + 3 = 13.
    /// </summary>
    public static int Tile2Int(int _x, int _y) {
        return _x * 5 + _y;
    }

    /// <summary>
    /// Player indexes are 1-based, so index 1 reads the first color in the list.
    /// </summary>
    public static Color PlayerIndexToColor(int _i) {
        return GameSettings.Instance.l_playerColors[_i - 1];
    }

    /// <summary>
    /// Ranks 1 to 4 have a text for bonuses A to D. Bonus E gives "x2" for any rank. Any other rank
    /// or bonus gives an empty string.
    /// </summary>
    public static string BonusText(int _rank, EliminationBonus _bonus) {
        if (_bonus == EliminationBonus.A) {
            switch (_rank) {
            case 1:
                return "+ 20%";
            case 2:
                return "+ 10%";
            case 3:
                return "+ 5%";
            case 4:
                return "+ 0%";
            }
        } else if (_bonus == EliminationBonus.B) {
            switch (_rank) {
            case 1:
                return "+ 0%";
            case 2:
                return "- 5%";
            case 3:
                return "- 10%";
            case 4:
                return "- 20%";
            }
        } else if (_bonus == EliminationBonus.C) {
            switch (_rank) {
            case 1:
                return "+ 10%";
            case 2:
                return "+ 5%";
            case 3:
                return "- 5%";
            case 4:
                return "- 10%";
            }
        } else if (_bonus == EliminationBonus.D) {
            switch (_rank) {
            case 1:
                return "Block 0s";
            case 2:
                return "Block 2s";
            case 3:
                return "Block 3s";
            case 4:
                return "Block 5s";
            }
        } else if (_bonus == EliminationBonus.E) {
            return "x2";
        }

        return string.Empty;
    }

    /// <summary>
    /// Decodes the single int that stores a tile. Positive is a building level, 0 is empty, -99 is
    /// a bomb, -98 is a diamond, and any other negative value is a stone.
    /// </summary>
    public static TileType GetTileType(int level) {
        if (level > 0) {
            return TileType.Building;
        } else if (level == 0) {
            return TileType.Empty;
        } else if (level == -99) {
            return TileType.Bomb;
        } else if (level == -98) {
            return TileType.Diamond;
        } else {
            return TileType.Stone;
        }
    }

    /// <summary>
    /// Stones are stored as negative levels, and negating gives the positive level, so -3 gives 3.
    /// </summary>
    public static int TileTypeStoneToLvl(int _level) {
        return -_level;
    }

    /// <summary>
    /// This is the inverse of the two special codes in GetTileType. Any other type logs an error
    /// and returns 0, which GetTileType reads as Empty.
    /// </summary>
    public static int TileTypeSpToLvl(TileType _type) {
        if (_type == TileType.Diamond) {
            return -98;
        } else if (_type == TileType.Bomb) {
            return -99;
        } else {
            Debug.LogError("cannot convert tile type to level: " + _type);
        }
        return 0;
    }

    /// <summary>
    /// A diamond as _tile_last never merges, and neither does a bomb on either side. Two buildings
    /// merge at equal levels, or, when both are at least GameSettings.i_levels, whenever their sum
    /// is at most 255. Any two stones merge. Empty tiles and mixed types never merge.
    /// </summary>
    public static bool IsMergeable(Tile _tile_last, Tile _tile) {
        if (GetTileType(_tile_last.level) == TileType.Diamond ||
            GetTileType(_tile.level) == TileType.Bomb) {
            return false;
        } else if (GetTileType(_tile_last.level) == TileType.Bomb ||
            GetTileType(_tile.level) == TileType.Bomb) {
            return false;
        } else if (GetTileType(_tile_last.level) == TileType.Building &&
                    GetTileType(_tile.level) == TileType.Building) {
            // Example: levels 4 and 4 merge. Levels 4 and 5 merge only if both are at least
            // i_levels, since their sum of 9 is within 255.
            return (_tile.level == _tile_last.level ||
                (_tile.level >= GameSettings.Instance.i_levels && _tile_last.level >= GameSettings.Instance.i_levels &&
                (_tile.level + _tile_last.level <= 255)));
        } else if (GetTileType(_tile_last.level) == TileType.Stone &&
                    GetTileType(_tile.level) == TileType.Stone) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts seats forward from the player, wrapping at 4. Player 3 and other 1 give -2 + 4 = 2,
    /// and the player itself gives 0. For inputs 1 to 4, the result is 0 to 3.
    /// </summary>
    public static int GetRelativeIndex(int _playerIndex /* 1 - 4 */, int _otherIndex /* 1 - 4 */) {
        int res = _otherIndex - _playerIndex;
        if (res < 0) {
            res += 4;
        }
        return res;
    }

    /// <summary>
    /// An unknown ID returns 0, the same as wolverine.
    /// </summary>
    public static int cID2Index(string _s) {
        if (_s == Chars.wolverine) {
            return 0;
        } else if (_s == Chars.flash) {
            return 1;
        } else if (_s == Chars.catwoman) {
            return 2;
        } else if (_s == Chars.joker) {
            return 3; 
        }

        return 0;
    }

    /// <summary>
    /// The index wraps mod 4, so 5 gives flash. A negative index leaves a negative remainder,
    /// matches no branch and falls through to wolverine.
    /// </summary>
    public static string Index2CID(int _i) {
        _i = _i % 4;
        if (_i == 0) {
            return Chars.wolverine;
        } else if (_i == 1) {
            return Chars.flash;
        } else if (_i == 2) {
            return Chars.catwoman;
        } else if (_i == 3) {
            return Chars.joker;
        }

        return Chars.wolverine;
    }

    #region For Character Lock

    /// <summary>
    /// Returns the last dot-separated part of the bundle ID. An ID with no dot is returned whole.
    /// </summary>
    public static string GameID(string _bundleID) {
        string[] sp = _bundleID.Split('.');
        return sp[sp.Length - 1];
    }

    public static string GameID() {
        return GameID(PlatformSettings.currentPlatform.bundleID);
    }

    /// <summary>
    /// A character is locked when player data marks it locked, or when the game settings lock it
    /// for the game ID taken from the current platform's bundle ID.
    /// </summary>
    public static bool IsCharLocked(string _cID) {
        return PlayerData.Instance.IsCharLocked(_cID) || GameSettings.Instance.IsCharLockedByGameID(_cID, GameID(PlatformSettings.currentPlatform.bundleID));
    }

    /// <summary>
    /// This reads player data only, so a character can count as owned here and still be locked by
    /// IsCharLocked through the game-ID rule.
    /// </summary>
    public static bool IsCharOwned(string _cID) {
        return !(PlayerData.Instance.IsCharLocked(_cID));
    }

    #endregion

    #region Purchase Check

    /// <summary>
    /// Free, IAP and AD prices always pass. Coin and MPCoin each compare one balance, and Complex
    /// needs both balances. Any other type fails.
    /// </summary>
    public static bool IsAffordable(PriceData _price) {
        if (_price.type == PriceType.Free) {
            return true;
        }
        if (_price.type == PriceType.Coin) {
            return PlayerData.Instance.i_coins >= _price.i_coin;
        }
        if (_price.type == PriceType.MPCoin) {
            return PlayerData.Instance.i_mpCoins >= _price.i_mpCoin;
        }
        if (_price.type == PriceType.IAP) {
            return true;
        }
        if (_price.type == PriceType.Complex) {
            return (PlayerData.Instance.i_coins >= _price.i_coin) && 
                   (PlayerData.Instance.i_mpCoins >= _price.i_mpCoin);
        }
        if (_price.type == PriceType.AD) {
            return true;
        }

        return false;
    }



    /// <summary>
    /// True when the price was paid (or, for an IAP, the store purchase was started); false when it
    /// could not be paid.
    /// </summary>
    public static bool MakePurchase(PriceData _price, System.Action<CN_PB.Product, string> _success = null, System.Action _fail = null, System.Action _cancel = null) {
        // Unaffordable prices end here with _fail, so no branch below checks a balance again.
        if (!IsAffordable(_price)) {
            if (_fail != null) {
                _fail();
            }
            return false;
        }

        if (_price.type == PriceType.Free) {
            if (_success != null) {
                _success(null, null);
            }
            return true;
        }

        // The coins are deducted, saved and reported before _success runs, so the callback already
        // sees the new balance.
        if (_price.type == PriceType.Coin) {
            PlayerData.Instance.i_coins -= _price.i_coin;
            PlayerData.SaveAndWrite();
            ClientServerController.Instance.ReportG(true);
            if (_success != null) {
                _success(null, null);
            }
            return true;
        }

        if (_price.type == PriceType.MPCoin) {
            // The local MP coin balance is reduced only in dry-run mode or when not logged in.
            // When logged in, this method leaves it unchanged and still calls _success.
            if (ClientServerController.Instance.b_dryRun || !ClientServerController.Instance.b_isLoggedIn) {
                PlayerData.Instance.i_mpCoins -= _price.i_mpCoin;
                PlayerData.SaveAndWrite();
            }

            if (_success != null) {
                _success(null, null);
            }
            return true;
        }

        if (_price.type == PriceType.IAP) {
            // The coroutine runs on UICamera's event handler, because GameUtils is not a
            // MonoBehaviour. Returning true here only means the purchase was started; _success,
            // _fail or _cancel arrive later from IAPController.
            UICamera.eventHandler.StartCoroutine(MakeIAPPurchase(_price, _success, _fail, _cancel));
            return true;
        }

        if (_price.type == PriceType.Complex) {
            PlayerData.Instance.i_coins -= _price.i_coin;
            // ReportG runs only when coins were actually spent. MP coins follow the same logged-in
            // rule as the MPCoin branch, and a single save covers both balances.
            if (_price.i_coin > 0) {
                ClientServerController.Instance.ReportG(true);
            }

            if (ClientServerController.Instance.b_dryRun || !ClientServerController.Instance.b_isLoggedIn) {
                PlayerData.Instance.i_mpCoins -= _price.i_mpCoin;
            }
            PlayerData.SaveAndWrite();

            if (_success != null) {
                _success(null, null);
            }
            return true;
        }

        // An AD price passes IsAffordable but has no branch above, so it reaches this _fail and
        // returns false.
        if (_fail != null) {
            _fail();
        }
        return false;
    }

    // The store's product of a price: by its product string when set, otherwise by its product ID, as it is bought.
    public static CN_PB.Product GetIAPProduct(PriceData _price) {
        return string.IsNullOrEmpty(_price.s_iap) ? IAPController.GetInstance().getStoreKitProductByID(_price.s_iapID) : IAPController.GetInstance().getStoreKitProduct(_price.s_iap);
    }

    /// <summary>
    /// Waits one frame before starting the store purchase. It then buys quantity 1 by the product
    /// string when set, otherwise by product ID, the same choice GetIAPProduct makes.
    /// </summary>
    public static IEnumerator MakeIAPPurchase(PriceData _price, System.Action<CN_PB.Product, string> _success = null, System.Action _fail = null, System.Action _cancel = null) {
        yield return null;
        if (!string.IsNullOrEmpty(_price.s_iap)) {
            IAPController.GetInstance().purchaseProduct(_price.s_iap, 1, null, _success, _fail, _cancel);
        } else {
            IAPController.GetInstance().purchaseProductByID(_price.s_iapID, 1, null, _success, _fail, _cancel);
        }
    }

    #endregion

    [ContextMenu("Debug")]
    void d_debug() {
    }

}
