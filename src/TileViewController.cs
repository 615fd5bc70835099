/*
 * Keeps the on-screen board of tile views in step with the game model by reacting to events from
 * GameController and InputController: moves, creates, removes, upgrades, swaps, shuffles and undo
 * stacks. Each handler updates two indexes: the grid array tileViews (cell to view) and the ID map
 * d_tileViews with its key list. It takes views from, or returns them to, per-type pools, starts
 * DOTween sequences tagged "tiles", and keeps an active-animation ID for about a second. Move
 * handling has two stages. HandleMoveEvent fills one of five rotating slots, and a timer polled in
 * Update later runs __handle_mov_1 to play that slot's destroy, merge and create effects. One of
 * Init, InitFromProgress or InitFromPlayer must run before events arrive, because they set the
 * board size and build the base cells.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ixnonia;
using UnityEngine;

public class TileViewController : MonoBehaviour
{
    #region VARIABLES
    /// <summary>
    /// Static hooks for other components. OnStoneReduce receives a tile transform and a stone-level
    /// amount, OnBombReduce fires for every bomb on the board at each handled move, and OnMerge
    /// receives the merged tile, its level and whether a stone was reduced earlier in the same
    /// effect pass.
    /// </summary>
    public static Action<Transform, int> OnStoneReduce;
    public static Action<Transform> OnBombReduce;
    public static Action<Transform, int, bool> OnMerge;
    /// <summary>
    /// Raised once per effect pass that has at least one merge; the flag is true when any merged
    /// level has a positive entry in GameSettings.l_coins.
    /// </summary>
    public static Action<bool> OnAnyMerge;
    public static Action<Transform> OnTileRemovedForSkill;


    /// <summary>
    /// One pool per tile type. GetTileFromPool and ReturnTileToPool both choose the pool from
    /// GameUtils.GetTileType of a level, so a view must still carry the level it was taken with
    /// when it is returned.
    /// </summary>
    [Space(20)] 
    public TileViewPool pool_buildings;
    public TileViewPool pool_stones;
    public TileViewPool pool_diamonds;
    public TileViewPool pool_bombs;

    /// <summary>
    /// Drop-indicator pools hand out their items round-robin; see IndicatorPool.Get.
    /// </summary>
    [Space(20)] 
    public IndicatorPool pool_tags;
    public IndicatorPool pool_highlight;

    [Space(20)] 
    public TweenTransformVariant twn_swap;
    public TweenScale twn_swap_scale;

    [Space(20)] 
    public TileView prefab_tile_building;
    public TileView prefab_tile_base;
    public TileSelectorView prefab_tile_selector;
    public TileView prefab_tile_stone;
    public TileView prefab_tile_diamond;
    public TileView prefab_tile_bomb;
    public TileView prefab_tile_indicator;

    public Transform parent_indicator_item;
    public ItemDropIndicator prefab_tile_indicator_item;
    public ItemDropIndicator prefab_tile_indicator_tag;
    public ItemDropIndicator prefab_tile_indicator_hightlight;

    /// <summary>
    /// Offset added to every value BaseLogicalDepth returns, which shifts all tile, base, selector
    /// and indicator depths together.
    /// </summary>
    [Space(20)] 
    public int i_startingDepth;

    /// <summary>
    /// Cell anchors in row-major order. trans_tile reads them with a row width of 4 when there are
    /// exactly 16 anchors, and 5 otherwise.
    /// </summary>
    public List<Transform> trans_tiles;
    /// <summary>
    /// All four grids start as 5x5. InitStaticTiles reallocates tileViews_base and tileViews to
    /// size_x by size_y; the selector and indicator grids keep their 5x5 size.
    /// </summary>
    TileView[,] tileViews_base = new TileView[5, 5];
    TileView[,] tileViews = new TileView[5, 5];
    TileSelectorView[,] tileViews_selector = new TileSelectorView[5, 5];
    TileView[,] tileViews_indicator = new TileView[5, 5];
    /// <summary>
    /// Views by tile ID. _keys_d_tileViews mirrors the keys as a list so loops can index them.
    /// Every add and remove must touch both collections, or later lookups through the key list
    /// fail.
    /// </summary>
    Dictionary<string, TileView> d_tileViews = new Dictionary<string, TileView>();
    List<string> _keys_d_tileViews = new List<string>();

    // Supports multiple indicators for tiles
    List<Indicator> _l_indicators = new List<Indicator>();
    /// <summary>
    /// Indicator state. _l_indicators holds every scheduled indicator counting down. An indicator
    /// turns active in the lookups below once it has less than 2 seconds left, and its tag and
    /// highlight views live in the view dictionaries and lists that follow.
    /// </summary>
    Dictionary<int, Indicator> _d_activeIndicatorsByID = new Dictionary<int, Indicator>();
    Dictionary<int, List<Indicator>> _d_activeIndicatorsByTile = new Dictionary<int, List<Indicator>>();
    List<Indicator> _l_activeIndicators = new List<Indicator>();
    Dictionary<int, ItemDropIndicator> _d_activeIndicatorViewByID = new Dictionary<int, ItemDropIndicator>();
    List<ItemDropIndicator> _l_activeIndicatorView = new List<ItemDropIndicator>();
    Dictionary<int, ItemDropIndicator> _d_activeIndicatorTileViewByTile = new Dictionary<int, ItemDropIndicator>();
    List<ItemDropIndicator> _l_activeIndicatorTileView = new List<ItemDropIndicator>();

    // Move Events
    List<MoveEvent> _l_mov = new List<MoveEvent>() { null, null, null, null, null };
    /// <summary>
    /// Five parallel slots indexed by _pool_index. HandleMoveEvent clears and fills one slot, and
    /// __handle_mov_1 reads the same slot after the move tween. A slot is reused on the sixth move
    /// after it, so up to five moves can be waiting for their effects.
    /// </summary>
    List<List<LevelEventInfo>> _ls_lvlingInfos = new List<List<LevelEventInfo>>() { new List<LevelEventInfo>(16), new List<LevelEventInfo>(16), new List<LevelEventInfo>(16), new List<LevelEventInfo>(16), new List<LevelEventInfo>(16) };
    List<List<TileView>> _ls_removingViews = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_removingViewsBySkill = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_destroyingViews = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_destroyingViewsBySkill = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_newViews_merged = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_newViews_created = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_newViews_createdBySkill = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };
    List<List<TileView>> _ls_newViews_created_immediate = new List<List<TileView>>() { new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16), new List<TileView>(16) };

    /// <summary>
    /// Sound names; one of each set is picked at random for every move and every merge.
    /// </summary>
    string[] _moveSFX = new string[] { "move0", "move1", "move2", "move3" };
    string[] _mergeSFX = new string[] { "merge0", "merge1", "merge2", "merge3" };

    /// <summary>
    /// Ten timer entries each for deferred move effects (pool) and for ending animation windows
    /// (anim). A negative or zero timer marks a free entry. If all ten entries in a list are
    /// counting down, a new request finds no free entry and is not recorded.
    /// </summary>
    public List<MovCleanUp> l_mov_cleanup_pool = new List<MovCleanUp>() { new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp() };
    public List<MovCleanUp> l_mov_cleanup_anim = new List<MovCleanUp>() { new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp(), new MovCleanUp() }; 
    /// <summary>
    /// Timer entry polled by UpdateMovCleanupSchedule. _i carries a slot index or an animation ID,
    /// and _timer holds the seconds left.
    /// </summary>
    public class MovCleanUp
    {
        public int _i;
        public float _timer = -1;
    }

    // Add Indicator Schedule
    List<int> _active_indicators = new List<int>();
    List<int> _active_indicators_index = new List<int>();
    List<int> _active_indicators_bomb = new List<int>();
    List<int> _active_indicators_stone = new List<int>();

    [Space(20)]
    public List<LightSchedule> l_lightSch = new List<LightSchedule>();
    /// <summary>
    /// Night-light settings for one building level, looked up at index level - 1 and clamped to the
    /// last entry. The two ranges are randomized into each tile's own night start and end,
    /// b_alwaysOn keeps the lights on, and f_night_show_chance is the probability that lights turn
    /// on when a tile's night starts.
    /// </summary>
    [System.Serializable]
    public class LightSchedule
    {
        public Range_Float range_night_start;
        public Range_Float range_night_end;
        public bool b_alwaysOn;
        public float f_night_show_chance = 1;
    }

    /// <summary>
    /// Animation durations in seconds shared by the move, rotation, swap and reverse handlers.
    /// </summary>
    public float f_timer;

    [Space(20)]
    public bool b_showLevel;

    // DOTween
    public float f_rotTime { get { return 0.3f; } }
    /// <summary>
    /// The move-effect stage runs f_movTime (0.15 s) after HandleMoveEvent, and undo sequences wait
    /// f_spawnTime (0.21 s) before sliding tiles back.
    /// </summary>
    public float f_movTime { get { return 0.15f; } }
    public float f_swpTime { get { return 0.3f; } }
    public float f_spawnTime { get { return 0.21f; } }
    /// <summary>
    /// Maps grid coordinates to an anchor. With 16 anchors, (2, 3) gives index 3*4+2 = 14; with 25
    /// anchors it gives 3*5+2 = 17.
    /// </summary>
    public Transform trans_tile(int _x, int _y)
    {
        if (trans_tiles.Count == 16)
        {
            return trans_tiles[(_y)*4+(_x)];
        }
        return trans_tiles[(_y)*5+(_x)];
    }

    [Space(20)]
    public GameObject go_parent;
    public GameObject go_shadow;

    /// <summary>
    /// PlayGameOver pulls its color halfway toward gray; UpdateShadowColor sets it with a fixed
    /// alpha of 150/255.
    /// </summary>
    public UITexture tex_shadow;

    [Space(20)]
    public UITweenerAnimation anim;

    [Space(20)]
    public Color color_sky;

    /// <summary>
    /// Source of the day/night value read by UpdateNight and of the tint applied to new tiles and
    /// read by UpdateColor.
    /// </summary>
    public UIGradientAnimation sky;
    public Range_Float range_night_start;
    public Range_Float range_night_end;

    /// <summary>
    /// i_activeID is a counter, and l_activeAnimations lists the IDs of animation windows still
    /// running. Each handler adds an ID and removes it after a delay, so the list is non-empty
    /// while tile effects play.
    /// </summary>
    public int i_activeID;
    public List<int> l_activeAnimations = new List<int>();

    [Space(20)]
    public Color color_selection;
    public Color color_selected;
    public Color color_cannot_select;

    /// <summary>
    /// Selection-overlay state. v2_selected_1 and v2_selected_2 hold (-1, -1) when nothing is
    /// selected, and l_showingSelectionExcludes holds the cells whose selectors are hidden.
    /// </summary>
    public bool b_showingSelection;
    public GC.GC_Power.Type i_showingSelectionType;
    public List<Vector2> l_showingSelectionExcludes;
    public Vector2 v2_selected_1;
    public Vector2 v2_selected_2;

    public TweenColor twn_color_selection;
    public TweenColor twn_color_selected;

    [Space(20)]
    public TileHoleView holeView;

    /// <summary>
    /// In multiplayer the theme comes from the local player, so each board shows that player's
    /// theme; otherwise it comes from ThemeController.
    /// </summary>
    public string s_theme 
    {
        get 
        {
            return b_mp ? GameController.Instance.gc_multiplayer.selfPlayer.s_theme : ThemeController.Instance.s_theme;
        }
    }

    /// <summary>
    /// Picks between mat_mp and mat_sp for every sprite this controller sets up, and selects where
    /// s_theme is read from.
    /// </summary>
    public bool b_mp = false;
    public Material mat_sp;
    public Material mat_mp;

    /// <summary>
    /// Board size, set by Init, InitFromProgress or InitFromPlayer before any grid is built or
    /// scanned.
    /// </summary>
    public int size_x;
    public int size_y;

    public TestSpriteLogger shadow_mover;
    TileSelectorView currentSelectedView;
    /// <summary>
    /// _i_indicatorID increments for each queued indicator. b_gameover darkens the tint in
    /// UpdateColor. _pool_index is the next move slot to fill.
    /// </summary>
    int _i_indicatorID;
    bool b_gameover;
    int _pool_index;

    #endregion

    #region VIEW_MANAGER

    /// <summary>
    /// Takes a view from the pool that matches the level's tile type and dresses it for the current
    /// theme and material. A building view is re-initialised and shows its base tile sprite only at
    /// level 1. Above GameSettings.i_levels it also gets the excess through SetAdditional, so with
    /// i_levels 12 a level of 14 passes 2. If no pool matches, or the pool is exhausted and returns
    /// null, r_view is still null at the shared assignments below and they throw.
    /// </summary>
    public TileView GetTileFromPool(int _level)
    {
        TileView r_view = null;
        if (GameUtils.GetTileType(_level) == TileType.Building)
        {
            r_view = pool_buildings.Get();
            r_view.Init();
            if (r_view.spr_tile != null) r_view.spr_tile.enabled = (_level == 1);
            if (_level > GameSettings.Instance.i_levels)
            {
                r_view.SetAdditional(_level - GameSettings.Instance.i_levels);
            }
            if (r_view.spr_tile != null) r_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level);
            r_view.spr_building.sprite = ResourceController.Instance.GetBuildingSprite(s_theme, _level);
            r_view.spr_light.sprite = ResourceController.Instance.GetBuildingLightSprite(s_theme, _level);
            if (r_view.spr_tile_white != null) r_view.spr_tile_white.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level);
            r_view.spr_building_white.sprite = ResourceController.Instance.GetBuildingSprite(s_theme, _level);
            if (r_view.spr_tile != null) r_view.spr_tile.material = b_mp ? mat_mp : mat_sp;
            if (r_view.spr_tile_white != null) r_view.spr_tile_white.material = b_mp ? mat_mp : mat_sp;
            r_view.spr_building.material = r_view.spr_building_white.material = r_view.spr_light.material = b_mp ? mat_mp : mat_sp;
        }
        else if (GameUtils.GetTileType(_level) == TileType.Stone)
        {
            r_view = pool_stones.Get();
            r_view.SetStoneLevel(_level);
            r_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level);
        }
        else if (GameUtils.GetTileType(_level) == TileType.Diamond)
        {
            r_view = pool_diamonds.Get();
            r_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level);
        }
        else if (GameUtils.GetTileType(_level) == TileType.Bomb)
        {
            r_view = pool_bombs.Get();
            r_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level);
        }
        // Every view leaves here linked back to this controller, with no ghost controller set.
        r_view.s_theme = s_theme;
        r_view.view_controller = this;
        r_view.view_controller_ghost = null;
        return r_view;
    }

    /// <summary>
    /// Routes a view back to its pool by the type of its current i_lvl. A level whose type matches
    /// none of the four branches leaves the view untouched.
    /// </summary>
    public void ReturnTileToPool(TileView _view)
    {
        int _level = _view.i_lvl;
        if (GameUtils.GetTileType(_level) == TileType.Building)
        {
            pool_buildings.Return(_view);
        }
        else if (GameUtils.GetTileType(_level) == TileType.Stone)
        {
            pool_stones.Return(_view);
        }
        else if (GameUtils.GetTileType(_level) == TileType.Diamond)
        {
            pool_diamonds.Return(_view);
        }
        else if (GameUtils.GetTileType(_level) == TileType.Bomb)
        {
            pool_bombs.Return(_view);
        }
    }

    /// <summary>
    /// Hides views that are still active but no longer marked in use, in every pool; the in-use
    /// flags are not changed.
    /// </summary>
    public void ReturnUnusedToPool()
    {
        pool_buildings.ReturnUnusedToPool();
        pool_bombs.ReturnUnusedToPool();
        pool_stones.ReturnUnusedToPool();
        pool_diamonds.ReturnUnusedToPool();
    }

    /// <summary>
    /// Marks every pooled view free and hides it, whatever its state. Views stay under their
    /// current parents.
    /// </summary>
    public void ReturnAllToPool()
    {
        pool_buildings.ReturnAllToPool();
        pool_bombs.ReturnAllToPool();
        pool_stones.ReturnAllToPool();
        pool_diamonds.ReturnAllToPool();
    }

    /// <summary>
    /// Drops every view reference held by this controller and frees all pooled views. Init and the
    /// other setup methods call it before rebuilding the board.
    /// </summary>
    public void RemoveAllTiles()
    {
        for(int i = 0; i < size_x - 1; i ++)
        {
            for(int j = 0; j < size_y - 1; j ++)
            {
                tileViews[i, j] = null;
            }
        }
        d_tileViews.Clear();
        _keys_d_tileViews.Clear();
        pool_buildings.ReturnAllToPool();
        pool_stones.ReturnAllToPool();
        pool_diamonds.ReturnAllToPool();
        pool_bombs.ReturnAllToPool();
    }

    #endregion

    #region DEPTHS

    /// <summary>
    /// Gives every cell its resting depth from the LEFT formula and puts the base one step below
    /// the tile in the same cell. It clears the moving flag so indicators also return to resting
    /// depths. Called after moves, shuffles and swaps settle.
    /// </summary>
    [ContextMenu("Update Depth")]
    public void UpdateLogicalDepth_Static_All()
    {
        _b_lastLogicalDepthIsMoving = false;
        for(int _y = 0; _y < size_y; _y ++)
        {
            for(int _x = 0; _x < size_x; _x ++)
            {
                TileView _tile_base = tileViews_base[_x, _y];
                TileView _tile = tileViews[_x, _y];
                if (_tile_base != null) _tile_base.UpdateLogicalDepth(BaseLogicalDepth(_x, _y) - 1);
                if (_tile != null) _tile.UpdateLogicalDepth(BaseLogicalDepth(_x, _y));
            }
        }
        UpdateLogicalDepth_Indicator_All();
    }
    /// <summary>
    /// Last depth mode. UpdateLogicalDepth_Indicator reads these so that indicators created
    /// mid-move follow the move's depths.
    /// </summary>
    bool _b_lastLogicalDepthIsMoving;
    MoveEvent _lastLogicalDepthMove;
    /// <summary>
    /// Applies move-time depths to every tile through the key list and rebases base cells on the
    /// move direction. Indicators then follow the same move.
    /// </summary>
    public void UpdateLogicalDepth_Moving_All(MoveEvent _mov)
    {
        _b_lastLogicalDepthIsMoving = true;
        _lastLogicalDepthMove = _mov;
        for (int _i = 0; _i < _keys_d_tileViews.Count; _i ++)
        {
            UpdateLogicalDepth_Moving(_mov, d_tileViews[_keys_d_tileViews[_i]]);
        }
        for(int _y = 0; _y < size_y; _y ++)
        {
            for(int _x = 0; _x < size_x; _x ++)
            {
                TileView _tile_base = tileViews_base[_x, _y];
                if (_tile_base != null) _tile_base.UpdateLogicalDepth(BaseLogicalDepth(_mov.direction, _x, _y));
            }
        }
        UpdateLogicalDepth_Indicator_All();
    }
    /// <summary>
    /// Move-time depth for one tile. For LEFT and DOWN, a merging tile gets base + 11, a tile in a
    /// moved row or column gets base + 10 and any other tile gets base + 1; RIGHT and UP always add
    /// 1. With i_startingDepth 0 and a LEFT move, a tile at (1, 2) in a moved row gets 48 - 32 + 4
    /// + 10 = 30.
    /// </summary>
    public void UpdateLogicalDepth_Moving(MoveEvent _mov, TileView _view, bool _forceIsMerge = false)
    {
        int _x = _view.x;
        int _y = _view.y;
        int depth = 0;
        if (_mov.direction == MoveDirection.LEFT)
        {
            if (_forceIsMerge)
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 9 + 2;
            }
            else if (_mov.l_movedRow.Contains(_y))
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 8 + 2;
            }
            else
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
            }
        }
        else if (_mov.direction == MoveDirection.RIGHT)
        {
            depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
        }
        else if (_mov.direction == MoveDirection.UP)
        {
            depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
        }
        else if (_mov.direction == MoveDirection.DOWN)
        {
            if (_forceIsMerge)
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 9 + 2;
            }
            else if (_mov.l_movedCol.Contains(_x))
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 8 + 2;
            }
            else
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
            }
        }
        _view.UpdateLogicalDepth(depth);
    }
    /// <summary>
    /// Re-depths every active tag view and highlight view using the current static or moving mode.
    /// </summary>
    public void UpdateLogicalDepth_Indicator_All()
    {
        for (int _i = 0; _i < _l_activeIndicatorView.Count; _i ++)
        {
            UpdateLogicalDepth_Indicator(_l_activeIndicatorView[_i]);
        }
        for (int _i = 0; _i < _l_activeIndicatorTileView.Count; _i ++)
        {
            UpdateLogicalDepth_Indicator(_l_activeIndicatorTileView[_i]);
        }
    }
    /// <summary>
    /// Decodes the indicator's tile index into coordinates and applies the moving depth of the last
    /// move, or the static depth.
    /// </summary>
    public void UpdateLogicalDepth_Indicator(ItemDropIndicator _inc)
    {
        Vector2 _v2 = GameUtils.Int2Tile(_inc.tile);
        if (_b_lastLogicalDepthIsMoving)
        {
            UpdateLogicalDepth_Moving_Indicator(_v2, _lastLogicalDepthMove, _inc);
        }
        else
        {
            _inc.SetDepth(BaseLogicalDepth((int)_v2.x, (int)_v2.y));
        }
    }
    /// <summary>
    /// Same depth rules as UpdateLogicalDepth_Moving, applied to an indicator view with a second
    /// SetDepth argument of 0.
    /// </summary>
    public void UpdateLogicalDepth_Moving_Indicator(Vector2 _v2, MoveEvent _mov, ItemDropIndicator _view, bool _forceIsMerge = false)
    {
        int _x = (int)_v2.x;
        int _y = (int)_v2.y;
        int depth = 0;
        if (_mov.direction == MoveDirection.LEFT)
        {
            if (_forceIsMerge)
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 9 + 2;
            }
            else if (_mov.l_movedRow.Contains(_y))
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 8 + 2;
            }
            else
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
            }
        }
        else if (_mov.direction == MoveDirection.RIGHT)
        {
            depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
        }
        else if (_mov.direction == MoveDirection.UP)
        {
            depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
        }
        else if (_mov.direction == MoveDirection.DOWN)
        {
            if (_forceIsMerge)
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 9 + 2;
            }
            else if (_mov.l_movedCol.Contains(_x))
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 8 + 2;
            }
            else
            {
                depth = BaseLogicalDepth(_mov.direction, _x, _y) + 1;
            }
        }
        _view.SetDepth(depth, 0);
    }

    #endregion

    #region MOVEMENT_EFFECTS

    /// <summary>
    /// Applies a move to the views at once and defers its visual effects. Rotation moves are handed
    /// to HandleRotateEvent with the opposite of b_rotateClockwise, and nothing else runs.
    /// Otherwise the shadow plays the direction and depths switch to move mode. Moving tiles start
    /// their tweens, and merged, created and removed views are sorted into the current slot. The
    /// slot index is captured before _pool_index advances, so the deferred stage reads this move's
    /// lists.
    /// </summary>
    public void HandleMoveEvent(MoveEvent _ev)
    {
        if (_ev.b_rotate)
        {
            HandleRotateEvent(!_ev.b_rotateClockwise);
            return;
        }

        if (shadow_mover != null)
        {
            switch(_ev.direction)
            {
                case MoveDirection.LEFT:
                    shadow_mover.PlayLeft();
                    break;
                case MoveDirection.RIGHT:
                    shadow_mover.PlayRight();
                    break;
                case MoveDirection.UP:
                    shadow_mover.PlayUp();
                    break;
                case MoveDirection.DOWN:
                    shadow_mover.PlayDown();
                    break;
            }
        }

        UpdateLogicalDepth_Moving_All(_ev);
        // The slot's lists are cleared here, which drops anything left from the move that used
        // this slot five moves earlier.
        _l_mov[_pool_index] = _ev;

        // Level Info
        List<LevelEventInfo> _ls_levelInfo = _ls_lvlingInfos[_pool_index];
        _ls_levelInfo.Clear();
        // 0. Remove
        List<TileView> _ls_removingView = _ls_removingViews[_pool_index];
        _ls_removingView.Clear();
        // 0. Removing by Skill
        List<TileView> _ls_removingViewBySkill = _ls_removingViewsBySkill[_pool_index];
        _ls_removingViewBySkill.Clear();
        // 1. Destroy
        List<TileView> _ls_destroyingView = _ls_destroyingViews[_pool_index];
        _ls_destroyingView.Clear();
        // 1. Destroy by Skill
        List<TileView> _ls_destroyingViewBySkill = _ls_destroyingViewsBySkill[_pool_index];
        _ls_destroyingViewBySkill.Clear();
        // 2. Merged
        List<TileView> _ls_newViewMerged = _ls_newViews_merged[_pool_index];
        _ls_newViewMerged.Clear();
        // 3. Created
        List<TileView> _ls_newViewCreated = _ls_newViews_created[_pool_index];
        _ls_newViewCreated.Clear();
        // 3. Created By Skill
        List<TileView> _ls_newViewCreatedBySkill = _ls_newViews_createdBySkill[_pool_index];
        _ls_newViewCreatedBySkill.Clear();
        // 3. Created Immediately
        List<TileView> _ls_newViewCreated_immediate = _ls_newViews_created_immediate[_pool_index];
        _ls_newViewCreated_immediate.Clear();

        int _activePoolIndex = _pool_index;
        // Wraps over the slot count: with five slots, index 4 is followed by 0.
        _pool_index = (_pool_index + 1) % _ls_destroyingViews.Count;

        // Bomb hooks fire before the moves below are applied, so they use the bomb positions held
        // before this move.
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                if (tileViews[_x, _y] != null && GameUtils.GetTileType(tileViews[_x, _y].i_lvl) == TileType.Bomb && OnBombReduce != null)
                {
                    OnBombReduce(tileViews[_x, _y].transform);
                }
            }
        }

        AudioSet.playSFX(_moveSFX[UnityEngine.Random.Range(0, _moveSFX.Length)]);
        for (int _i = 0; _i < _ev.l_moves.Count; _i ++)
        {
            MoveEventInfo _info = _ev.l_moves[_i];
            // Exit when ID does not exist.
            if (!b_mp)
            {
                if (!d_tileViews.ContainsKey(_info.ID)) continue;
            }
            else 
            {
                if (!d_tileViews.ContainsKey(_info.ID))
                {
                    Debug.LogError("ID not found: " + _info.ID + "\n" + LogIDs());
                    InitFromPlayer(GameController.Instance.gc_tileMap.self_tileMap.ll_tiles);
                    return;
                }
            }
            TileView _view = d_tileViews[_info.ID];
            // A plain slide: the tween starts now, and the grid entry moves from the old cell to
            // the new one right away.
            if (!_info.b_merged)
            {
                _view.DoMove(trans_tile(_info.fromX, _info.fromY), trans_tile(_info.toX, _info.toY), f_movTime);
                _view.DoDirection(_ev.direction);
                tileViews[_view.x, _view.y] = null;
                _view.x = _info.toX;
                _view.y = _info.toY;
                tileViews[_view.x, _view.y] = _view;
            }
            else
            {
                if (!b_mp)
                {
                    if (!d_tileViews.ContainsKey(_info.toID)) continue;
                }
                else 
                {
                    if (!d_tileViews.ContainsKey(_info.toID))
                    {
                        Debug.LogError("ID not found: " + _info.toID + "\n" + LogIDs());
                        InitFromPlayer(GameController.Instance.gc_tileMap.self_tileMap.ll_tiles);
                        return;
                    }
                }
                TileView _toTile = d_tileViews[_info.toID];
                tileViews[_view.x, _view.y] = null;
                _view.x = _info.toX;
                _view.y = _info.toY;
                tileViews[_view.x, _view.y] = _view;
                // Both merging IDs leave the ID map before CreateTile below re-adds the mover's ID
                // for the merged result. Without this order the new view would be removed along
                // with the old ones.
                d_tileViews.Remove(_view.ID);
                d_tileViews.Remove(_toTile.ID);
                _keys_d_tileViews.Remove(_view.ID);
                _keys_d_tileViews.Remove(_toTile.ID);
                // In Survival mode, a merge reaching DebugSettings.i_surv_building2stone_lvl gets
                // no merged view here; the target view is queued for the skill-destroy effect
                // instead.
                if (GameController.Instance.m_mode == GameMode.Survival && _info.toLevel >= DebugSettings.Instance.i_surv_building2stone_lvl)
                {
                    _ls_destroyingViewBySkill.Add(_toTile);
                }
                else 
                {
                    _ls_destroyingView.Add(_toTile);
                    // The merged view takes the mover's ID and the new level. It is parked far off
                    // screen until __handle_mov_1 snaps it back to its anchor, and it is given the
                    // merge depth so it draws above the sliding pair.
                    TileView _newTile = this.CreateTile(_info.toX, _info.toY, _info.toLevel, _info.ID);
                    _newTile.gameObject.SetActive(true);
                    _newTile.transform.position = new Vector3(10000, 10000, 10000);
                    _newTile.transform.localScale = Vector3.one;
                    UpdateLogicalDepth_Moving(_ev, _newTile, true);
                    _ls_newViewMerged.Add(_newTile);
                }
                // The mover still slides into the target cell. Both old views are flagged free at
                // once, and the destroy stage later returns each one only if nothing has taken it
                // again.
                _view.DoMove(trans_tile(_info.fromX, _info.fromY), trans_tile(_info.toX, _info.toY), f_movTime);
                _view.DoDirection(_ev.direction);
                _view.b_inUse = false;
                _view.f_lastUsed = Time.time;
                _toTile.b_inUse = false;
                _toTile.f_lastUsed = Time.time;
                _ls_destroyingView.Add(_view);
            }
        }

        // Created tiles are built hidden with move-time depth and split by creation type, so
        // __handle_mov_1 can reveal each group with its own effect.
        for (int _i = 0; _i < _ev.l_creates.Count; _i ++)
        {
            CreateEventInfo _info = _ev.l_creates[_i];
            TileView _view = this.CreateTile(_info.x, _info.y, _info.level, _info.ID, _info.bID, _info.belong);
            _view.gameObject.SetActive(false);
            _view.UpdateLogicalDepth(BaseLogicalDepth(_ev.direction, _info.x, _info.y) + 1);
            if (_info.type == CreateType.Pass)
            {
                _ls_newViewCreated_immediate.Add(_view);
            }
            else if (_info.type == CreateType.Skill)
            {
                _ls_newViewCreatedBySkill.Add(_view);
            }
            else 
            {
                _ls_newViewCreated.Add(_view);
            }
        }

        for (int _i = 0; _i < _ev.l_removes.Count; _i ++)
        {
            RemoveEventInfo _info = _ev.l_removes[_i];
            // Survival removals at the building-to-stone level are skipped, as in the merge branch
            // above. Removals of views already queued for destruction by a merge are skipped too,
            // so no view is animated out twice.
            if (GameController.Instance.m_mode == GameMode.Survival && _info.level >= DebugSettings.Instance.i_surv_building2stone_lvl) continue;
            if (!d_tileViews.ContainsKey(_info.ID)) continue;
            TileView _toTile = d_tileViews[_info.ID];
            if (_ls_destroyingView.Contains(_toTile) || _ls_destroyingViewBySkill.Contains(_toTile)) continue;
            d_tileViews.Remove(_info.ID);
            _keys_d_tileViews.Remove(_info.ID);
            _toTile.b_inUse = false;
            _toTile.f_lastUsed = Time.time;
            if (_info.type == RemoveType.Skill)
            {
                _ls_removingViewBySkill.Add(_toTile);
            }
            else 
            {
                _ls_removingView.Add(_toTile);
            }
        }
        for (int _i = 0; _i < _ev.l_levels.Count; _i ++)
        {
            _ls_levelInfo.Add(_ev.l_levels[_i]);
        }

        // Raises the frame rate while effects play. Effects fire after f_movTime (0.15 s) and the
        // animation window closes after f_movTime + 1 (1.15 s).
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        __handle_mov_1_schedule(f_movTime, _activePoolIndex);
        __handle_mov_2_schedule(f_movTime + 1, _activeID);
    }

    /// <summary>
    /// Stores a deferred effect request in the first free cleanup entry; when none is free the
    /// request is not stored.
    /// </summary>
    void __handle_mov_1_schedule(float _delay, int _pool_index)
    {
        for(int _i = 0; _i < l_mov_cleanup_pool.Count; _i ++)
        {
            if (l_mov_cleanup_pool[_i]._timer <= 0)
            {
                l_mov_cleanup_pool[_i]._timer = _delay;
                l_mov_cleanup_pool[_i]._i = _pool_index;
                break;
            }
        }
    }
    /// <summary>
    /// Same as __handle_mov_1_schedule for the entries that end animation windows.
    /// </summary>
    void __handle_mov_2_schedule(float _delay, int _activeID)
    {
        for(int _i = 0; _i < l_mov_cleanup_anim.Count; _i ++)
        {
            if (l_mov_cleanup_anim[_i]._timer <= 0)
            {
                l_mov_cleanup_anim[_i]._timer = _delay;
                l_mov_cleanup_anim[_i]._i = _activeID;
                break;
            }
        }
    }
    /// <summary>
    /// Called from Update each frame. It counts active entries down by the frame time and fires the
    /// matching handler on the frame an entry reaches zero or below, which also frees that entry.
    /// </summary>
    void UpdateMovCleanupSchedule()
    {
        for(int _i = 0; _i < l_mov_cleanup_pool.Count; _i ++)
        {
            if (l_mov_cleanup_pool[_i]._timer > 0)
            {
                l_mov_cleanup_pool[_i]._timer -= Time.deltaTime;
                if (l_mov_cleanup_pool[_i]._timer <= 0)
                {
                    __handle_mov_1(l_mov_cleanup_pool[_i]._i);
                }
            }
        }
        for(int _i = 0; _i < l_mov_cleanup_anim.Count; _i ++)
        {
            if (l_mov_cleanup_anim[_i]._timer > 0)
            {
                l_mov_cleanup_anim[_i]._timer -= Time.deltaTime;
                if (l_mov_cleanup_anim[_i]._timer <= 0)
                {
                    __handle_mov_2(l_mov_cleanup_anim[_i]._i);
                }
            }
        }
    }

    /// <summary>
    /// Deferred stage of a move, run after the slide tween. It resets depths to rest, returns
    /// destroyed views, and animates removals, skill removals and skill destructions. It then
    /// applies stone level changes, reveals merged tiles with hooks and sounds, and reveals created
    /// tiles by type. b_hasDestroyedStone is built by the removal and level loops before the merge
    /// loop passes it to OnMerge.
    /// </summary>
    void __handle_mov_1(int _pool_index)
    {
        MoveEvent _activeMove = _l_mov[_pool_index];
        List<LevelEventInfo> _ls_levelInfo = _ls_lvlingInfos[_pool_index];
        List<TileView> _ls_removingView = _ls_removingViews[_pool_index];
        List<TileView> _ls_removingViewBySkill = _ls_removingViewsBySkill[_pool_index];
        List<TileView> _ls_destroyingView = _ls_destroyingViews[_pool_index];
        List<TileView> _ls_destroyingViewBySkill = _ls_destroyingViewsBySkill[_pool_index];
        List<TileView> _ls_newViewMerged = _ls_newViews_merged[_pool_index];
        List<TileView> _ls_newViewCreated = _ls_newViews_created[_pool_index];
        List<TileView> _ls_newViewCreatedBySkill = _ls_newViews_createdBySkill[_pool_index];
        List<TileView> _ls_newViewCreated_immediate = _ls_newViews_created_immediate[_pool_index];

        UpdateLogicalDepth_Static_All();

        // A view is returned only if it is still free. Any view flagged free earlier could have
        // been handed out again by a pool since the move began.
        for (int _i = 0; _i < _ls_destroyingView.Count; _i ++)
        {
            if (!_ls_destroyingView[_i].b_inUse)
            {
                ReturnTileToPool(_ls_destroyingView[_i]);
            }
        }
        bool b_hasDestroyedStone = false;
        // A removed stone reports the negated level. The removal then plays DoCreate(false), whose
        // returned duration sets how long to wait before the view goes back to the pool, again
        // only if it is still free.
        for (int _i = 0; _i < _ls_removingView.Count; _i ++)
        {
            TileView _view = _ls_removingView[_i];
            if (GameUtils.GetTileType(_view.i_lvl) == TileType.Stone)
            {
                if (OnStoneReduce != null) OnStoneReduce(trans_tile(_view.x, _view.y), -_view.i_lvl);
                b_hasDestroyedStone = true;
            }
            Sequence _seq = DOTween.Sequence().SetId("tiles");
            _seq.AppendInterval(_view.DoCreate(false));
            _seq.AppendCallback(() => 
            {
                if (!_view.b_inUse) ReturnTileToPool(_view);
            });
        }

        for (int _i = 0; _i < _ls_removingViewBySkill.Count; _i ++)
        {
            TileView _view = _ls_removingViewBySkill[_i];
            Sequence _seq = DOTween.Sequence().SetId("tiles");
            _seq.AppendInterval(_view.DoDestroyBySkill());
            _seq.AppendCallback(() => 
            {
                if (!_view.b_inUse) ReturnTileToPool(_view);
            });
        }
        for (int _i = 0; _i < _ls_destroyingViewBySkill.Count; _i ++)
        {
            TileView _view = _ls_destroyingViewBySkill[_i];
            Sequence _seq = DOTween.Sequence().SetId("tiles");
            // The skill-removal hook fires right away with the tile's transform, before its
            // destroy animation starts.
            Utils.Callback(OnTileRemovedForSkill, _view.transform);
            _seq.AppendInterval(_view.DoDestroyBySkill());
            _seq.AppendCallback(() => 
            {
                if (!_view.b_inUse) ReturnTileToPool(_view);
            });
        }

        for (int _i = 0; _i < _ls_levelInfo.Count; _i ++)
        {
            LevelEventInfo _info = _ls_levelInfo[_i];
            if (!d_tileViews.ContainsKey(_info.ID)) continue;
            TileView _toTile = d_tileViews[_info.ID];
            _toTile.UpdateStoneLevel(_info.toLevel);

            // A stone level change reports how far the level dropped. With level -3 and toLevel
            // -1, -(-3) = 3 is greater than 1, and the amount is 3 - 1 = 2.
            if (GameUtils.GetTileType(_info.level) == TileType.Stone && -(int)_info.level > -_info.toLevel)
            {
                if (OnStoneReduce != null) OnStoneReduce(_toTile.transform, (-(int)_info.level) - (-_info.toLevel));
                b_hasDestroyedStone = true;
            }
        }
        bool b_didMergeCoin = false;
        for (int _i = 0; _i < _ls_newViewMerged.Count; _i ++)
        {
            _ls_newViewMerged[_i].gameObject.SetActive(true);
            _ls_newViewMerged[_i].transform.localPosition = Vector3.zero;
            _ls_newViewMerged[_i].DoMerged();
            if (OnMerge != null) OnMerge(_ls_newViewMerged[_i].transform, _ls_newViewMerged[_i].i_lvl, b_hasDestroyedStone);
            // The coin table index is clamped to i_levels, so with i_levels 12 a merged level of
            // 14 reads l_coins[12].
            if (_ls_newViewMerged[_i].i_lvl > 0 && GameSettings.Instance.l_coins[Mathf.Min(GameSettings.Instance.i_levels, _ls_newViewMerged[_i].i_lvl)] > 0)
            {
                b_didMergeCoin = true;
            }
        }
        if (_ls_newViewMerged.Count > 0 && OnAnyMerge != null)
        {
            OnAnyMerge(b_didMergeCoin);
        }
        if (_ls_newViewMerged.Count > 0)
        {
            if (_activeMove.b_new)
            {
                AudioSet.playSFX("new");
            }

            bool b_diamond = false;
            for(int _i = 0; _i < _ls_newViewMerged.Count; _i ++)
            {
                // One diamond among the merged tiles picks the diamond sound for the whole merge.
                if ((int)_ls_newViewMerged[_i].i_lvl == GameUtils.TileTypeSpToLvl(TileType.Diamond))
                {
                    b_diamond = true;
                    break;
                }
            }
            if (b_diamond)
            {
                AudioSet.playSFX("mp_diamond");
            }
            else 
            {
                AudioSet.playSFX(_mergeSFX[UnityEngine.Random.Range(0, _mergeSFX.Length)]);
            }
        }
        for (int _i = 0; _i < _ls_newViewCreated.Count; _i ++)
        {
            _ls_newViewCreated[_i].gameObject.SetActive(true);
            _ls_newViewCreated[_i].DoCreate();
        }
        for (int _i = 0; _i < _ls_newViewCreated_immediate.Count; _i ++)
        {
            _ls_newViewCreated_immediate[_i].gameObject.SetActive(true);
            _ls_newViewCreated_immediate[_i].DoCreate(true, true);
        }
        for (int _i = 0; _i < _ls_newViewCreatedBySkill.Count; _i ++)
        {
            _ls_newViewCreatedBySkill[_i].gameObject.SetActive(true);
            _ls_newViewCreatedBySkill[_i].DoCreateBySkill();
        }
    }
    /// <summary>
    /// Ends the move's animation window one second after the effect stage.
    /// </summary>
    void __handle_mov_2(int _activeID)
    {
        l_activeAnimations.Remove(_activeID);
    }

    #endregion

    #region CREATE_EFFECTS

    /// <summary>
    /// Places new tiles outside a move. An occupied cell first loses its view from both indexes,
    /// and that view fades out through DoCreate(false) before it returns to the pool. Skill creates
    /// use DoCreateBySkill; other creates use DoCreate, passing whether the type is Pass. The
    /// animation window lasts one second.
    /// </summary>
    public void HandleCreateEvent(CreateEvent _ev)
    {
        for (int _i = 0; _i < _ev.l_creates.Count; _i ++)
        {
            CreateEventInfo _info = _ev.l_creates[_i];
            if (tileViews[_info.x, _info.y] != null)
            {
                TileView _rmTile = tileViews[_info.x, _info.y];
                d_tileViews.Remove(_rmTile.ID);
                _keys_d_tileViews.Remove(_rmTile.ID);
                Sequence _seq = DOTween.Sequence().SetId("tiles");
                _seq.AppendInterval(_rmTile.DoCreate(false));
                _seq.AppendCallback(() => 
                {
                    ReturnTileToPool(_rmTile);
                });
                tileViews[_info.x, _info.y] = null;
            }
            TileView _view = this.CreateTile(_info.x, _info.y, _info.level, _info.ID, _info.bID, _info.belong);
            _view.UpdateLogicalDepth(BaseLogicalDepth(_view.x, _view.y));
            if (_info.type == CreateType.Skill)
            {
                _view.DoCreateBySkill();
            }
            else 
            {
                _view.DoCreate(true, _info.type == CreateType.Pass);
            }
        }
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(1f).AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    #endregion

    #region REMOVE_EFFECTS

    /// <summary>
    /// Removes tiles outside a move. Survival removals at the building-to-stone level are skipped,
    /// and unknown IDs are logged and skipped. Pass removals return to the pool at once; other
    /// removals fade first and return only if the view has not been reused by then.
    /// </summary>
    public void HandleRemoveEvent(RemoveEvent _ev)
    {
        for (int _i = 0; _i < _ev.l_removes.Count; _i ++)
        {
            RemoveEventInfo _info = _ev.l_removes[_i];
            if (GameController.Instance.m_mode == GameMode.Survival && _info.level >= DebugSettings.Instance.i_surv_building2stone_lvl) continue;
            if (!d_tileViews.ContainsKey(_info.ID))
            {
                Debug.LogError("ID not found: " + _info.ID + "\n" + LogIDs());
                continue;
            }
            TileView _view = d_tileViews[_info.ID];
            d_tileViews.Remove(_info.ID);
            _keys_d_tileViews.Remove(_info.ID);
            tileViews[_info.x, _info.y] = null;
            _view.b_inUse = false;
            if (_info.type == RemoveType.Pass)
            {
                ReturnTileToPool(_view);
            }
            else 
            {
                Sequence _seq = DOTween.Sequence().SetId("tiles");
                _seq.AppendInterval(_view.DoCreate(false));
                _seq.AppendCallback(() => 
                {
                    if (!_view.b_inUse) ReturnTileToPool(_view);
                });
            }
        }

        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(1f).AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    #endregion

    #region UPGRADE_EFFECTS

    /// <summary>
    /// Replaces each upgraded view with a new one at toLevel under the same ID, which inherits the
    /// old view's depth. All new views are created before any old one is returned, so the pool
    /// cannot hand an old view back as its own replacement. A missing ID throws
    /// KeyNotFoundException.
    /// </summary>
    public void HandleUpgradeEvent(UpgradeEvent _ev)
    {
        List<TileView> _ls_removingViews = new List<TileView>();
        List<TileView> _ls_removedViews = new List<TileView>();
        for (int _i = 0; _i < _ev.l_upgrades.Count; _i ++)
        {
            UpgradeEventInfo _info = _ev.l_upgrades[_i];
            TileView _view = d_tileViews[_info.ID];
            TileView _toTile = this.CreateTile(_info.x, _info.y, _info.toLevel, _info.ID);
            _toTile.gameObject.SetActive(false);
            _toTile.UpdateLogicalDepth(_view.i_logicalDepth);
            _ls_removingViews.Add(_view);
            _ls_removedViews.Add(_toTile);
        }
        // The new views are kept hidden until the old views are back in their pools, then each
        // plays the merge effect.
        for (int _i = 0; _i < _ls_removingViews.Count; _i ++)
        {
            ReturnTileToPool(_ls_removingViews[_i]);
        }
        for (int _i = 0; _i < _ls_removedViews.Count; _i ++)
        {
            _ls_removedViews[_i].gameObject.SetActive(true);
            _ls_removedViews[_i].DoMerged();
        }
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(1f).AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    #endregion

    #region SHUFFLE

    /// <summary>
    /// Plays five random visual scrambles, the first after 0.2 s and the rest 0.1 s apart. After
    /// about 0.6 s, _HandleShuffleEvent puts every view where the model now holds it, and the
    /// animation window ends right after that.
    /// </summary>
    public void HandleShuffleEvent(ShuffleEvent _ev)
    {
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(0.2f).AppendCallback(() => 
        {
            RandomShuffle();
        }).AppendInterval(0.1f).AppendCallback(() => 
        {
            RandomShuffle();
        }).AppendInterval(0.1f).AppendCallback(() => 
        {
            RandomShuffle();
        }).AppendInterval(0.1f).AppendCallback(() => 
        {
            RandomShuffle();
        }).AppendInterval(0.1f).AppendCallback(() => 
        {
            RandomShuffle();
        }).AppendInterval(0.1f).AppendCallback(() => 
        {
            _HandleShuffleEvent(_ev);
        }).AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    /// <summary>
    /// Rebuilds the grid from the model's tile instances and snaps each view to its anchor. Every
    /// model ID must be present in d_tileViews or the lookup throws.
    /// </summary>
    void _HandleShuffleEvent(ShuffleEvent _ev)
    {
        tileViews = new TileView[size_x, size_y];
        foreach(KeyValuePair<string, Tile> _kvp in GameController.Instance.gc_tileMap.d_self_tileInstances)
        {
            Tile _tile = _kvp.Value;
            TileView _view = d_tileViews[_tile.ID];
            _view.transform.position = trans_tile(_tile.x, _tile.y).position;
            _view.x = _tile.x;
            _view.y = _tile.y;
            tileViews[_tile.x, _tile.y] = _view;
        }
        UpdateLogicalDepth_Static_All();
    }

    /// <summary>
    /// Pairs each cell with its counterpart in a shuffled list and swaps the two views instantly,
    /// empty cells included. Cells already paired, or paired with themselves, are skipped. If (0,0)
    /// draws (2,1), both are marked, and when the scan reaches (2,1) it is skipped.
    /// </summary>
    void RandomShuffle()
    {
        int index = 0;
        List<int> _l = new List<int>();
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                _l.Add(GameUtils.Tile2Int(_x, _y));
            }
        }
        List<MoveEventInfo> _swaps = new List<MoveEventInfo>();
        List<int> _l_shuffled = Utils.Shuffle(_l);
        List<int> _l_differentiator = new List<int>();
        index = 0;
        for (int _x = 0; _x < size_x; _x ++)
        {
            for (int _y = 0; _y < size_y; _y ++)
            {
                int _x1 = _x;
                int _y1 = _y;
                int _shuffled = _l_shuffled[index];
                index ++;
                Vector2 _v2 = GameUtils.Int2Tile(_shuffled);
                int _x2 = (int)_v2.x;
                int _y2 = (int)_v2.y;
                // _l_differentiator holds the cell indices already swapped in this pass, so no
                // cell moves twice.
                if (_l_differentiator.Contains(GameUtils.Tile2Int(_x1, _y1))) continue;
                if (_l_differentiator.Contains(GameUtils.Tile2Int(_x2, _y2))) continue;
                if (_x1 == _x2 && _y1 == _y2) continue;
                TileView _view1 = tileViews[_x1, _y1];
                TileView _view2 = tileViews[_x2, _y2];
                string _ID1 = _view1 == null ? null : _view1.ID;
                string _ID2 = _view2 == null ? null : _view2.ID;
                _swaps.Add(new MoveEventInfo().InitSwap(_ID1, _ID2, _x1, _y1, _x2, _y2));
                _l_differentiator.Add(GameUtils.Tile2Int(_x1, _y1));
                _l_differentiator.Add(GameUtils.Tile2Int(_x2, _y2));
            }
        }
        // A null ID stands for an empty cell: the other view moves into it, and the grid entry it
        // left becomes null.
        for (int _i = 0; _i < _swaps.Count; _i ++)
        {
            MoveEventInfo _info = _swaps[_i];
            TileView _tileView1 = _info.ID == null ? null : d_tileViews[_info.ID];
            TileView _tileView2 = _info.toID == null ? null : d_tileViews[_info.toID];
            if (_tileView1 != null)
            {
                _tileView1.transform.position = trans_tile(_info.toX, _info.toY).position;
                _tileView1.x = _info.toX;
                _tileView1.y = _info.toY;
            }
            if (_tileView2 != null)
            {
                _tileView2.transform.position = trans_tile(_info.fromX, _info.fromY).position;
                _tileView2.x = _info.fromX;
                _tileView2.y = _info.fromY;
            }
            tileViews[_info.toX, _info.toY] = _tileView1;
            tileViews[_info.fromX, _info.fromY] = _tileView2;
        }
        UpdateLogicalDepth_Static_All();
    }

    #endregion

    #region SWAP_EFFECTS

    /// <summary>
    /// Animates pairs of tiles trading cells. The first ID is checked, but the second is looked up
    /// directly. Both views are lifted to the depth of cell (0,0) for the tween, and resting depths
    /// return after f_swpTime.
    /// </summary>
    public void HandleSwapEvent(SwapEvent _ev)
    {
        for (int _i = 0; _i < _ev.l_swaps.Count; _i ++)
        {
            MoveEventInfo _info = _ev.l_swaps[_i];
            if (!d_tileViews.ContainsKey(_info.ID)) continue;
            TileView _tileView1 = d_tileViews[_info.ID];
            _tileView1.UpdateLogicalDepth(BaseLogicalDepth(0,0));
            _tileView1.DoSwap(trans_tile(_info.fromX, _info.fromY), trans_tile(_info.toX, _info.toY), f_swpTime);
            TileView _tileView2 = d_tileViews[_info.toID];
            _tileView2.UpdateLogicalDepth(BaseLogicalDepth(0, 0));
            _tileView2.DoSwap(trans_tile(_info.toX, _info.toY), trans_tile(_info.fromX, _info.fromY), f_swpTime);
            // The grid writes use each view's old coordinates, so they must come before x and y
            // are updated.
            tileViews[_tileView1.x, _tileView1.y] = _tileView2;
            tileViews[_tileView2.x, _tileView2.y] = _tileView1;
            _tileView1.x = _info.toX;
            _tileView1.y = _info.toY;
            _tileView2.x = _info.fromX;
            _tileView2.y = _info.fromY;
        }
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(f_swpTime).AppendCallback(() => 
        {
            UpdateLogicalDepth_Static_All();
        }).AppendInterval(1f).AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    #endregion

    #region ROTATION
    /// <summary>
    /// Starts a rotation tween on every view and rebuilds the grid from each view's x and y after
    /// DoClockwise is called. The flag is passed through unchanged; callers choose the direction.
    /// </summary>
    public void HandleRotateEvent(bool _AC)
    {
        tileViews = new TileView[size_x, size_y];
        foreach(KeyValuePair<string, TileView> _kvp in d_tileViews)
        {
            _kvp.Value.DoClockwise(f_rotTime, _AC);
            tileViews[_kvp.Value.x, _kvp.Value.y] = _kvp.Value;
        }
    }
    #endregion

    #region HANDLE_REVERSE

    /// <summary>
    /// Undoes one event stack. Spawns fade out, moves slide back or split merges into two tiles,
    /// removed tiles come back, upgrades drop one level, and shuffles and swaps are restored. Tiles
    /// moving back wait f_spawnTime, so the spawn fade plays first. A rotation stack only rotates
    /// back and returns early, skipping the later sections and the animation window.
    /// </summary>
    public void HandleReverseEvent(EventStack _stack)
    {
        // CREATE / SPAWN
        if (_stack.cre != null)
        {
            // Entries are undone from last to first. Each created tile fades out and is then
            // removed by ID.
            for (int _i = _stack.cre.l_creates.Count - 1; _i >= 0; _i--)
            {
                CreateEventInfo _create = _stack.cre.l_creates[_i];
                TileView _tile = d_tileViews[_create.ID];
                Sequence _seq = DOTween.Sequence().SetId("tiles");
                _seq.AppendInterval(_tile.DoCreate(false));
                _seq.AppendCallback(() =>
                {
                    RemoveTile(_create.ID);
                });
            }
        }

        Sequence _seq2 = DOTween.Sequence().SetId("tiles");
        _seq2.AppendInterval(f_spawnTime);

        // MOVE
        if (_stack.mov != null && _stack.mov.b_inited)
        {
            // HandleMoveEvent rotated with the negated flag, so passing b_rotateClockwise as it
            // stands turns the board the other way.
            if (_stack.mov.b_rotate)
            {
                HandleRotateEvent(_stack.mov.b_rotateClockwise);
                return;
            }
            else
            {
                // REMOVE
                for (int _i = _stack.mov.l_creates.Count - 1; _i >= 0; _i--)
                {
                    // Tiles that the move spawned fade out; each one is returned and dropped from
                    // both ID collections when its fade ends.
                    CreateEventInfo _create = _stack.mov.l_creates[_i];
                    TileView _tile = d_tileViews[_create.ID];
                    Sequence _seq = DOTween.Sequence().SetId("tiles");
                    _seq.AppendInterval(_tile.DoCreate(false));
                    _seq.AppendCallback(() =>
                    {
                        ReturnTileToPool(_tile);
                        d_tileViews.Remove(_tile.ID);
                        _keys_d_tileViews.Remove(_tile.ID);
                    });
                }

                // CREATE
                for (int _i = _stack.mov.l_moves.Count - 1; _i >= 0; _i--)
                {
                    MoveEventInfo _move = _stack.mov.l_moves[_i];
                    TileView _tile = d_tileViews[_move.ID];
                    // A plain move is undone on the grid at once, while its tween waits
                    // f_spawnTime. DoMove gets the forward from and to with false as the last
                    // argument.
                    if (!_move.b_merged)
                    {
                        Sequence _seq = DOTween.Sequence().SetId("tiles");
                        _seq.AppendInterval(f_spawnTime);
                        _seq.AppendCallback(() =>
                        {
                            _tile.DoMove(trans_tile(_move.fromX, _move.fromY), trans_tile(_move.toX, _move.toY), f_movTime, false);
                        });
                        tileViews[_tile.x, _tile.y] = null;
                        _tile.x = _move.fromX;
                        _tile.y = _move.fromY;
                        tileViews[_tile.x, _tile.y] = _tile;
                    }
                    else
                    {
                        // A merge is undone by recreating both source tiles at toLevel - 1 with
                        // their old IDs. The mover starts hidden on the target anchor, and both
                        // get merge depth. The merged view plays DoMerged(false) and returns when
                        // that ends; after f_spawnTime both sources appear and the mover slides to
                        // its old cell.
                        TileView _newtile = CreateTile(_move.fromX, _move.fromY, _move.toLevel - 1, _move.ID);
                        _newtile.transform.position = trans_tile(_move.toX, _move.toY).position;
                        _newtile.gameObject.SetActive(false);
                        UpdateLogicalDepth_Moving(_stack.mov, _newtile, true);
                        TileView _toTile = CreateTile(_move.toX, _move.toY, _move.toLevel - 1, _move.toID);
                        _toTile.gameObject.SetActive(false);
                        UpdateLogicalDepth_Moving(_stack.mov, _toTile, true);
                        tileViews[_newtile.x, _newtile.y] = _newtile;
                        tileViews[_toTile.x, _toTile.y] = _toTile;

                        float _duration_destroy = _tile.DoMerged(false);
                        Sequence _seq = DOTween.Sequence().SetId("tiles");
                        _seq.AppendInterval(_duration_destroy);
                        _seq.AppendCallback(() =>
                        {
                            ReturnTileToPool(_tile);
                        });
                        Sequence _seq3 = DOTween.Sequence().SetId("tiles");
                        _seq3.AppendInterval(f_spawnTime);
                        _seq3.AppendCallback(() =>
                        {
                            _newtile.gameObject.SetActive(true);
                            _toTile.gameObject.SetActive(true);
                            _newtile.DoMove(trans_tile(_move.fromX, _move.fromY), trans_tile(_move.toX, _move.toY), f_movTime, false);
                        });
                    }
                }
            }
        }

        // REMOVE
        if (_stack.rmv != null)
        {
            // Removed tiles are recreated at their old level and position, with resting depth.
            for (int _i = _stack.rmv.l_removes.Count - 1; _i >= 0; _i--)
            {
                RemoveEventInfo _remove = _stack.rmv.l_removes[_i];
                TileView _newTile = this.CreateTile(_remove.x, _remove.y, _remove.level, _remove.ID);
                _newTile.UpdateLogicalDepth(BaseLogicalDepth(_newTile.x, _newTile.y));
                _newTile.DoCreate(true);
            }
        }

        // No scheduled spawn here.
        if (_stack.upg != null)
        {
            // Each upgrade is undone with a view one level lower under the same ID, one depth step
            // above the resting depth. It is created before the old view returns, so it cannot be
            // the same pooled object.
            for (int _i = _stack.upg.l_upgrades.Count - 1; _i >= 0; _i--)
            {
                UpgradeEventInfo _upgrade = _stack.upg.l_upgrades[_i];
                TileView _view = d_tileViews[_upgrade.ID];
                TileView _removedTile = this.CreateTile(_upgrade.x, _upgrade.y, _upgrade.toLevel - 1, _upgrade.ID);
                _removedTile.gameObject.SetActive(false);
                _removedTile.UpdateLogicalDepth(BaseLogicalDepth(_upgrade.x, _upgrade.y) + 1);
                ReturnTileToPool(_view);
                _removedTile.gameObject.SetActive(true);
                _removedTile.DoMerged();
            }
        }

        // No scheduled spawn here. Scheduled spawning occurs on mov.
        if (_stack.shf != null)
        {
            // Shuffle pairs are restored by putting each view back on its from-cell anchor, then
            // depths return to rest.
            for (int _i = _stack.shf.l_moves.Count - 1; _i >= 0; _i--)
            {
                MoveEventInfo _move = _stack.shf.l_moves[_i];
                TileView _tileView1 = _move.ID == null ? null : d_tileViews[_move.ID];
                TileView _tileView2 = _move.toID == null ? null : d_tileViews[_move.toID];
                if (_tileView1 != null)
                {
                    _tileView1.transform.position = trans_tile(_move.fromX, _move.fromY).position;
                }
                if (_tileView2 != null)
                {
                    _tileView2.transform.position = trans_tile(_move.toX, _move.toY).position;
                }
                tileViews[_move.fromX, _move.fromY] = _tileView1;
                tileViews[_move.toX, _move.toY] = _tileView2;
            }
            UpdateLogicalDepth_Static_All();
        }

        if (_stack.swp != null)
        {
            // Swaps are undone at once on the grid, and the pair trade places after f_spawnTime,
            // raised to the depth of cell (0,0).
            for (int _i = _stack.swp.l_swaps.Count - 1; _i >= 0; _i--)
            {
                MoveEventInfo _move = _stack.swp.l_swaps[_i];
                TileView _tile = d_tileViews[_move.ID];
                _tile.UpdateLogicalDepth(BaseLogicalDepth(0, 0));
                TileView _toTile = d_tileViews[_move.toID];
                _toTile.UpdateLogicalDepth(BaseLogicalDepth(0, 0));
                Sequence _seq = DOTween.Sequence().SetId("tiles");
                _seq.AppendInterval(f_spawnTime).
                AppendCallback(() =>
                {
                    _tile.DoSwap(trans_tile(_move.fromX, _move.fromY), trans_tile(_move.toX, _move.toY), f_swpTime, false);
                    _toTile.DoSwap(trans_tile(_move.toX, _move.toY), trans_tile(_move.fromX, _move.fromY), f_swpTime, false);
                });
                tileViews[_tile.x, _tile.y] = _toTile;
                tileViews[_toTile.x, _toTile.y] = _tile;
                _tile.x = _move.fromX;
                _tile.y = _move.fromY;
                _toTile.x = _move.toX;
                _toTile.y = _move.toY;
            }
        }

        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        // Depth timeline of the undo: move-time depths after f_spawnTime, then resting depths and
        // the end of the window after a further f_movTime.
        DOTween.Sequence().SetId("tiles").AppendInterval(f_spawnTime).
        AppendCallback(() => 
        {
            if (_stack.mov != null && _stack.mov.b_inited)
            {
                UpdateLogicalDepth_Moving_All(_stack.mov);
            }
        }).
        AppendInterval(f_movTime).
        AppendCallback(() => 
        {
            UpdateLogicalDepth_Static_All();
            l_activeAnimations.Remove(_activeID);
        });
    }
    #endregion

    #region MISC_EFFECTS
    /// <summary>
    /// Shows the board and plays the opening animation, plus the multiplayer variant when asked.
    /// The window lasts the "Start" clip length plus one second.
    /// </summary>
    public void PlayStartAnimation(bool _mp)
    {
        go_parent.SetActive(true);
        go_shadow.SetActive(true);
        anim.Play("Start", true, true);
        if (_mp) anim.Play("Start_MP", true, true);
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(anim.Duration("Start") + 1).
        AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }
    /// <summary>
    /// Shrinks board and shadow to 0.8 and pulls the shadow color halfway toward gray. The flag
    /// makes UpdateColor darken the tint on later frames.
    /// </summary>
    public void PlayGameOver()
    {
        Transform _trans = go_parent.transform;
        Vector3 _scale = new Vector3(0.8f, 0.8f, 0.8f);
        go_shadow.transform.localScale = _scale;
        _trans.localScale = _scale;
        tex_shadow.color = Color.Lerp(tex_shadow.color, Color.gray, 0.5f);
        b_gameover = true;
    }
    /// <summary>
    /// Restores full scale and clears the game-over flag; the shadow color is left as it is.
    /// </summary>
    public void ResetGameOver()
    {
        Transform _trans = go_parent.transform;
        Vector3 _scale = new Vector3(1f, 1f, 1f);
        go_shadow.transform.localScale = _scale;
        _trans.localScale = _scale;
        b_gameover = false;
    }

    /// <summary>
    /// Plays a shake clip for the blocked direction, a blocked sound and a one-second window. When
    /// DebugSettings.b_shakeWhenWrong is off, it returns before any of these.
    /// </summary>
    public void HandleDidNotMove(MoveDirection _dir)
    {
        if (!DebugSettings.Instance.b_shakeWhenWrong) return;
        if (_dir == MoveDirection.DOWN)
        {
            anim.Play("ShakeB", true, true);
        }
        else if (_dir == MoveDirection.UP)
        {
            anim.Play("ShakeT", true, true);
        }
        else if (_dir == MoveDirection.LEFT)
        {
            anim.Play("ShakeL", true, true);
        }
        else if (_dir == MoveDirection.RIGHT)
        {
            anim.Play("ShakeR", true, true);
        }
        AudioSet.playSFX("move_blocked");
        Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
        int _activeID = i_activeID ++;
        l_activeAnimations.Add(_activeID);
        DOTween.Sequence().SetId("tiles").AppendInterval(1).
        AppendCallback(() => 
        {
            l_activeAnimations.Remove(_activeID);
        });
    }

    /// <summary>
    /// Sets the swap tween's origin and uniform start scale, rebuilds the board from the given
    /// tiles as multiplayer, and plays "Swap".
    /// </summary>
    public void PlaySwap(List<List<Tile>> _tiles, Transform _from, float _scale)
    {
        twn_swap.from = _from;
        twn_swap_scale.from = new Vector3(_scale, _scale, _scale);
        InitFromPlayer(_tiles);
        anim.Play("Swap", true, true);
    }
    #endregion

    #region TILE_DATA
    /// <summary>
    /// Takes a pooled view for the level and registers it in both indexes, overwriting any view
    /// already held for that cell or ID. It sets its owner fields, anchor, night schedule and tint.
    /// The caller decides visibility and depth. Night times come from l_lightSch[level - 1] for
    /// levels 1 to l_lightSch.Count, and from the controller's own ranges otherwise.
    /// </summary>
    public TileView CreateTile(int _x, int _y, int _level, string _ID, int _bID = -1, int _belong = -1)
    {
        TileView _view = GetTileFromPool(_level);
        _view.belong = _belong;
        _view.bID = _bID;
        _view.uID = GameController.Instance.gc_multiplayer.s_selfID;
        _view.anim.StopAll();
        Utils.SetParentAndResetLocalTransform(trans_tile(_x, _y), _view.cachedTransform);
        _view.cachedTransform.position = trans_tile(_x, _y).position;
        _view.ID = _ID;
        _view.x = _x;
        _view.y = _y;
        _view.i_lvl = _level;
        if (_level > 0 && _level <= l_lightSch.Count)
        {
            _view.f_time_night_start = l_lightSch[Mathf.Min(_level - 1, l_lightSch.Count - 1)].range_night_start.Randomize();
            _view.f_time_night_end = l_lightSch[Mathf.Min(_level - 1, l_lightSch.Count - 1)].range_night_end.Randomize();
        }
        else 
        {
            _view.f_time_night_start = range_night_start.Randomize();
            _view.f_time_night_end = range_night_end.Randomize();
        }
        _view.b_isNight = false;
        _view.SetNight(false);
        _view.SetColor(sky.currentTint);
        // The grid and the ID map are overwritten without returning a previous view, so a caller
        // replacing a tile must first clear the old one.
        tileViews[_x, _y] = _view;
        d_tileViews[_ID] = _view;
        // The key list only gains the ID if it is absent, which keeps it a set when an ID is
        // re-registered.
        Utils.AddIfNotContained<string>(_keys_d_tileViews, _ID);
        if (b_showLevel)
        {
            _view.go_level.SetActive(b_showLevel);
            if (_view.lbl_lvl_building != null)
            {
                _view.lbl_lvl_building.text = _level.ToString();
            }
        }
        _view.UpdateSprite();
        return _view;
    }
    /// <summary>
    /// Returns the view and drops it from both ID collections; the grid cell keeps whatever it
    /// held. An unknown ID does nothing.
    /// </summary>
    public void RemoveTile(string _ID)
    {
        if (!d_tileViews.ContainsKey(_ID)) return;
        ReturnTileToPool(d_tileViews[_ID]);
        d_tileViews[_ID].anim.StopAll();
        d_tileViews.Remove(_ID);
        _keys_d_tileViews.Remove(_ID);
    }
    #endregion

    #region VIEW_INITIALIZER
    /// <summary>
    /// Rebuilds the fixed layer of every cell: a base tile, a selector button and an indicator
    /// view, all parented to the cell's anchor. Old objects are destroyed first and all pooled
    /// views are freed. Selectors start hidden, and 5-wide boards are scaled to 0.8.
    /// </summary>
    public void InitStaticTiles()
    {
        ReturnAllToPool();
        d_tileViews.Clear();
        _keys_d_tileViews.Clear();
        // For each one in the array not null. Destroy.
        for(int _i = 0; _i < tileViews_base.GetLength(1); _i ++)
        {
            for(int _j = 0; _j < tileViews_base.GetLength(0); _j ++)
            {
                // The old grids are walked over their own dimensions, so a board of a different
                // size is fully destroyed before the arrays are reallocated.
                TileView _view = tileViews_base[_j, _i];
                if (_view != null) GameObject.Destroy(_view.gameObject);
                TileSelectorView _view2 = tileViews_selector[_j, _i];
                if (_view2 != null) GameObject.Destroy(_view2.gameObject);
                TileView _view3 = tileViews_indicator[_j, _i];
                if (_view3 != null) GameObject.Destroy(_view3.gameObject);
            }
        }

        tileViews_base = new TileView[size_x, size_y];
        tileViews = new TileView[size_x, size_y];
        Sprite _s_base = ResourceController.Instance.GetTileBaseSprite(s_theme);
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                TileView _view = Instantiate(prefab_tile_base);
                _view.spr_tile.sprite = _s_base;
                _view.spr_tile.material = b_mp ? mat_mp : mat_sp;
                // Each base cell gets zero heights and its own random _Speed between 0.35 and
                // 0.65.
                _view.spr_tile.material.SetFloat("_Height", 0f);
                _view.spr_tile.material.SetFloat("_PeakHeight", 0f);
                _view.spr_tile.material.SetFloat("_Speed", UnityEngine.Random.Range(0.35f, 0.65f));
                _view.view_controller = this;
                _view.x = _x;
                _view.y = _y;
                Utils.SetParentAndResetLocalTransform(trans_tile(_x, _y), _view.transform);
                _view.transform.position = trans_tile(_x, _y).position;
                _view.name = _x + "_" + _y;
                tileViews_base[_x, _y] = _view;

                TileSelectorView _view_selector = Utils.InstantiateTo<TileSelectorView>(trans_tile(_x, _y), prefab_tile_selector);
                _view_selector.name = _x + "_" + _y;
                tileViews_selector[_x, _y] = _view_selector;
                // A C# for loop shares one variable across iterations, so the callback captures
                // copies; otherwise every selector would report the final loop values.
                int _xx = _x;
                int _yy = _y;
                _view_selector.btn.SetCallback(() => 
                {
                    InputController.Instance.SelectedCell(_xx, _yy);
                });
                // Selectors sit 8 depth steps above the resting depth of their cell.
                _view_selector.tile.UpdateLogicalDepth(8 + BaseLogicalDepth(_xx, _yy));

                TileView _view_indicator = Utils.InstantiateTo<TileView>(trans_tile(_x, _y), prefab_tile_indicator, false);
                _view_indicator.name = _x + "_" + _y;
                tileViews_indicator[_x, _y] = _view_indicator;
            }
        }
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                tileViews_selector[_x, _y].gameObject.SetActive(false);
            }
        }
        if (size_x == 5)
        {
            trans_tile(0, 0).parent.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }
        else 
        {
            trans_tile(0, 0).parent.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Sets up an empty board at the local tile map's size. Pending tweens and coroutines are
    /// stopped before views are cleared and the static layer is rebuilt, so no old callback touches
    /// the new board.
    /// </summary>
    public void Init(bool _mp = false)
    {
        this.b_mp = _mp;
        this.size_x = GameController.Instance.gc_tileMap.self_tileMap.size_x;
        this.size_y = GameController.Instance.gc_tileMap.self_tileMap.size_y;
        DOTween.Kill("tiles");
        StopAllCoroutines();
        RemoveAllTiles();
        InitStaticTiles();
        UpdateLogicalDepth_Static_All();
        ResetGameOver();
        holeView.gameObject.SetActive(false);
        anim.Finish("Swap", true);

    }

    /// <summary>
    /// Rebuilds a single-player board from saved progress, taking the size from the saved map and
    /// creating a visible view for each non-empty tile.
    /// </summary>
    public void InitFromProgress(Progress _progress)
    {
        this.b_mp = false;
        this.size_x = _progress.map.size_x;
        this.size_y = _progress.map.size_y;
        DOTween.Kill("tiles");
        StopAllCoroutines();
        RemoveAllTiles();
        InitStaticTiles();
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                Tile _tile = _progress.map.ll_tiles[_x][_y];
                if (!_tile.b_empty)
                {
                    TileView _tileView = CreateTile(_x, _y, _tile.level, _tile.ID, _tile.bID, _tile.belong);
                    _tileView.gameObject.SetActive(true);
                }
            }
        }
        ResetGameOver();
        UpdateLogicalDepth_Static_All();
        holeView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds a multiplayer board from a tile grid indexed [x][y]. The size comes from the local
    /// tile map, not from the list. An empty list leaves the board empty, and belong is left at its
    /// default.
    /// </summary>
    public void InitFromPlayer(List<List<Tile>> ll_tiles)
    {
        this.b_mp = true;
        size_x = GameController.Instance.gc_tileMap.self_tileMap.size_x;
        size_y = GameController.Instance.gc_tileMap.self_tileMap.size_y;
        DOTween.Kill("tiles");
        StopAllCoroutines();
        RemoveAllTiles();
        InitStaticTiles();
        if (ll_tiles.Count > 0)
        {
            for(int _x = 0; _x < size_x; _x ++)
            {
                for(int _y = 0; _y < size_y; _y ++)
                {
                    Tile _tile = ll_tiles[_x][_y];
                    if (!_tile.b_empty)
                    {
                        TileView _tileView = CreateTile(_x, _y, _tile.level, _tile.ID, _tile.bID);
                        _tileView.gameObject.SetActive(true);
                    }
                }
            }
        }
        UpdateLogicalDepth_Static_All();
    }
    #endregion

    #region TILE_SELECTION
    /// <summary>
    /// Shows every selector except the excluded cells. It then switches InputController into
    /// one-cell mode, or two-cell mode for Swap, and clears both selections. The exclusion list is
    /// stored by reference and later refilled by UpdateSelection.
    /// </summary>
    public void OpenSelection(List<Vector2> _excludes = null, GC.GC_Power.Type _type = GC.GC_Power.Type.Remove)
    {
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                tileViews_selector[_x, _y].gameObject.SetActive(true);
            }
        }
        if (_excludes != null)
        {
            for(int _i = 0; _i < _excludes.Count; _i ++)
            {
                tileViews_selector[(int)_excludes[_i].x, (int)_excludes[_i].y].gameObject.SetActive(false);
            }
        }
        b_showingSelection = true;
        i_showingSelectionType = _type;
        if (_type == GC.GC_Power.Type.Swap)
        {
            InputController.Instance.SelectTwoCells(true);
        }
        else 
        {
            InputController.Instance.SelectCells(true);
        }
        v2_selected_1 = new Vector2(-1, -1);
        v2_selected_2 = new Vector2(-1, -1);
        l_showingSelectionExcludes = _excludes;
    }

    /// <summary>
    /// Hides the selectors and turns off the input mode matching the type the selection was opened
    /// with.
    /// </summary>
    public void CloseSelection()
    {
        for(int _x = 0; _x < size_x; _x ++)
        {
            for(int _y = 0; _y < size_y; _y ++)
            {
                if (tileViews_selector[_x, _y] != null)
                {
                    tileViews_selector[_x, _y].gameObject.SetActive(false);
                }
            }
        }
        b_showingSelection = false;
        if (i_showingSelectionType == GC.GC_Power.Type.Swap)
        {
            InputController.Instance.SelectTwoCells(false);
        }
        else 
        {
            InputController.Instance.SelectCells(false);
        }
    }

    /// <summary>
    /// A swap reads both picked cells from InputController; other types store the given cell as the
    /// only selection.
    /// </summary>
    public void Selected(int x, int y)
    {
        if (i_showingSelectionType == GC.GC_Power.Type.Swap)
        {
            v2_selected_1 = InputController.Instance.v2_selectedCell_1;
            v2_selected_2 = InputController.Instance.v2_selectedCell_2;
        }
        else 
        {
            v2_selected_1 = new Vector2(x, y);
        }
    }

    /// <summary>
    /// Moves the selection one step in a direction by asking InputController to select the next
    /// allowed cell. It reads l_showingSelectionExcludes without a null check.
    /// </summary>
    public void Selected_Movement(MoveDirection _dir)
    {
        // With nothing selected, the scan starts from a corner. UP starts at (size_x-1, size_y-1),
        // DOWN at (0,0), LEFT at (0, size_y-1) and RIGHT at (size_x-1, 0). It picks the first cell
        // that is not excluded.
        if (v2_selected_1 == new Vector2(-1, -1))
        {
            bool areLeftForward = _dir == MoveDirection.RIGHT || _dir == MoveDirection.UP;
            bool areRightForward = _dir == MoveDirection.LEFT || _dir == MoveDirection.UP;
            bool areTopForward = _dir == MoveDirection.UP || _dir == MoveDirection.DOWN;
            if (areTopForward)
            {
                for(int _y = 0; _y < size_y; _y ++)
                {
                    for(int _x = 0; _x < size_x; _x ++)
                    {
                        int _xx = areLeftForward ? (size_x - 1 - _x) : _x;
                        int _yy = areRightForward ? (size_y - 1 - _y) : _y;
                        if (l_showingSelectionExcludes.Contains(new Vector2(_xx, _yy))) continue;
                        InputController.Instance.SelectedCell(_xx, _yy);
                        return;
                    }
                }
            }
            else 
            {
                for(int _x = 0; _x < size_x; _x ++)
                {
                    for(int _y = 0; _y < size_y; _y ++)
                    {
                        int _xx = areLeftForward ? (size_x - 1 - _x) : _x;
                        int _yy = areRightForward ? (size_y - 1 - _y) : _y;
                        if (l_showingSelectionExcludes.Contains(new Vector2(_xx, _yy))) continue;
                        InputController.Instance.SelectedCell(_xx, _yy);
                        return;
                    }
                }
            }
            return;
        }
        else if (_dir == MoveDirection.UP)
        {
            // Searches rows above, nearest first, checking cells outward from the current column;
            // offsets past an edge fall back to the current column. From (1,2) on a 4-wide board,
            // row 3 is checked as 1, 1, 0, 2, 1, 3, 1, 1, with left before right.
            for(int _i = (int)v2_selected_1.y + 1; _i < size_y; _i ++)
            {
                for(int _j = 0; _j <= size_x - 1; _j ++)
                {
                    int _rightIndex = (int)v2_selected_1.x + _j;
                    if (_rightIndex > size_x - 1) _rightIndex = (int)v2_selected_1.x;
                    int _leftIndex = (int)v2_selected_1.x - _j;
                    if (_leftIndex < 0) _leftIndex = (int)v2_selected_1.x;
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_leftIndex, _i)))
                    {
                        InputController.Instance.SelectedCell(_leftIndex, _i);
                        return;
                    }
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_rightIndex, _i)))
                    {
                        InputController.Instance.SelectedCell(_rightIndex, _i);
                        return;
                    }
                }
            }
        }
        else if (_dir == MoveDirection.DOWN)
        {
            // Same outward search through rows below, checking right before left.
            for(int _i = (int)v2_selected_1.y - 1; _i >= 0; _i --)
            {
                for(int _j = 0; _j <= size_x - 1; _j ++)
                {
                    int _rightIndex = (int)v2_selected_1.x + _j;
                    if (_rightIndex > size_x - 1) _rightIndex = (int)v2_selected_1.x;
                    int _leftIndex = (int)v2_selected_1.x - _j;
                    if (_leftIndex < 0) _leftIndex = (int)v2_selected_1.x;
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_rightIndex, _i)))
                    {
                        InputController.Instance.SelectedCell(_rightIndex, _i);
                        return;
                    }
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_leftIndex, _i)))
                    {
                        InputController.Instance.SelectedCell(_leftIndex, _i);
                        return;
                    }
                }
            }
        }
        else if (_dir == MoveDirection.LEFT)
        {
            // Searches columns to the left, nearest first, outward from the current row, checking
            // lower before upper.
            for(int _i = (int)v2_selected_1.x - 1; _i >= 0; _i --)
            {
                for(int _j = 0; _j <= size_y - 1; _j ++)
                {
                    int _upperIndex = (int)v2_selected_1.y + _j;
                    if (_upperIndex > size_y - 1) _upperIndex = (int)v2_selected_1.y;
                    int _lowerIndex = (int)v2_selected_1.y - _j;
                    if (_lowerIndex < 0) _lowerIndex = (int)v2_selected_1.y;
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_i, _lowerIndex)))
                    {
                        InputController.Instance.SelectedCell(_i, _lowerIndex);
                        return;
                    }
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_i, _upperIndex)))
                    {
                        InputController.Instance.SelectedCell(_i, _upperIndex);
                        return;
                    }
                }
            }
        }
        else if (_dir == MoveDirection.RIGHT)
        {
            // Searches columns to the right, checking upper before lower.
            for(int _i = (int)v2_selected_1.x + 1; _i < size_x; _i ++)
            {
                for(int _j = 0; _j <= size_y - 1; _j ++)
                {
                    int _upperIndex = (int)v2_selected_1.y + _j;
                    if (_upperIndex > size_y - 1) _upperIndex = (int)v2_selected_1.y;
                    int _lowerIndex = (int)v2_selected_1.y - _j;
                    if (_lowerIndex < 0) _lowerIndex = (int)v2_selected_1.y;
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_i, _upperIndex)))
                    {
                        InputController.Instance.SelectedCell(_i, _upperIndex);
                        return;
                    }
                    if (!l_showingSelectionExcludes.Contains(new Vector2(_i, _lowerIndex)))
                    {
                        InputController.Instance.SelectedCell(_i, _lowerIndex);
                        return;
                    }
                }
            }
        }
    }

    #endregion

    #region DEBUG
    /// <summary>
    /// Shows or hides level labels on every view. When shown, widgets not listed in l_wids_level
    /// are dimmed to alpha 100/255.
    /// </summary>
    public void ShowLevel(bool _b)
    {
        b_showLevel = _b;
        foreach(KeyValuePair<string, TileView> _kvp in d_tileViews)
        {
            _kvp.Value.go_level.SetActive(b_showLevel);
            if (_b && _kvp.Value.lbl_lvl_building != null)
            {
                _kvp.Value.lbl_lvl_building.text = _kvp.Value.i_lvl.ToString();
            }
            for(int _i = 0; _i < _kvp.Value.l_wids.Count; _i ++)
            {
                if (!_kvp.Value.l_wids_level.Contains(_kvp.Value.l_wids[_i]))
                {
                    _kvp.Value.l_wids[_i].alpha = _b ? 100f/255 : 1;
                }
            }

        }
    }
    #endregion


    #region UPDATE_FRAME

    /// <summary>
    /// Turns building lights on and off each frame against sky.current, skipping views with a
    /// negative level. Always-on levels only switch lights on. Other levels start night when the
    /// value passes their start and end it past their end. An end past the gradient count wraps
    /// around the cycle. After lights that were shown go off, the tile draws fresh random times.
    /// </summary>
    public void UpdateNight()
    {
        float _t = sky.current;
        for(int _i = 0; _i < _keys_d_tileViews.Count; _i ++)
        {
            TileView _view = d_tileViews[_keys_d_tileViews[_i]];
            if (_view.i_lvl < 0) continue;
            if (l_lightSch[Mathf.Min(_view.i_lvl - 1, l_lightSch.Count - 1)].b_alwaysOn)
            {
                if (!_view.b_showingNight)
                {
                    _view.SetNight(true);
                }
            }
            else 
            {
                bool _startNow = _t > _view.f_time_night_start;
                bool _endNow = false;
                // A wrapped end is reached when t plus the cycle length passes it while t is still
                // before the start. With 4 gradients, a start of 3.2 and an end of 4.5, t = 0.6
                // gives 4.6 > 4.5 and 0.6 < 3.2, so night ends.
                if (_view.f_time_night_end > sky.gradients.Count) {
                    _endNow = _t + sky.gradients.Count > _view.f_time_night_end && _t < _view.f_time_night_start;
                } else 
                {
                    _endNow = _t > _view.f_time_night_end;
                }
                // End wins over start, so a tile is never turned on in the same frame it should
                // turn off.
                if (_endNow) _startNow = false;
                if (_startNow && !_view.b_isNight)
                {
                    _view.b_isNight = true;
                    if (UnityEngine.Random.value < l_lightSch[ Mathf.Min(_view.i_lvl - 1, l_lightSch.Count - 1) ].f_night_show_chance)
                    {
                        _view.SetNight(true);
                    }
                }
                // New times are drawn only when lights were actually shown; a tile whose chance
                // roll failed just clears its night flag.
                if (_endNow && _view.b_isNight && _view.b_showingNight)
                {
                    _view.SetNight(false);
                    _view.f_time_night_start = l_lightSch[ Mathf.Min(_view.i_lvl - 1, l_lightSch.Count - 1) ].range_night_start.Randomize();
                    _view.f_time_night_end = l_lightSch[ Mathf.Min(_view.i_lvl - 1, l_lightSch.Count - 1) ].range_night_end.Randomize();
                }
                else if (_endNow)
                {
                    _view.b_isNight = false;
                }
            }
        }
    }

    /// <summary>
    /// Copies the sky tint and the selection colors each frame. After game over the tint is blended
    /// halfway toward (0.25, 0.25, 0.25), so white becomes (0.625, 0.625, 0.625).
    /// </summary>
    public void UpdateColor()
    {
        if (!b_gameover)
        {
            color_sky = sky.currentTint;
        }
        else 
        {
            color_sky = Color.Lerp(sky.currentTint, new Color(0.25f, 0.25f, 0.25f), 0.5f);
        }
        color_selection = twn_color_selection.value;
        color_selected = twn_color_selected.value;
    }

    /// <summary>
    /// Keeps the shadow at alpha 150/255 whatever color it is given.
    /// </summary>
    public void UpdateShadowColor(Color _c)
    {
        tex_shadow.color = new Color(_c.r, _c.g, _c.b, 150f/255f);
    }

    /// <summary>
    /// While a selection is open outside Idle mode, it recomputes the excluded cells from the tile
    /// map for Remove, Remove_Stone and Upgrade; other types keep the list passed to OpenSelection.
    /// It then reapplies selector visibility and clears the first selection if that cell is now
    /// excluded.
    /// </summary>
    public void UpdateSelection()
    {
        if (b_showingSelection && GameController.Instance.m_mode != GameMode.Idle)
        {
            
            if (i_showingSelectionType == GC.GC_Power.Type.Remove)
            {
                GameController.Instance.gc_tileMap.self_tileMap.GetNonBuildings(ref l_showingSelectionExcludes);
            }
            else if (i_showingSelectionType == GC.GC_Power.Type.Remove_Stone)
            {
                GameController.Instance.gc_tileMap.self_tileMap.GetNonStone(ref l_showingSelectionExcludes);
            }
            else if (i_showingSelectionType == GC.GC_Power.Type.Upgrade)
            {
                GameController.Instance.gc_tileMap.self_tileMap.GetNonUpgradables(ref l_showingSelectionExcludes);
            }
            for(int _x = 0; _x < size_x; _x ++)
            {
                for(int _y = 0; _y < size_y; _y ++)
                {
                    tileViews_selector[_x, _y].gameObject.SetActive(true);
                }
            }
            if (l_showingSelectionExcludes != null)
            {
                for(int _i = 0; _i < l_showingSelectionExcludes.Count; _i ++)
                {
                    tileViews_selector[(int)l_showingSelectionExcludes[_i].x, (int)l_showingSelectionExcludes[_i].y].gameObject.SetActive(false);
                }
            }
            if (l_showingSelectionExcludes != null && l_showingSelectionExcludes.Contains(v2_selected_1))
            {
                v2_selected_1 = new Vector2(-1, -1);
            }
        }
    }

    /// <summary>
    /// Counts indicators down by the frame time. It activates those with less than 2 seconds left
    /// and drops those that reach zero. It then syncs views: one tag per active indicator, stacked
    /// by its position in the tile's list, and one highlight per tile taken from its last
    /// indicator. Views whose indicator is no longer active go back to their pools.
    /// </summary>
    public void UpdateIndicators()
    {
        // Walks backwards so RemoveAt does not skip the next entry. An indicator that expires
        // before activation is removed from the active lookups as a no-op.
        for(int _i = _l_indicators.Count - 1; _i >= 0; _i --)
        {
            _l_indicators[_i].timer -= Time.deltaTime;
            if (_l_indicators[_i].timer <= 0)
            {
                RemoveFromActiveIndicators(_l_indicators[_i]);
                _l_indicators.RemoveAt(_i);
            }
            else if (_l_indicators[_i].timer < 2 && !_d_activeIndicatorsByID.ContainsKey(_l_indicators[_i].ID))
            {
                AddToActiveIndicators(_l_indicators[_i]);
            }
        }
        // Only tile indices 0 to 15 are visited.
        for(int _i = 0; _i < 16; _i ++)
        {
            if (!_d_activeIndicatorsByTile.ContainsKey(_i)) continue;
            int _tile = _i;
            Vector2 _v2 = GameUtils.Int2Tile(_tile);
            int _x = (int)_v2.x;
            int _y = (int)_v2.y;
            List<Indicator> _ls = _d_activeIndicatorsByTile[_tile];
            for(int _j = 0; _j < _ls.Count; _j ++)
            {
                Indicator _inc = _ls[_j];
                if (!_d_activeIndicatorViewByID.ContainsKey(_inc.ID))
                {
                    ItemDropIndicator _item = pool_tags.Get();
                    _item.tile = _inc.tile;
                    _item.ID = _inc.ID;
                    _item.SetType(s_theme, _inc.type);
                    _d_activeIndicatorViewByID[_inc.ID] = _item;
                    _l_activeIndicatorView.Add(_item);
                    UpdateLogicalDepth_Indicator(_item);
                }
                _d_activeIndicatorViewByID[_inc.ID].SetPosition(trans_tile(_x, _y), _j);
                // The highlight belongs to the tile, not to one indicator. It takes the ID and
                // index of the last indicator in the list, so it goes away only when that ID
                // leaves the active set.
                if (_j == _ls.Count - 1)
                {
                    // Add tile indicator.
                    if (!_d_activeIndicatorTileViewByTile.ContainsKey(_tile))
                    {
                        ItemDropIndicator _item = pool_highlight.Get();
                        _item.tile = _inc.tile;
                        _d_activeIndicatorTileViewByTile[_tile] = _item;
                        _l_activeIndicatorTileView.Add(_item);
                        UpdateLogicalDepth_Indicator(_item);
                    }
                    _d_activeIndicatorTileViewByTile[_tile].ID = _inc.ID;
                    _d_activeIndicatorTileViewByTile[_tile].SetPosition(trans_tile(_x, _y), 0);
                    _d_activeIndicatorTileViewByTile[_tile].SetIndex(s_theme, _inc.index);
                }
            }
        }
        // Release passes run backwards for the same RemoveAt reason as above; tags are matched by
        // their own ID, and highlights by the ID they last took.
        for(int _i = _l_activeIndicatorView.Count - 1; _i >= 0; _i --)
        {
            ItemDropIndicator _inc = _l_activeIndicatorView[_i];
            if (!_d_activeIndicatorsByID.ContainsKey(_inc.ID))
            {
                pool_tags.Return(_inc);
                _d_activeIndicatorViewByID.Remove(_inc.ID);
                _l_activeIndicatorView.RemoveAt(_i);
            }
        }
        for(int _i = _l_activeIndicatorTileView.Count - 1; _i >= 0; _i --)
        {
            ItemDropIndicator _inc = _l_activeIndicatorTileView[_i];
            if (!_d_activeIndicatorsByID.ContainsKey(_inc.ID))
            {
                pool_highlight.Return(_inc);
                _d_activeIndicatorTileViewByTile.Remove(_inc.tile);
                _l_activeIndicatorTileView.RemoveAt(_i);
            }
        }
    }

    /// <summary>
    /// Registers an indicator in all three active lookups, creating the tile's list the first time
    /// that tile is used.
    /// </summary>
    void AddToActiveIndicators(Indicator _inc)
    {
        _l_activeIndicators.Add(_inc);
        if (!_d_activeIndicatorsByTile.ContainsKey(_inc.tile))
        {
            _d_activeIndicatorsByTile[_inc.tile] = new List<Indicator>();
        }
        _d_activeIndicatorsByTile[_inc.tile].Add(_inc);
        _d_activeIndicatorsByID[_inc.ID] = _inc;
    }
    /// <summary>
    /// Removes an indicator from the active lookups. A tile's list stays in the dictionary even
    /// when empty, and UpdateIndicators then loops over it without doing anything.
    /// </summary>
    void RemoveFromActiveIndicators(Indicator _inc)
    {
        _l_activeIndicators.Remove(_inc);
        if (_d_activeIndicatorsByTile.ContainsKey(_inc.tile))
        {
            _d_activeIndicatorsByTile[_inc.tile].Remove(_inc);
        }
        _d_activeIndicatorsByID.Remove(_inc.ID);
    }

    #endregion

    #region EVENT_LISTENERS

    /// <summary>
    /// Paired with removeListeners through OnEnable and OnDisable; both must list the same handlers
    /// so that every subscription is detached.
    /// </summary>
    public void addListeners()
    {
        GameController.OnMove += _onMove;
        GameController.OnRemove += _onRemove;
        GameController.OnUpgrade += _onUpgrade;
        GameController.OnSwap += _onSwap;
        GameController.OnCreate += _onCreate;
        GameController.OnReverse += _onReverse;
        GameController.OnShuffle += _onShuffle;
        GameController.OnOpenSelection += _onOpenSelection;
        InputController.OnCellSelected += _onCellSelected;
        InputController.OnCellSelected_Movement += _onCellSelected_Movement;
        GameController.OnDidNotMove += _onDidNotMove;
        GameController.OnAddIndicator_Pass += _onAddIndicatorPass;
    }
    public void removeListeners()
    {
        GameController.OnMove -= _onMove;
        GameController.OnRemove -= _onRemove;
        GameController.OnUpgrade -= _onUpgrade;
        GameController.OnSwap -= _onSwap;
        GameController.OnCreate -= _onCreate;
        GameController.OnReverse -= _onReverse;
        GameController.OnShuffle -= _onShuffle;
        GameController.OnOpenSelection -= _onOpenSelection;
        InputController.OnCellSelected -= _onCellSelected;
        InputController.OnCellSelected_Movement -= _onCellSelected_Movement;
        GameController.OnDidNotMove -= _onDidNotMove;
        GameController.OnAddIndicator_Pass -= _onAddIndicatorPass;
    }


    void _onMove(MoveEvent _mov)
    {
        HandleMoveEvent(_mov);
    }
    void _onRemove(RemoveEvent _rmv)
    {
        HandleRemoveEvent(_rmv);
    }
    void _onUpgrade(UpgradeEvent _upg)
    {
        HandleUpgradeEvent(_upg);
    }
    void _onSwap(SwapEvent _mv)
    {
        HandleSwapEvent(_mv);
    }
    void _onCreate(CreateEvent _cre)
    {
        HandleCreateEvent(_cre);
    }
    /// <summary>
    /// Only the first stack in the list is undone.
    /// </summary>
    void _onReverse(List<EventStack> _ev)
    {
        HandleReverseEvent(_ev[0]);
    }
    void _onShuffle(ShuffleEvent _ev)
    {
        HandleShuffleEvent(_ev);
    }
    void _onOpenSelection(List<Vector2> _ex, GC.GC_Power.Type _type)
    {
        OpenSelection(_ex, _type);
    }
    void _onCellSelected(int x, int y)
    {
        Selected(x, y);
    }
    void _onCellSelected_Movement(MoveDirection _dir)
    {
        Selected_Movement(_dir);
    }
    void _onDidNotMove(MoveDirection _dir)
    {
        HandleDidNotMove(_dir);
    }
    /// <summary>
    /// Queues a drop indicator from a pass-state message with a fresh ID. UpdateIndicators shows it
    /// once it has less than 2 seconds left.
    /// </summary>
    void _onAddIndicatorPass(PassStateSmall _small)
    {
        int _tile = _small.i_tile;
        float _time = _small.f_time;
        int _lvl = _small.i_lvl;
        int _bid = _small.i_bID;
        int _index = _small.i_from;
        IndicatorType _indicatorType = _small.type;
        Indicator _new = new Indicator()
        {
            ID = _i_indicatorID ++,
            tile = _tile,
            timer = _time,
            level = _lvl,
            bID = _bid,
            index = _index,
            type = _indicatorType
        };
        _l_indicators.Add(_new);
    }
    #endregion

    #region MONOBEHAVIOUR
    /// <summary>
    /// Hides the board and prepares every tile pool, setting the cached transforms that CreateTile
    /// uses, before any event can ask for a view.
    /// </summary>
    void Awake()
    {
        go_parent.SetActive(false);
        pool_buildings.Init();
        pool_bombs.Init();
        pool_diamonds.Init();
        pool_stones.Init();
    }
    void Start()
    {
    }
    void OnEnable()
    {
        addListeners();
    }
    void OnDisable()
    {
        removeListeners();
    }
    void OnDestroy()
    {
    }
    #endregion

    #region MISC
    /// <summary>
    /// Depth rises toward low rows and low columns. For LEFT and RIGHT the row weighs 16 and the
    /// column 2; other directions swap the roles. With i_startingDepth 0 on a LEFT move, (0,0)
    /// gives 54, (3,0) gives 48 and (0,1) gives 38.
    /// </summary>
    int BaseLogicalDepth(MoveDirection _dir, int x, int y)
    {
        if (_dir == MoveDirection.LEFT || _dir == MoveDirection.RIGHT)
        {
            return 48 - 16 * (y) + (6 - 2 * x) + i_startingDepth;
        }
        return 48 - 16 * (x) + (6 - 2 * y) + i_startingDepth;
    }
    /// <summary>
    /// Resting depth, always computed with the LEFT formula.
    /// </summary>
    public int BaseLogicalDepth(int x, int y)
    {
        return BaseLogicalDepth(MoveDirection.LEFT, x, y);
    }

    #endregion

    #region MONOBEHAVIOUR_UPDATE
    /// <summary>
    /// Per-frame order: lights, colors, selection, indicators, then deferred move effects.
    /// </summary>
    void Update()
    {
        UpdateNight();
        UpdateColor();
        UpdateSelection();
        UpdateIndicators();
        UpdateMovCleanupSchedule();
    }

    #endregion

    /// <summary>
    /// Dumps the grid row by row from the top, with "n" for an empty cell and ID_level otherwise. A
    /// 2x2 board with a tile "a" at level 3 in its top-left cell gives "a_3,n\nn,n\n".
    /// </summary>
    public string LogIDs()
    {
        string _s = string.Empty;
        for(int _y = size_y - 1; _y >= 0; _y--)
        {
            for(int _x = 0; _x < size_x; _x ++)
            {
                _s += tileViews[_x, _y] == null ? "n" : tileViews[_x, _y].ID + "_" + tileViews[_x, _y].i_lvl;
                _s += _x == size_x - 1 ? "\n" : ",";
            }
        }
        return _s;
    }

    #region DEBUG FUNCTIONS

    /// <summary>
    /// Editor action that refills the tile pools with fresh instances: 40 buildings, 40 stones, 25
    /// diamonds and 25 bombs.
    /// </summary>
    [ContextMenu("Fill pools")]
    void d_debug()
    {
        NGUITools.DestroyChildren(pool_buildings.parent);
        pool_buildings.items.Clear();
        for (int _i = 0; _i < 40; _i ++)
        {
            TileView _view = Instantiate(prefab_tile_building);
            Utils.SetParentAndResetLocalTransform(pool_buildings.parent, _view.transform);
            pool_buildings.items.Add(_view);
        }
        NGUITools.DestroyChildren(pool_stones.parent);
        pool_stones.items.Clear();
        for (int _i = 0; _i < 40; _i ++)
        {
            TileView _view = Instantiate(prefab_tile_stone);
            Utils.SetParentAndResetLocalTransform(pool_stones.parent, _view.transform);
            pool_stones.items.Add(_view);
        }
        NGUITools.DestroyChildren(pool_diamonds.parent);
        pool_diamonds.items.Clear();
        for (int _i = 0; _i < 25; _i ++)
        {
            TileView _view = Instantiate(prefab_tile_diamond);
            Utils.SetParentAndResetLocalTransform(pool_diamonds.parent, _view.transform);
            pool_diamonds.items.Add(_view);
        }
        NGUITools.DestroyChildren(pool_bombs.parent);
        pool_bombs.items.Clear();
        for (int _i = 0; _i < 25; _i ++)
        {
            TileView _view = Instantiate(prefab_tile_bomb);
            Utils.SetParentAndResetLocalTransform(pool_bombs.parent, _view.transform);
            pool_bombs.items.Add(_view);
        }
    }

    /// <summary>
    /// Editor action that refills both indicator pools with 16 instances each.
    /// </summary>
    [ContextMenu("Fill pools indicators")]
    void d_debug2()
    {
        NGUITools.DestroyChildren(pool_tags.parent);
        pool_tags.items.Clear();
        for (int _i = 0; _i < 16; _i ++)
        {
            ItemDropIndicator _view = Instantiate(prefab_tile_indicator_tag);
            Utils.SetParentAndResetLocalTransform(pool_tags.parent, _view.transform);
            pool_tags.items.Add(_view);
        }
        NGUITools.DestroyChildren(pool_highlight.parent);
        pool_highlight.items.Clear();
        for (int _i = 0; _i < 16; _i ++)
        {
            ItemDropIndicator _view = Instantiate(prefab_tile_indicator_hightlight);
            Utils.SetParentAndResetLocalTransform(pool_highlight.parent, _view.transform);
            pool_highlight.items.Add(_view);
        }
    }

    /// <summary>
    /// Editor action that rotates every view after one second without rebuilding the grid.
    /// </summary>
    [ContextMenu("Rotate")]
    void d_rotate()
    {
        DOTween.Sequence().AppendInterval(1f).AppendCallback(() => 
        {
            foreach(KeyValuePair<string, TileView> _kvp in d_tileViews)
            {
                _kvp.Value.DoClockwise(f_movTime, false);
            }
        });
        
    }

    [ContextMenu("Init static tiles")]
    void d_init()
    {
        InitStaticTiles();
    }

    [ContextMenu("Remove all")]
    void d_rm()
    {
        RemoveAllTiles();
    }

    /// <summary>
    /// Editor action that prefixes "_" to the first child of every anchor in row or column 4; each
    /// run adds another underscore.
    /// </summary>
    [ContextMenu("d")]
    public void dd()
    {
        for(int _i = 0; _i < 5; _i ++)
        {
            for(int _j = 0; _j < 5; _j ++)
            {
                if (_i == 4 || _j == 4)
                {
                    trans_tile(_i, _j).GetChild(0).name = "_" + trans_tile(_i, _j).GetChild(0).name;
                }
            }
        }
    }

    [ContextMenu("debug")]
    public void d_d()
    {
    }
    #endregion

    #region INNERFUNCTIONS

    /// <summary>
    /// A scheduled drop marker: tile index, seconds left, and the level, bID, source index and type
    /// it shows.
    /// </summary>
    [System.Serializable]
    public class Indicator
    {
        public int ID;
        public int tile;
        public float timer;
        public int level;
        public int bID;
        public int index;
        public IndicatorType type;
    }

    /// <summary>
    /// Round-robin pool: Get hands out the next item whether or not it is still shown, so with 16
    /// items the 17th call reuses the first. Return reparents and hides the item without moving the
    /// index.
    /// </summary>
    [System.Serializable]
    public class IndicatorPool
    {
        public List<ItemDropIndicator> items;
        public Transform parent;
        public int i_index;

        public ItemDropIndicator Get()
        {
            ItemDropIndicator _inc = items[i_index];
            i_index = (i_index + 1) % items.Count;
            _inc.gameObject.SetActive(true);
            return _inc;
        }

        public void Return(ItemDropIndicator _inc)
        {
            Utils.SetParentAndResetLocalTransform(parent, _inc.transform);
            _inc.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pool of tile views tracked by b_inUse. Get sorts the list with TileView's own ordering and
    /// takes the first free view. When all are in use it logs an error and returns null.
    /// </summary>
    [System.Serializable]
    public class TileViewPool
    {
        public List<TileView> items;
        public Transform parent;
        public TileView Get()
        {
            items.Sort();
            for (int _i = 0; _i < items.Count; _i ++)
            {
                TileView _view = items[_i];
                if (!_view.b_inUse)
                {
                    _view.b_inUse = true;
                    _view.gameObject.SetActive(true);
                    _view.anim.StopAll();
                    return _view;
                }
            }
            Debug.LogError("All items not in pool: " + parent.name);
            return null;
        }
        /// <summary>
        /// Records when the view was freed, frees it and parks it under the pool's parent, hidden.
        /// </summary>
        public void Return(TileView _view)
        {
            _view.f_lastUsed = Time.time;
            _view.b_inUse = false;
            Utils.SetParentAndResetLocalTransform(parent, _view.transform);
            _view.gameObject.SetActive(false);
        }
        /// <summary>
        /// Must run before Get: it resets each view's animation and state, hides it, frees it and
        /// caches its transform.
        /// </summary>
        public void Init()
        {
            for (int _i = 0; _i < items.Count; _i ++)
            {
                items[_i].anim.init();
                items[_i].Init();
                items[_i].gameObject.SetActive(false);
                items[_i].b_inUse = false;
                items[_i].cachedTransform = items[_i].transform;
            }
        }
        /// <summary>
        /// Hides free views that are still active; no in-use flag changes.
        /// </summary>
        public void ReturnUnusedToPool()
        {
            for(int _i = 0; _i < items.Count; _i ++)
            {
                TileView _view = items[_i];
                if (!_view.b_inUse && _view.gameObject.activeSelf)
                {
                    _view.gameObject.SetActive(false);
                    _view.anim.StopAll();
                }
            }
        }
        /// <summary>
        /// Frees and hides every view, stopping animations, without reparenting.
        /// </summary>
        public void ReturnAllToPool()
        {
            for(int _i = 0; _i < items.Count; _i ++)
            {
                TileView _view = items[_i];
                _view.b_inUse = false;
                _view.gameObject.SetActive(false);
                _view.anim.StopAll();
            }
        }
    }
    #endregion
}
