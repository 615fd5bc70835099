/*
 * Holds the inspector-assigned art for characters, themes, games and IAP bundles, and returns it
 * by string ID. Awake turns the character and theme lists into dictionaries, which the getters
 * then index directly. Skin images are chosen by the last digit of the skin ID. Tile, building and
 * light sprites are chosen by level, clamped into sixteen slots. Demo video IDs come from a
 * default list that Start replaces when remote config supplies one.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;

/// <summary>A central location storing Image of Characters.
/// </summary>
public class ResourceController : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static ResourceController Instance { get; private set; }

    #region Indicator.
    [Space(20f)]
    public List<CharEntry> l_chars;
    #endregion

    public Texture2D tex_US;
    public Texture2D tex_UK;

    /// <summary>
    /// GetGameStoreURL returns this for every game ID.
    /// </summary>
    public string s_us_url = "https://play.google.com/store/apps/details?id=net.ixnonia.google.countryCreatorUS";

	[Space(20f)]
	public List<ThemeEntry> l_themes;
	/// <summary>
	/// Built in Awake from l_themes and keyed by s_ID; the getters index it directly, so a theme
	/// missing from it throws KeyNotFoundException.
	/// </summary>
	public Dictionary<string, ThemeEntry> d_themes;

	[Space(20f)]
	public List<Sprite> l_spr_stone;
	public List<Sprite> l_spr_bomb;
	public List<Sprite> l_spr_indicator_highlight;
	public List<Sprite> l_spr_indicator_tag;

    /// <summary>
    /// Default demo-video table, in which each entry pairs a character ID and index with a video
    /// ID; Start replaces the whole list when remote config has "ytDemo".
    /// </summary>
    public List<YTEntry> l_ytEntries = new List<YTEntry>() { 
        // Hulk.
        new YTEntry { s_cID = "c1", i_index = 0, s_ytID = "_LNXSeJXhgY" },
        new YTEntry { s_cID = "c1", i_index = 1, s_ytID = "wDv6ITJtcws" },

        // Wolverine.
        new YTEntry { s_cID = "c2", i_index = 0, s_ytID = "1ur5osfUQO8" },
        new YTEntry { s_cID = "c2", i_index = 1, s_ytID = "_EE5-VHJYtA" },

        // Flash.
        new YTEntry { s_cID = "c3", i_index = 0, s_ytID = "-o1fPrl_ZNs" },
        new YTEntry { s_cID = "c3", i_index = 1, s_ytID = "3COshFyx5V0" },
        new YTEntry { s_cID = "c3", i_index = 2, s_ytID = "UTQh7feuW30" },

        // Joker.
        new YTEntry { s_cID = "c4", i_index = 0, s_ytID = "d1pTxhnpaBc" },
        new YTEntry { s_cID = "c4", i_index = 1, s_ytID = "iT5gHRjCb2A" },
        new YTEntry { s_cID = "c4", i_index = 2, s_ytID = "kyeQmkhrssE" }
    };

    public List<IAPBundleEntry> l_bundle = new List<IAPBundleEntry>();

    /// <summary>
    /// Keyed by "c" plus the entry's numeric ID, e.g. i_ID 3 becomes "c3".
    /// </summary>
    private Dictionary<string, CharEntry> d_chars;

    public IAPBundleEntry GetBundle(string _ID) {
        // Returns null when no bundle has the ID; when several do, the first one wins.
        return l_bundle.Find(__x => __x.ID == _ID);
    }

    /// <summary>Gets the Yt demo video ID.
    /// <param name="_i">Index.
    public string GetYTID(string _cID, int _index) {
        // Returns string.Empty when no entry matches both the character and the index.
        YTEntry _yt = l_ytEntries.Find(__x => __x.s_cID == _cID && __x.i_index == _index);
        if (_yt != null)
            return _yt.s_ytID;
        return string.Empty;
    }

    [ContextMenu("YT")]
    public void YT() {
        // Logs the list as JSON, URL-escaped, at error level.
        Debug.LogError(System.Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(l_ytEntries)));
    }

    /// <summary>Gets the Gem trail color.
	public Color GetGemTrailColor(string _theme) {
        return d_themes[_theme].color_gem_trail;
    }

    /// <summary>Gets the highlight.
	/// <param name="_theme">City, Russian.
    /// <param name="_index">
    ///     1 = Gem.
    ///     2 = Chaos.
    ///     3 = City.
    ///     4 = Science.
    ///     5 = Nature.
    ///     6 = Bonus3.
    /// </param>
	public Sprite GetIndicatorHighlight(string _theme, int _index) {
		// Reads the theme entry's own list, not this component's top-level sprite lists, and uses
		// the index unchanged.
		return d_themes[_theme].l_spr_indicator_highlight[_index];
	}

	/// <summary>Gets the gem animation.
	/// 
	/// <param name="_theme">City, Russian.
    /// <param name="_index">
    ///     1 = Gem.
    ///     2 = Chaos.
    ///     3 = City.
    ///     4 = Science.
    ///     5 = Nature.
    ///     6 = Bonus3.
    /// </param>
	public Sprite GetIndicatorTag(string _theme, int _index) {
		return d_themes[_theme].l_spr_indicator_tag[_index];
	}

    /// <summary>Gets the sprite.
	/// <param name="_theme">City, Russian.
	/// <param name="_belong">
	///		-1 = Empty.
	///			0 = Shrine.
	///			1 = City.
	///			2 = Science.
	///			3 = Rural.
	///		3 = Player 3.
	///	</param>
	public Sprite GetStoneSprite(string _theme, int _belong) {
		// -1 maps to the fifth sprite (index 4); any other value maps to index _belong - 1, e.g. 2
		// gives index 1.
		if (_belong == -1) {
			return d_themes[_theme].l_spr_stone[4];
		}
		return d_themes[_theme].l_spr_stone[_belong - 1];
	}

    /// <summary>Gets the Bomb sprite.
	/// <param name="_bID">
    ///     30011 = Red Urban.
    ///     30012 = Red Science.
    ///     30013 = Red Rural.
    ///     30021 = Blue Urban.
    ///     30022 = Blue Science.
    ///     30023 = Blue Rural.
	///	</param>
	public Sprite GetBombSprite(string _theme, int _bID) {
        // The result of GameUtils.Bomb2Index is treated as 1-based.
        return d_themes[_theme].l_spr_bomb[GameUtils.Bomb2Index(_bID) - 1];
    }

	//== Character.
    /// <summary>Gets the character basic image.
    public Texture2D GetCharBasicImage(string _ID, string _sID = null) {
        // Null or empty skin IDs use the first image. Otherwise the skin ID's last character must
        // be a digit, and it picks a 1-based image, e.g. "s1_3" gives index 2; a non-digit makes
        // int.Parse throw FormatException.
        if (string.IsNullOrEmpty(_sID))
            return d_chars[_ID].l_basic[0];
        return d_chars[_ID].l_basic[int.Parse(_sID[_sID.Length - 1].ToString()) - 1];
    }

    /// <summary>Gets the character full image.
    public Texture2D GetCharSkinImage(string _ID, string _sID) {
        if (string.IsNullOrEmpty(_sID))
            return d_chars[_ID].l_full[0];
        // Uses the same last-digit rule as GetCharBasicImage, applied to the full images.
        return d_chars[_ID].l_full[int.Parse(_sID[_sID.Length - 1].ToString()) - 1];
    }

    /// <summary>Gets the character icon.
    public Texture2D GetCharIcon(string _ID, string _sID = null) {
        if (string.IsNullOrEmpty(_sID))
            return d_chars[_ID].l_small[0];
        // Uses the same last-digit rule, applied to the small icons.
        return d_chars[_ID].l_small[int.Parse(_sID[_sID.Length - 1].ToString()) - 1];
    }

    /// <summary>Gets the character circle icon.
    public Texture2D GetCharCircleIcon(string _ID, string _sID) {
        if (string.IsNullOrEmpty(_sID))
            return d_chars[_ID].l_circle[0];
        // Uses the same last-digit rule, applied to the circle icons.
        return d_chars[_ID].l_circle[int.Parse(_sID[_sID.Length - 1].ToString()) - 1];
    }
    
    /// <summary>Gets the character name.
    public string GetCharName(string _ID, string _sID = null) {
            // Builds a localization key from the last character of each ID, e.g. "c3" with "s3_2"
            // gives "char_us_3_skin_2"; a null skin uses '1'.
            return Localization.Get(string.Format("char_us_{0}_skin_{1}", _ID[_ID.Length - 1], _sID == null ? '1' : _sID[_sID.Length - 1]));
    }

    //== Game.
    /// <summary>Gets the ID's store url.
    public string GetGameStoreURL(string _ID) {
        if (_ID == Games.US)
            return s_us_url;
        return s_us_url;
	}

    /// <summary>Gets the ID's store icon.
    public Texture2D GetGameIcon(string _ID) {
        // US and UK have their own textures; any other ID gets the US texture.
        if (_ID == Games.US)
            return tex_US;
        if (_ID == Games.UK)
            return tex_UK;
        return tex_US;
    }

    //== Tile.
    public Sprite GetTileBaseSprite(string _theme) {
        // A null or empty theme falls back to "US". For "RU", each call picks one of two empty
        // tiles with equal chance, so repeated calls can differ.
        if (string.IsNullOrEmpty(_theme)) _theme = "US";
        if (_theme == "RU") {
            return Random.value < 0.5f ? d_themes[_theme].tile_empty : d_themes[_theme].tile_empty2;
        }
        return d_themes[_theme].tile_empty;
    }

    public Sprite GetTileSprite(string _theme, int _lvl) {
        if (string.IsNullOrEmpty(_theme)) _theme = "US";
        if (_lvl <= 0) return GetTileBaseSprite(_theme);
        // Level 1 maps to index 0, and levels past 16 reuse index 15, e.g. level 20 reads index
        // 15.
        return d_themes[_theme].l_tile[Mathf.Clamp(_lvl - 1, 0, 15)];
    }

    //== Building.
    public Sprite GetBuildingSprite(string _theme, int _lvl) {
        if (string.IsNullOrEmpty(_theme)) _theme = "US";
        
        // Unlike tiles, level 0 or below is clamped to the first building rather than falling back
        // to a base sprite.
        return d_themes[_theme].l_building[Mathf.Clamp(_lvl - 1, 0, 15)];
    }

    public Sprite GetBuildingLightSprite(string _theme, int _lvl) {
		if (string.IsNullOrEmpty(_theme)) _theme = "US";
        // Uses the same clamping as buildings, applied to the light sprites.
        return d_themes[_theme].l_light[Mathf.Clamp(_lvl - 1, 0, 15)];
    }

    #region Unity.
    public void addListeners() {
    }

    public void removeListeners() {
    }
    #endregion

    #region Unity.
    private void Awake() {
		Instance = this;

        // Both dictionaries must exist before any getter runs, which is why they are built in
        // Awake.
        d_chars = Utils.ListToDictionary(l_chars, __x => "c" + __x.i_ID);
        d_themes = Utils.ListToDictionary(l_themes, __x => __x.s_ID);
    }

    private void Start() {
        addListeners();

        // Remote JSON, when present, replaces the default entries entirely.
        string _s = AppConfigController.GetInstance().getCustomData<string>("ytDemo");
        if (_s != null) {
            l_ytEntries = Newtonsoft.Json.JsonConvert.DeserializeObject<List<YTEntry>>(_s);
        }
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
        // Appends four CharEntries that copy the texture lists of the first four. Each i_ID is the
        // list count after adding, so with four existing entries the copies get 5 to 8.
        for (int i = 0; i < 4; i++) {
            CharEntry _char = new CharEntry();
            l_chars.Add(_char);
            _char.i_ID = l_chars.Count;
            _char.l_basic = new List<Texture2D>();
            for (int j = 0; j < l_chars[i].l_basic.Count; j++) {
                _char.l_basic.Add(l_chars[i].l_basic[j]);
            }

            _char.l_full = new List<Texture2D>();
            for (int j = 0; j < l_chars[i].l_full.Count; j++) {
                _char.l_full.Add(l_chars[i].l_full[j]);
            }
            _char.l_circle = new List<Texture2D>();
            for (int j = 0; j < l_chars[i].l_circle.Count; j++) {
                _char.l_circle.Add(l_chars[i].l_circle[j]);
            }
            _char.l_small = new List<Texture2D>();
            for (int j = 0; j < l_chars[i].l_small.Count; j++) {
                _char.l_small.Add(l_chars[i].l_small[j]);
            }
        }

        // Sorts each theme's building and light sprites by asset name, so list position, which the
        // level getters use as the index, follows the names.
        for (int i = 0; i < l_themes.Count; i++) {
            l_themes[i].l_building.Sort((__a, __b) => __a.name.CompareTo(__b.name));
            l_themes[i].l_light.Sort((__a, __b) => __a.name.CompareTo(__b.name));
        }
    }
    #endregion

    /// <summary>
    /// Textures for one character; each list is indexed by skin number minus one.
    /// </summary>
    [System.Serializable]
    public class CharEntry {
        public int i_ID;
        public List<Texture2D> l_basic;
        public List<Texture2D> l_full;
        public List<Texture2D> l_circle;
        public List<Texture2D> l_small;
    }

    /// <summary>
    /// Art for one theme; the getters read l_tile, l_building and l_light only at indices 0 to 15,
    /// and l_spr_stone needs at least five sprites for the empty slot.
    /// </summary>
    [System.Serializable]
	public class ThemeEntry {
		public string s_ID;

		public List<Sprite> l_tile;
		public List<Sprite> l_building;
        public List<Sprite> l_light;
		public Sprite tile_empty;
		public Sprite tile_empty2;

		public List<Sprite> l_spr_stone;
		public List<Sprite> l_spr_bomb;
		public List<Sprite> l_spr_indicator_highlight;
		public List<Sprite> l_spr_indicator_tag;

        public Color color_gem_trail;
	}

    /// <summary>
    /// Identifies a demo video by character ID and index, since GetYTID matches on both.
    /// </summary>
    [System.Serializable]
    public class YTEntry {
        public string s_cID;
        public int i_index;
        public string s_ytID;
    }

    /// <summary>
    /// Looked up by ID through GetBundle.
    /// </summary>
    [System.Serializable]
    public class IAPBundleEntry {
        public string ID;
        public Texture tex;
        public string s_sprName;
        public string s_title;
        public string s_desc;

        [Space(20f)]
        public Texture tex_poster;

        public UIAtlas atlas_poster_title;
        public string s_poster_title;
        public UIAtlas atlas_poster_desc;
        public string s_poster_desc;
    }
}
