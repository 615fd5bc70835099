/*
 * Renders one remote player's tile board as a mirror of that player's game state, driven by the
 * ghost events that the ghost controller raises for every player. Each handler first filters the
 * event by player ID, then edits three structures that must stay in agreement: the per-cell grid,
 * the ID-keyed dictionary and that dictionary's key list. It then schedules DOTween sequences that
 * animate tiles and later return their views to the pools, which are split by tile type. Draw
 * order is recomputed as a logical depth from cell coordinates, once while tiles move and again
 * after they settle. When an event names a tile the board lacks, or a shuffle is undone, the board
 * is rebuilt from the player's tile map.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TileViewController_Ghost : MonoBehaviour
{
	/// <summary>
	/// Main board controller that this ghost reads its shared settings from: sky, light schedules
	/// and night ranges.
	/// </summary>
	[Space (20f)]
	public TileViewController viewController;
	[Space (20f)]
	public string s_playerID;

	/// <summary>
	/// One pool per tile type; GetTileFromPool and ReturnTileToPool choose the pool from the
	/// level's tile type, so a view must go back to the pool of the type it was taken for.
	/// </summary>
	[Space (20f)]
	public TileViewController.TileViewPool pool_buildings;
	public TileViewController.TileViewPool pool_stones;
	public TileViewController.TileViewPool pool_diamonds;
	public TileViewController.TileViewPool pool_bombs;

	[Space (20f)]
	public TweenTransformVariant twn_swap;
	public TweenScale twn_swap_scale;
	/// <summary>
	/// Every move, create and remove handler returns at once while this is true, so board events
	/// are ignored during a swap.
	/// </summary>
	private bool b_swapping;

	/// <summary>
	/// Offset added to every value from BaseLogicalDepth, which places this whole board's draw
	/// order relative to other boards.
	/// </summary>
	[Space (20f)]
	public int i_startingDepth;

	/// <summary>
	/// Cell anchor transforms, laid out row by row, either 16 entries (4 wide) or 25 entries (5
	/// wide); see trans_tile.
	/// </summary>
	public List<Transform> trans_tiles;

	[Space (20f)]
	public GameObject go_parent;
	public GameObject go_shadow;
	public UITexture tex_shadow;
	[Space (20f)]
	public UITweenerAnimation anim;

	public Color color_sky;

	/// <summary>
	/// Counter IDs of animations still in progress; each handler adds one ID and a sequence removes
	/// it about one second later.
	/// </summary>
	public List<int> l_activeAnimations = new List<int>();
	public List<Sequence> l_sequences = new List<Sequence>();
	public int i_activeID;

	[Space (20f)]
	public TileHoleView holeView;

	/// <summary>
	/// Background cell views, one per cell, kept under the tile views (their depth is one less) and
	/// recreated by InitStaticTiles.
	/// </summary>
	private TileView[,] tileViews_base = new TileView[5,5];
	/// <summary>
	/// Tile view currently in each cell, indexed [x, y]; null means the cell is empty.
	/// </summary>
	private TileView[,] tileViews = new TileView[5,5];
	/// <summary>
	/// Board width and height, replaced from the player's tile map in InitFromPlayer; the arrays
	/// are reallocated to this size in InitStaticTiles.
	/// </summary>
	public int size_x = 4;
	public int size_y = 4;
	public string s_theme;

	private bool b_gameover;

	//local tiles
	private Dictionary<string, TileView> d_tileViews = new Dictionary<string, TileView>();
	private List<string> _keys_d_tileViews = new List<string>();

	/// <summary>
	/// These five lists-of-lists act as a ring of buffers: HandleMoveEvent takes slot _pool_index
	/// and advances it, so the delayed callback of a move keeps its own lists while up to four
	/// later moves fill the other slots.
	/// </summary>
	private List<List<TileView>> _ls_destoyingViews = new List<List<TileView>>()
	{
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16)
	};
	private List<List<TileView>> _ls_destoyingViewsBySkill = new List<List<TileView>>()
	{
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16)
	};
	private List<List<TileView>> _ls_newViews_merged = new List<List<TileView>>()
	{
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16)
	};
	private List<List<TileView>> _ls_newViews_created = new List<List<TileView>>()
	{
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16)
	};
	private List<List<TileView>> _ls_newViews_created_immediate = new List<List<TileView>>()
	{
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16),
		new List<TileView>(16)
	};
	/// <summary>
	/// Ring slot the next move event will use; it wraps modulo 5.
	/// </summary>
	private int _pool_index;

	public GameController m_gc { get { return GameController.Instance; } }
	public GhostPlayer player { get { return m_gc.gc_ghost.GetPlayer (s_playerID); } }
	public List<TileViewController.LightSchedule> l_lightSch { get { return viewController.l_lightSch; } }

	/// <summary>
	/// Slide duration 0.15 s; the spawn delay below is 0.21 s.
	/// </summary>
	public float f_movTime { get { return 15f / 100f; } }
	public float f_spawnTime { get { return 21f / 100f; } }

	public TileView prefab_tile_base { get { return viewController.prefab_tile_base; } }
	/// <summary>
	/// Maps a cell to its anchor: with 16 anchors cell (2,1) is entry 1*4+2 = 6, otherwise the
	/// 5-wide layout gives 1*5+2 = 7.
	/// </summary>
	public Transform trans_tile (int _x, int _y) { 
		if (trans_tiles.Count == 4 * 4) { return trans_tiles [_y * 4 + _x]; }
		return trans_tiles [_y * 5 + _x]; 
	}
	public UIGradientAnimation sky { get { return viewController.sky; } }
	public Range_Float range_night_start { get { return viewController.range_night_start; } }
	public Range_Float range_night_end { get { return viewController.range_night_end; } }

	public TileViewController d_tvc;

	/// <summary>
	/// Takes a view from the pool for the level's tile type and dresses it for the current theme.
	/// Buildings get every sprite layer, an extra-level marker above the configured maximum level
	/// and the shared material; stones, diamonds and bombs get only the tile sprite. The view is
	/// bound to this ghost instead of the main controller.
	/// </summary>
	public TileView GetTileFromPool (int _level) {

		TileView _view = null;

		if (GameUtils.GetTileType (_level) == TileType.Building) {
			_view = pool_buildings.Get ();
			_view.Init ();
			// Levels beyond the configured count show the surplus as an extra marker, e.g. with 12
			// levels configured, level 14 gets SetAdditional(2).
			if (_level > GameSettings.Instance.i_levels) {
				_view.SetAdditional (_level - GameSettings.Instance.i_levels);
			}
			if (_view.spr_tile != null) { _view.spr_tile.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level); }
			_view.spr_building.sprite = ResourceController.Instance.GetBuildingSprite(s_theme, _level);
			_view.spr_light.sprite = ResourceController.Instance.GetBuildingLightSprite(s_theme, _level);

			if (_view.spr_tile_white != null) { _view.spr_tile_white.sprite = ResourceController.Instance.GetTileSprite(s_theme, _level); }
			_view.spr_building_white.sprite = ResourceController.Instance.GetBuildingSprite(s_theme, _level);

			if (_view.spr_tile != null) { _view.spr_tile.material = d_tvc.mat_mp; }
			if (_view.spr_tile_white != null) { _view.spr_tile_white.material = d_tvc.mat_mp; }
			_view.spr_light.material = _view.spr_building.material = _view.spr_building_white.material = d_tvc.mat_mp;

		} else if (GameUtils.GetTileType (_level) == TileType.Stone) {
			_view = pool_stones.Get ();
			_view.SetStoneLevel (_level);
			_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite (s_theme, _level);
		} else if (GameUtils.GetTileType (_level) == TileType.Diamond) {
			_view = pool_diamonds.Get ();
			_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite (s_theme, _level);
		} else if (GameUtils.GetTileType (_level) == TileType.Bomb) {
			_view = pool_bombs.Get ();
			_view.spr_tile.sprite = ResourceController.Instance.GetTileSprite (s_theme, _level);
		}

		_view.s_theme = s_theme;
		_view.view_controller = null;
		_view.view_controller_ghost = this;

		return _view;
	}

	/// <summary>
	/// Chooses the pool from the view's current level, so i_lvl must still be the level the view
	/// was taken for.
	/// </summary>
	public void ReturnTileToPool (TileView _view) {
		int _level = _view.i_lvl;
		if (GameUtils.GetTileType (_level) == TileType.Building) {
			pool_buildings.Return (_view);
		} else if (GameUtils.GetTileType (_level) == TileType.Stone) {
			pool_stones.Return (_view);
		} else if (GameUtils.GetTileType (_level) == TileType.Diamond) {
			pool_diamonds.Return (_view);
		} else if (GameUtils.GetTileType (_level) == TileType.Bomb) {
			pool_bombs.Return (_view);
		}
	}

	/// <summary>
	/// Kills only sequences tagged by RegisterSequence; untagged sequences created elsewhere in
	/// this class keep running.
	/// </summary>
	public void StopAllSequences () {
		DOTween.Kill("ghost" + s_playerID);
	}

	/// <summary>
	/// Updates the logical depth of all tiles with starting depth.
	/// </summary>
	[ContextMenu("Update Depth")]
	public void UpdateLogicalDepth_Static_All () {
		// Sets every cell to its resting depth, with the background view placed one step below the
		// tile view of the same cell.
		for (int y = 0; y < size_y; y++) {
			for (int x = 0; x < size_x; x++) {
				TileView _view = tileViews_base [x, y];
				TileView _viewa = tileViews [x, y];
				if (_view != null) { _view.UpdateLogicalDepth (BaseLogicalDepth (x, y) - 1); }
				if (_viewa != null) { _viewa.UpdateLogicalDepth (BaseLogicalDepth (x, y)); }
			}
		}
	}

	/// <summary>
	/// Gives all live tiles their in-motion depth and moves background views to the base depth for
	/// the move direction.
	/// </summary>
	public void UpdateLogicalDepth_Moving_All (MoveEvent _mov)
	{
		//update d tiles
		for (int i = 0; i < _keys_d_tileViews.Count; i++) {
			UpdateLogicalDepth_Moving (_mov, d_tileViews[_keys_d_tileViews[i]]);
		}

		//base tiles
		for (int y = 0; y < size_y; y++) {
			for (int x = 0; x < size_x; x++) {
				TileView _viewbase = tileViews_base [x, y];
				if (_viewbase != null) { _viewbase.UpdateLogicalDepth (BaseLogicalDepth (_mov.direction, x, y)); }
			}
		}
	}

	/// <summary>
	/// Raises a tile above its static order while it moves. For LEFT, a merge result gets +11, a
	/// tile in a row that moved gets +10 and any other tile gets +1. DOWN applies the same rule to
	/// moved columns. RIGHT and UP always add +1. For example, a LEFT move at x=1, y=2 with
	/// starting depth 0 gives a base of 48-32+4 = 20, so 30 in a moved row.
	/// </summary>
	public void UpdateLogicalDepth_Moving (MoveEvent _mov, TileView _view, bool _forceIsMerge = false) {
		
		int x = _view.x;
		int y = _view.y;

		int i_depth = 0;
		if (_mov.direction == MoveDirection.LEFT) {
			if (_forceIsMerge) {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 9 + 2;
			} else if (_mov.l_movedRow.Contains(y)) {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 8 + 2;
			} else {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 1;
			}
		} else if (_mov.direction == MoveDirection.RIGHT) {
			i_depth = BaseLogicalDepth (_mov.direction, x, y) + 1;
		} else if (_mov.direction == MoveDirection.UP) {
			i_depth = BaseLogicalDepth (_mov.direction, x, y) + 1;
		} else if (_mov.direction == MoveDirection.DOWN) {
			if (_forceIsMerge) {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 9 + 2;
			} else if (_mov.l_movedCol.Contains(x)) {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 8 + 2;
			} else {
				i_depth = BaseLogicalDepth (_mov.direction, x, y) + 1;
			}
		}

		_view.UpdateLogicalDepth (i_depth);
	}

	/// <summary>
	/// Handles the move event.
	/// </summary>
	public void HandleMoveEvent (MoveEvent _ev) {

		// All bookkeeping below happens at once; visual changes wait for the delayed callback,
		// which runs after f_movTime.
		if (b_swapping) { return; }

		//begin moving any tiles
		//keep track of all destroyed and created tiles

		UpdateLogicalDepth_Moving_All (_ev);
		// The callback captures these list references, so they are cleared here, when their slot
		// is taken again, not when the event is handled.
		List<TileView> _l_destoyingViews = _ls_destoyingViews[_pool_index];
		_l_destoyingViews.Clear ();
		List<TileView> _l_destoyingViewsBySkill = _ls_destoyingViewsBySkill[_pool_index];
		_l_destoyingViewsBySkill.Clear ();
		List<TileView> _l_newViews_merged = _ls_newViews_merged[_pool_index];
		_l_newViews_merged.Clear ();
		List<TileView> _l_newViews_created = _ls_newViews_created[_pool_index];
		_l_newViews_created.Clear ();
		List<TileView> _l_newViews_created_immediate = _ls_newViews_created_immediate[_pool_index];
		_l_newViews_created_immediate.Clear ();

		_pool_index = (_pool_index + 1) % _ls_destoyingViews.Count;



		//move tiles
		for (int i = 0; i < _ev.l_moves.Count; i++) {
			
			MoveEventInfo _info = _ev.l_moves[i];
			// Any unknown ID means this board has drifted from the player's state; it logs the
			// grid and rebuilds from the player, dropping the rest of the event.
			if (!d_tileViews.ContainsKey(_info.ID)) { Debug.LogError ("ID not found: " + _info.ID + "\n" + LogIDs()); InitFromPlayer (); return; }
			if (_info.b_merged && !d_tileViews.ContainsKey(_info.toID)) { Debug.LogError ("toID not found: " + _info.toID + "\n" + LogIDs()); InitFromPlayer (); return; }

			TileView _tile = d_tileViews[_info.ID];

			// Plain slide: the cell grid is updated now, while the view animates between the two
			// anchors.
			if (_info.b_merged == false) {
				_tile.DoMove (
					trans_tile(_info.fromX, _info.fromY), 
					trans_tile(_info.toX, _info.toY), 
					f_movTime);
				tileViews[_tile.x, _tile.y] = null;
				_tile.x = _info.toX;
				_tile.y = _info.toY;
				tileViews[_tile.x, _tile.y] = _tile;
			} else {

				if (!d_tileViews.ContainsKey(_info.toID)) { Debug.LogError ("ID not found: " + _info.toID + "\n" + LogIDs()); InitFromPlayer (); return; }
				TileView _toTile = d_tileViews[_info.toID];

				// For a merge, the mover is first put in the destination cell; when CreateTile
				// runs below it overwrites that cell with the merged view.
				tileViews[_tile.x, _tile.y] = null;
				_tile.x = _info.toX;
				_tile.y = _info.toY;
				tileViews[_tile.x, _tile.y] = _tile;

				d_tileViews.Remove (_tile.ID);
				d_tileViews.Remove (_toTile.ID);

				_keys_d_tileViews.Remove (_tile.ID);
				_keys_d_tileViews.Remove (_toTile.ID);

				// In Survival mode, merges at or above the building-to-stone level make no merged
				// view: the target is destroyed by the skill animation, and the matching remove
				// events below are skipped.
				if (GameController.Instance.m_mode == GameMode.Survival && _info.toLevel >= DebugSettings.Instance.i_surv_building2stone_lvl) {
					_l_destoyingViewsBySkill.Add (_toTile);
				} else {
					//show animation when repalcing
					_l_destoyingViews.Add (_toTile);

					// The merged view takes the mover's ID and is parked far off-screen until the
					// callback resets its local position to its cell.
					TileView _newtile = CreateTile (_info.toX, _info.toY, _info.toLevel, _info.ID, -1, -1);
					_newtile.gameObject.SetActive (true);
					_newtile.transform.position = new Vector3 (10000f, 10000f, 10000f);
					_newtile.transform.localScale = Vector3.one;

					UpdateLogicalDepth_Moving (_ev, _newtile, true);
					_l_newViews_merged.Add (_newtile);
				}

				_tile.DoMove (
					trans_tile(_info.fromX, _info.fromY), 
					trans_tile(_info.toX, _info.toY), 
					f_movTime);
				// Clearing b_inUse on both merging views marks them free; the callback returns to
				// the pool only views still marked free.
				_tile.b_inUse = false;
				_tile.f_lastUsed = Time.time;
				_toTile.b_inUse = false;
				_toTile.f_lastUsed = Time.time;

				_l_destoyingViews.Add (_tile);
			}
		}

		//handle creates
		for (int i = 0; i < _ev.l_creates.Count; i++) {
			CreateEventInfo _info = _ev.l_creates[i];

			// New tiles stay hidden until the slide ends; Pass-type creates are later played with
			// the immediate flag set.
			TileView _newtile = CreateTile (_info.x, _info.y, _info.level, _info.ID, _info.bID, _info.belong);
			_newtile.gameObject.SetActive (false);
			_newtile.UpdateLogicalDepth (BaseLogicalDepth (_ev.direction, _info.x, _info.y) + 1);

			if (_info.type == CreateType.Pass) {
				_l_newViews_created_immediate.Add (_newtile);
			} else {
				_l_newViews_created.Add (_newtile);
			}
		}

		//handle removes
		for (int i = 0; i < _ev.l_removes.Count; i++) {
			RemoveEventInfo _info = _ev.l_removes[i];

			//exceptions
			if (GameController.Instance.m_mode == GameMode.Survival && _info.level >= DebugSettings.Instance.i_surv_building2stone_lvl) {
				//return the moved tiles instead
				continue;
			}

			TileView _view = d_tileViews [_info.ID];
			d_tileViews.Remove (_info.ID);
			_keys_d_tileViews.Remove (_info.ID);

			//tiles destroyed from a skill (exception)
			if (_info.type == RemoveType.Skill) {
				_l_destoyingViewsBySkill.Add (_view);
				continue;
			}

			// DoCreate(false, …) returns the length of the disappear animation, so the view goes
			// back to its pool only when that animation ends.
			Sequence _seq = DOTween.Sequence ();
			_seq.AppendInterval (_view.DoCreate (false, false));
			_seq.AppendCallback (delegate {
				ReturnTileToPool(_view);
			});

			RegisterSequence (_seq);
		}

		//handle levels
		for (int i = 0; i < _ev.l_levels.Count; i++) {
			LevelEventInfo _info = _ev.l_levels [i];

			// Level changes for IDs that are no longer on the board are ignored.
			if (d_tileViews.ContainsKey (_info.ID) == false) {
				continue;
			}
			TileView _tile = d_tileViews [_info.ID];
			_tile.UpdateStoneLevel (_info.toLevel);
		}

		// Raises the frame rate for the animation; the ID is kept in l_activeAnimations for
		// f_movTime plus 1 s.
		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		Sequence _seq_depth = DOTween.Sequence ();
		_seq_depth.AppendInterval (f_movTime);
		_seq_depth.AppendCallback (delegate {

			//static depth after animations
			UpdateLogicalDepth_Static_All();

			//destroy and create
			for (int i = 0; i < _l_destoyingViews.Count; i++) {
				// Views marked in use again are skipped here, so a view still in use is never
				// pooled twice.
				if (_l_destoyingViews[i].b_inUse) {
					//dont return if another sequence is currently using it
				} else {
					ReturnTileToPool(_l_destoyingViews[i]);
				}
			}
			//destroy by skill
			for (int i = 0; i < _l_destoyingViewsBySkill.Count; i++) {
				Sequence _seq = DOTween.Sequence ();
				TileView _view = _l_destoyingViewsBySkill[i];
				// DoDestroyBySkill returns the animation length, which delays the pool return.
				_seq.AppendInterval (_view.DoDestroyBySkill ());
				_seq.AppendCallback (delegate {
					ReturnTileToPool(_view);
				});
				RegisterSequence (_seq);
			}


			bool b_coin = false;
			for (int i = 0; i < _l_newViews_merged.Count; i++) {
				_l_newViews_merged[i].gameObject.SetActive (true);
				_l_newViews_merged[i].transform.localPosition = Vector3.zero;
				_l_newViews_merged[i].DoMerged (true);
				// The coin table is indexed with the level clamped to the configured maximum, so
				// extra levels read the top entry.
				if (_l_newViews_merged[i].i_lvl > 0 && GameSettings.Instance.l_coins [
						Mathf.Min (GameSettings.Instance.i_levels, _l_newViews_merged [i].i_lvl)] > 0
				) {
					b_coin = true;
				}
			}

			for (int i = 0; i < _l_newViews_created.Count; i++) {
				_l_newViews_created[i].gameObject.SetActive (true);
				_l_newViews_created[i].DoCreate (true, false);
			}
			for (int i = 0; i < _l_newViews_created_immediate.Count; i++) {
				_l_newViews_created_immediate[i].gameObject.SetActive (true);
				_l_newViews_created_immediate[i].DoCreate (true, true);
			}

			//prepare for reuse
			_l_destoyingViews.Clear ();
			_l_newViews_merged.Clear ();
			_l_newViews_created.Clear ();
			_l_newViews_created_immediate.Clear ();
		});
		// The active ID stays registered one second past the reveal, then it is cleared.
		_seq_depth.AppendInterval (1f);
		_seq_depth.AppendCallback (delegate {
			l_activeAnimations.Remove (_activeID);
			l_sequences.Remove (_seq_depth);
		});

		RegisterSequence (_seq_depth);
	}

	/// <summary>
	/// Handles the create event.
	/// </summary>
	public void HandleCreateEvent (CreateEvent _ev) {

		// Unlike a move, a create replaces any view already in its cell, animating the old view
		// out and pooling it afterwards.
		if (b_swapping) { return; }

		//create tiles
		for (int i = 0; i < _ev.l_creates.Count; i++) {

			CreateEventInfo _info = _ev.l_creates[i];

			//remove the old tile
			if (tileViews [_info.x, _info.y] != null) {
				TileView _rmTile = tileViews [_info.x, _info.y];
				d_tileViews.Remove (_rmTile.ID);
				_keys_d_tileViews.Remove (_rmTile.ID);

				Sequence _seq = DOTween.Sequence ();
				_seq.AppendInterval (_rmTile.DoCreate (false, false));
				_seq.AppendCallback (delegate {
					ReturnTileToPool (_rmTile);
				});

				tileViews [_info.x, _info.y] = null;
				RegisterSequence (_seq);
			}

			TileView _newtile = CreateTile (_info.x, _info.y, _info.level, _info.ID, _info.bID, _info.belong);
			// Created tiles go straight to their static depth, since nothing is moving.
			_newtile.UpdateLogicalDepth (BaseLogicalDepth (_newtile.x, _newtile.y));
			if (_info.type == CreateType.Skill) {
				_newtile.DoCreateBySkill ();
			} else {
				_newtile.DoCreate (true, _info.type == CreateType.Pass);
			}
		}

		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		Sequence _seq1 = DOTween.Sequence ();
		_seq1.AppendInterval (1f);
		_seq1.AppendCallback (delegate {
			l_activeAnimations.Remove (_activeID);
			l_sequences.Remove (_seq1);
		});

		RegisterSequence (_seq1);
	}

	/// <summary>
	/// Handles the remove event.
	/// </summary>
	public void HandleRemoveEvent (RemoveEvent _ev) {

		if (b_swapping) { return; }

		for (int i = 0; i < _ev.l_removes.Count; i++) {
			RemoveEventInfo _info = _ev.l_removes[i];

			// Same Survival exception as in HandleMoveEvent: those tiles are handled by the skill
			// destruction of the merge.
			if (GameController.Instance.m_mode == GameMode.Survival && _info.level >= DebugSettings.Instance.i_surv_building2stone_lvl) {
				continue;
			}

			// Unknown IDs are only logged here and skipped; unlike a move, they do not trigger a
			// rebuild.
			if (d_tileViews.ContainsKey (_info.ID) == false) { Debug.LogError ("remove ID not found: " + _info.ID); continue; }
			TileView _view = d_tileViews [_info.ID];
			d_tileViews.Remove (_info.ID);
			_keys_d_tileViews.Remove (_info.ID);
			tileViews [_info.x, _info.y] = null;
			_view.b_inUse = false;

			_view.f_lastUsed = Time.time;
			Sequence _seq = DOTween.Sequence ();
			_seq.AppendInterval (_view.DoCreate (false, false));
			_seq.AppendCallback (delegate {
				// Pools the view only if nothing marked it in use again while it faded out.
				if (_view.b_inUse == false) {
					ReturnTileToPool (_view);
				}
				l_sequences.Remove (_seq);
			});

			RegisterSequence (_seq);
		}

		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		Sequence _seq1 = DOTween.Sequence ();
		_seq1.AppendInterval (1f);
		_seq1.AppendCallback (delegate {
			l_activeAnimations.Remove (_activeID);
			l_sequences.Remove (_seq1);
		});
		RegisterSequence (_seq1);
	}

	/// <summary>
	/// Handles the upgrade event.
	/// </summary>
	public void HandleUpgradeEvent (UpgradeEvent _ev) {

		// Swaps each upgraded view for a new view at the target level. The new view takes the old
		// ID, so CreateTile replaces the dictionary and cell entries, and it inherits the old
		// view's depth. It also runs while b_swapping is set, and its sequence is not tagged, so
		// StopAllSequences leaves it running.
		List<TileView> _list_destroyedViews = new List<TileView> ();
		List<TileView> _list_createdViews = new List<TileView> ();

		//create tiles
		for (int i = 0; i < _ev.l_upgrades.Count; i++) {

			UpgradeEventInfo _info = _ev.l_upgrades[i];

			//remove the old tile
			if (d_tileViews.ContainsKey (_info.ID) == false) { Debug.LogError ("upgrade ID not found: " + _info.ID); continue; }
			TileView _oldTile = d_tileViews [_info.ID];

			TileView _newtile = CreateTile (_info.x, _info.y, _info.toLevel, _info.ID, -1, -1);
			_newtile.gameObject.SetActive (false);
			_newtile.UpdateLogicalDepth (_oldTile.i_logicalDepth);

			_list_destroyedViews.Add (_oldTile);
			_list_createdViews.Add (_newtile);
		}

		// Old views are pooled only after every replacement has been created, then the
		// replacements play the merge animation.
		for (int i = 0; i < _list_destroyedViews.Count; i++) {
			ReturnTileToPool (_list_destroyedViews [i]);
		}
		for (int i = 0; i < _list_createdViews.Count; i++) {
			_list_createdViews [i].gameObject.SetActive (true);
			_list_createdViews [i].DoMerged (true);
		}

		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		Sequence _seq1 = DOTween.Sequence ();
		_seq1.AppendInterval (1f);
		_seq1.AppendCallback (delegate {
			l_activeAnimations.Remove (_activeID);
		});
	}

	/// <summary>
	/// Handles the shuffle event.
	/// </summary>
	public void HandleShuffleEvent () {
		
		// Plays five random swap passes 0.1 s apart, the first after 0.2 s, then snaps to the
		// player's real layout at 0.7 s. This sequence is untagged and survives StopAllSequences.
		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		DOTween.Sequence ()
			.AppendInterval (0.2f)
			.AppendCallback (delegate {
				RandomShuffle ();
			})
			.AppendInterval (0.1f)
			.AppendCallback (delegate {
				RandomShuffle ();
			})
			.AppendInterval (0.1f)
			.AppendCallback (delegate {
				RandomShuffle (); 
			})
			.AppendInterval (0.1f)
			.AppendCallback (delegate {
				RandomShuffle (); 
			})
			.AppendInterval (0.1f)
			.AppendCallback (delegate {
				RandomShuffle (); 
			})
			.AppendInterval (0.1f)
			.AppendCallback (delegate {
				_HandleShuffleEvent ();
			})
			.AppendCallback (delegate {
				l_activeAnimations.Remove (_activeID);
			});
	}

	/// <summary>
	/// Rebuilds the grid from the player's tile instances, teleporting each view to its cell. Every
	/// tile ID must exist in d_tileViews, or the dictionary lookup throws.
	/// </summary>
	private void _HandleShuffleEvent () {

		tileViews = new TileView[size_x, size_y];
		foreach (KeyValuePair<string, Tile> _p in player.d_tileInstances) {
			Tile _tile = _p.Value;
			TileView _view = d_tileViews [_tile.ID];

			_view.transform.position = trans_tile (_tile.x, _tile.y).position;
			_view.x = _tile.x;
			_view.y = _tile.y;

			tileViews [_tile.x, _tile.y] = _view;
		}

		UpdateLogicalDepth_Static_All ();
	}

	private void RandomShuffle () {

		// Builds a random permutation of all size_x*size_y cell indices, then pairs each cell with
		// the cell its index maps to.
		int id = 0;
		List<int> l_positions = new List<int> ();
		for (int x = 0; x < size_x; x++) {
			for (int y = 0; y < size_y; y++) {
				l_positions.Add (id);
				id++;
			}
		}
		
		List<MoveEventInfo> l_moves = new List<MoveEventInfo> ();

		List<int> l_shuffled = Ixnonia.Utils.Shuffle (l_positions);

		List<int> l_movedListed = new List<int> ();
		for (int x = 0; x < size_x; x++) {
			for (int y = 0; y < size_y; y++) {
				int cx = x;
				int cy = y;

				Vector2 _randompos = GameUtils.Int2Tile (l_shuffled[GameUtils.Tile2Int (x, y)]);
				int rx = (int)_randompos.x;
				int ry = (int)_randompos.y;

				// A cell already in a pair is skipped, as is a cell that maps to itself, so each
				// cell moves at most once per pass and the swaps below never conflict.
				if (l_movedListed.Contains (GameUtils.Tile2Int (cx, cy))) { continue; }
				if (l_movedListed.Contains (GameUtils.Tile2Int (rx, ry))) { continue; }

				if (cx == rx && cy == ry) { continue; }
				TileView _tile = tileViews[cx, cy];
				TileView _swapTile = tileViews [rx, ry];
				string _tileID = _tile == null ? null : _tile.ID;
				string _swapTileID = _swapTile == null ? null : _swapTile.ID;

				l_moves.Add (new MoveEventInfo ().InitSwap (_tileID, _swapTileID, cx, cy, rx, ry));
				l_movedListed.Add (GameUtils.Tile2Int (cx, cy));
				l_movedListed.Add (GameUtils.Tile2Int (rx, ry));
			}
		}

		// Swaps are applied at once, with no tween; either side may be empty, in which case the
		// other cell becomes null.
		for (int i = 0; i < l_moves.Count; i++) {
			//handle moves
			MoveEventInfo _info = l_moves[i];
			TileView _tile = _info.ID == null ? null : d_tileViews [_info.ID];
			TileView _toTile = _info.toID == null ? null : d_tileViews [_info.toID];

			if (_tile != null) {
				_tile.transform.position = trans_tile (_info.toX, _info.toY).position;
				_tile.x = _info.toX;
				_tile.y = _info.toY;
			}
			if (_toTile != null) {
				_toTile.transform.position = trans_tile (_info.fromX, _info.fromY).position;
				_toTile.x = _info.fromX;
				_toTile.y = _info.fromY;
			}

			tileViews[_info.toX, _info.toY] = _tile;
			tileViews[_info.fromX, _info.fromY] = _toTile;
		}

		UpdateLogicalDepth_Static_All ();
	}

	/// <summary>
	/// Handles the reverse event.
	/// </summary>
	public void HandleReverseEvent (EventStack _stack) {

		//catalyst
		if (_stack.cre != null) {
			for (int i = _stack.cre.l_creates.Count - 1; i >= 0; i--) {
				CreateEventInfo _create = _stack.cre.l_creates [i];
				// Every ID in the stack must still be in d_tileViews; a missing one throws instead
				// of being logged.
				TileView _tile = d_tileViews [_create.ID];

				Sequence _seq = DOTween.Sequence ();
				_seq.AppendInterval (_tile.DoCreate (false, false));
				_seq.AppendCallback (delegate {
					RemoveTile (_create.ID);
				});

				RegisterSequence (_seq);
			}
		}
		//move
		if (_stack.mov != null && _stack.mov.b_inited) {

			//creates (merges and spawns)
			for (int i = _stack.mov.l_creates.Count - 1; i >= 0; i--) {
				CreateEventInfo _create = _stack.mov.l_creates [i];
				TileView _tile = d_tileViews [_create.ID];

				Sequence _seq = DOTween.Sequence ();
				_seq.AppendInterval (_tile.DoCreate (false, false));
				_seq.AppendCallback (delegate {
					ReturnTileToPool (_tile);
					d_tileViews.Remove (_tile.ID);
					_keys_d_tileViews.Remove (_tile.ID);
					l_sequences.Remove (_seq);
				});

				RegisterSequence (_seq);
			}

			//moves
			for (int i = _stack.mov.l_moves.Count - 1; i >= 0; i--) {
				MoveEventInfo _move = _stack.mov.l_moves [i];
				TileView _tile = d_tileViews [_move.ID];

				// Unmerged moves go back to their source cell in the grid now; the slide starts
				// after f_spawnTime, with false as the fourth DoMove argument.
				if (_move.b_merged == false) {
					Sequence _seq = DOTween.Sequence ();
					_seq.AppendInterval (f_spawnTime);
					_seq.AppendCallback (delegate {
						_tile.DoMove (trans_tile (_move.fromX, _move.fromY), trans_tile (_move.toX, _move.toY), f_movTime, false);
						l_sequences.Remove (_seq);
					});
					RegisterSequence (_seq);
					tileViews [_tile.x, _tile.y] = null;
					_tile.x = _move.fromX;
					_tile.y = _move.fromY;
					tileViews [_tile.x, _tile.y] = _tile;
				} else {
					// The merge result carries the mover's ID (see HandleMoveEvent), so this view
					// at level toLevel-1 replaces the dictionary entry while the merged view is
					// still animating out.
					TileView _newtile = CreateTile (_move.fromX, _move.fromY, _move.toLevel - 1, _move.ID, -1, -1);
					// Starts at the destination anchor so that its delayed slide takes it back to
					// its source cell.
					_newtile.transform.position = trans_tile (_move.toX, _move.toY).position;
					_newtile.gameObject.SetActive (false);

					UpdateLogicalDepth_Moving (_stack.mov, _newtile, true);

					TileView _toTile = CreateTile (_move.toX, _move.toY, _move.toLevel - 1, _move.toID, -1, -1);
					_toTile.gameObject.SetActive (false);

					UpdateLogicalDepth_Moving (_stack.mov, _toTile, true);
					
					tileViews [_newtile.x, _newtile.y] = _newtile;
					tileViews [_toTile.x, _toTile.y] = _toTile;
					
					float _rverseTime = _tile.DoMerged (false);

					Sequence _seq_unmerge = DOTween.Sequence ();
					_seq_unmerge.AppendInterval (_rverseTime);
					_seq_unmerge.AppendCallback(delegate {
						ReturnTileToPool (_tile);
						l_sequences.Remove (_seq_unmerge);
					});
					RegisterSequence (_seq_unmerge);

					Sequence _seq_create = DOTween.Sequence ();
					_seq_create.AppendInterval (f_spawnTime);
					_seq_create.AppendCallback (delegate {
						_newtile.gameObject.SetActive (true);
						_toTile.gameObject.SetActive (true);
						_newtile.DoMove (trans_tile (_move.fromX, _move.fromY), trans_tile (_move.toX, _move.toY), f_movTime, false);
						l_sequences.Remove (_seq_create);
					});
					RegisterSequence (_seq_create);
				}
			}
		}
		//remove
		if (_stack.rmv != null) {
			// Removed tiles come back straight away with their recorded level and ID.
			for (int i = _stack.rmv.l_removes.Count - 1; i >= 0; i--) {
				RemoveEventInfo _remove = _stack.rmv.l_removes [i];
				TileView _newtile = CreateTile (_remove.x, _remove.y, _remove.level, _remove.ID, -1, -1);
				_newtile.UpdateLogicalDepth (BaseLogicalDepth (_newtile.x, _newtile.y));
				_newtile.DoCreate (true, false);
			}
		}
		//upgrade
		if (_stack.upg != null) {
			for (int i = _stack.upg.l_upgrades.Count - 1; i >= 0; i--) {
				UpgradeEventInfo _upgrade = _stack.upg.l_upgrades [i];

				TileView _oldTile = d_tileViews [_upgrade.ID];
				// The upgrade is undone by creating a view one level lower, toLevel-1, under the
				// same ID.
				TileView _newtile = CreateTile (_upgrade.x, _upgrade.y, _upgrade.toLevel - 1, _upgrade.ID, -1, -1);
				_newtile.gameObject.SetActive (false);
				_newtile.UpdateLogicalDepth (BaseLogicalDepth (_upgrade.x, _upgrade.y) + 1);

				ReturnTileToPool (_oldTile);

				_newtile.gameObject.SetActive (true);
				_newtile.DoMerged (true);
			}
		}
		//shuffle
		if (_stack.shf != null) {
			
			//shuffle!
			InitFromPlayer ();

		}

		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		Sequence _seq_depth = DOTween.Sequence ();
		_seq_depth.AppendInterval (f_spawnTime);
		_seq_depth.AppendCallback (delegate {
			if (_stack.mov != null && _stack.mov.b_inited)  { UpdateLogicalDepth_Moving_All (_stack.mov); }
		});
		_seq_depth.AppendInterval (f_movTime);
		_seq_depth.AppendCallback (delegate {
			UpdateLogicalDepth_Static_All();

			l_activeAnimations.Remove (_activeID);
			l_sequences.Remove (_seq_depth);
		});

		RegisterSequence (_seq_depth);
	}
		
	//play start animation
	public void PlayStartAnimation () {
		
		// Shows the board and plays both start clips; the active ID is held for the "Start" clip
		// length plus 1 s.
		go_parent.SetActive (true);
		
		anim.Play ("Start");
		anim.Play ("Start_MP");

		go_shadow.SetActive (true);

		Application.targetFrameRate = DebugSettings.Instance.i_fps_active;
		int _activeID = i_activeID++;
		l_activeAnimations.Add (_activeID);
		DOTween.Sequence ()
			.AppendInterval (anim.Duration ("Start") + 1f)
			.AppendCallback (delegate {
				l_activeAnimations.Remove (_activeID);
			});
	}

	/// <summary>
	/// Shrinks board and shadow to 0.8 and moves the shadow colour halfway to gray; b_gameover also
	/// makes UpdateColor darken the sky colour.
	/// </summary>
	public void PlayGameOver () {
		Transform _matrix_T = go_parent.transform;
		Vector3 _endscale = new Vector3 (0.8f, 0.8f, 0.8f);

		go_shadow.transform.localScale = _endscale;
		_matrix_T.localScale = _endscale;
		tex_shadow.color = Color.Lerp (tex_shadow.color, Color.gray, 0.5f);

		b_gameover = true;
	}

	/// <summary>
	/// Restores scale and clears the flag; the shadow colour stays as it is until UpdateShadowColor
	/// is called.
	/// </summary>
	public void ResetGameOver () {
		Transform _matrix_T = go_parent.transform;
		Vector3 _orgscale = new Vector3 (1, 1, 1);
		go_shadow.transform.localScale = _orgscale;
		_matrix_T.localScale = _orgscale;
		b_gameover = false;
	}

	//play a swap with new mode tiles
	public void PlaySwap (List<List<Tile>> _tiles, Transform _from, float _scale) {
		
		// Sets where the swap tween starts and its uniform start scale, rebuilds the board from
		// the player, then plays "Swap".
		twn_swap.from = _from;
		twn_swap_scale.from = new Vector3 (_scale, _scale, _scale);

		InitFromPlayer ();
		anim.Play ("Swap");
	}

	/// <summary>
	/// Fetches a pooled view, parents it to the cell anchor and registers it in the grid, the
	/// dictionary and the key list. If the ID is already present it logs an error and overwrites
	/// the entry; the key list never gets duplicates.
	/// </summary>
	public TileView CreateTile (int _x, int _y, int _level, string _ID, int _bID = -1, int _belong = -1) {
		TileView _newtile = GetTileFromPool (_level);
		_newtile.belong = _belong;
		_newtile.bID = _bID;
		_newtile.uID = s_playerID;
		Ixnonia.Utils.SetParentAndResetLocalTransform (trans_tile (_x, _y), _newtile.cachedTransform);
		_newtile.cachedTransform.position = trans_tile (_x, _y).position;
		_newtile.ID = _ID;
		_newtile.x = _x;
		_newtile.y = _y;
		_newtile.i_lvl = _level;

		// Levels 1 to Count use their own light schedule entry, e.g. level 3 uses entry 2; level 0
		// or levels past the schedule use the controller's global night ranges.
		if (_newtile.i_lvl > 0 && _newtile.i_lvl <= l_lightSch.Count) {
			_newtile.f_time_night_start = l_lightSch [Mathf.Min (_level - 1, l_lightSch.Count - 1)].range_night_start.Randomize ();
			_newtile.f_time_night_end = l_lightSch [Mathf.Min (_level - 1, l_lightSch.Count - 1)].range_night_end.Randomize ();
		} else {
			_newtile.f_time_night_start = range_night_start.Randomize ();
			_newtile.f_time_night_end = range_night_end.Randomize ();
		}

		_newtile.b_isNight = false;
		// Every new view starts in day mode, tinted with the current sky colour.
		_newtile.SetNight (false);
		_newtile.SetColor (sky.currentTint);

		tileViews [_x, _y] = _newtile;
		if (d_tileViews.ContainsKey (_ID)) {
			Debug.LogError ("Create tile: Already contains key: " + _ID + " " + new Vector2 (_x, _y) + " " + _level + " " + (_bID == -1 ? "n":_bID.ToString ()));
		}
		d_tileViews[_ID] = _newtile;
		Ixnonia.Utils.AddIfNotContained (_keys_d_tileViews, _ID);
		_newtile.go_level.SetActive (false);

		_newtile.UpdateSprite ();

		return _newtile;
	}

	public void RemoveTile (string _ID) {
		// Unknown IDs are ignored; otherwise the view leaves the grid, goes back to its pool and
		// has its animations stopped.
		if (d_tileViews.ContainsKey (_ID) == false) { return; }
		tileViews[d_tileViews[_ID].x, d_tileViews[_ID].y] = null;
		ReturnTileToPool (d_tileViews [_ID]);
		d_tileViews [_ID].anim.StopAll ();
		d_tileViews.Remove (_ID);
		_keys_d_tileViews.Remove (_ID);
	}

	public void RemoveAllTiles () {
		for (int x = 0; x < size_x - 1; x++) {
			for (int y = 0; y < size_y - 1; y++) {
				tileViews [x, y] = null;
			}
		}

		// Forgets all live views and sends every pooled item of each type back to its pool.
		d_tileViews.Clear (); 
		_keys_d_tileViews.Clear ();
		pool_buildings.ReturnAllToPool ();
		pool_stones.ReturnAllToPool ();
		pool_diamonds.ReturnAllToPool ();
		pool_bombs.ReturnAllToPool ();
	}

	/// <summary>
	/// Returns all tiles no longer used to pool.
	/// </summary>
	public void ReturnUnusedToPool () {
		pool_buildings.ReturnUnusedToPool ();
		pool_stones.ReturnUnusedToPool ();
		pool_diamonds.ReturnUnusedToPool ();
		pool_bombs.ReturnUnusedToPool ();
	}

	/// <summary>
	/// Inits the base static tiles.
	/// </summary>
	public void InitStaticTiles () {
		// Dynamic views are pooled and forgotten before the background views are destroyed; both
		// arrays are then reallocated to the current size.
		foreach (KeyValuePair<string, TileView> _p in d_tileViews) {
			ReturnTileToPool (_p.Value);
		}
		//deactivated by pool, and destroys views
		d_tileViews.Clear (); 
		_keys_d_tileViews.Clear ();

		for (int y = 0; y < tileViews_base.GetLength (1); y++) {
			for (int x = 0; x < tileViews_base.GetLength (0); x++) {
				TileView _view = tileViews_base [x, y];
				if (_view != null) { Destroy (_view.gameObject); }
			}
		}
		tileViews_base = new TileView[size_x, size_y];
		tileViews = new TileView[size_x, size_y];

		Sprite _baseSprite = ResourceController.Instance.GetTileBaseSprite (s_theme);
		for (int x = 0; x < size_x; x++) {
			for (int y = 0; y < size_y; y++) {
				// Background views are instantiated, not pooled, which is why the loop above
				// destroys them.
				TileView _view = GameObject.Instantiate<TileView> (prefab_tile_base);
				_view.spr_tile.sprite = _baseSprite;
				_view.spr_tile.material = d_tvc.mat_mp;
				_view.view_controller_ghost = this;
				_view.x = x;
				_view.y = y;
				Ixnonia.Utils.SetParentAndResetLocalTransform (trans_tile (x, y), _view.transform);
				_view.transform.position = trans_tile (x, y).position;
				_view.name = x + "_" + y;

				tileViews_base [x, y] = _view;
			}
		}

		// A 5-wide board scales the anchors' parent to 0.8 so that it fits the same area as a
		// 4-wide board.
		if (size_x == 5) {
			trans_tile (0, 0).parent.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
		} else {
			trans_tile (0, 0).parent.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Init tile view.
	/// </summary>
	public void Init () {
		// Order matters: tiles are cleared before the background views are rebuilt, then depth is
		// set on the new arrays.
		RemoveAllTiles ();
		InitStaticTiles ();
		UpdateLogicalDepth_Static_All ();
		ResetGameOver ();
		holeView.gameObject.SetActive (false);
		anim.Finish ("Swap");
	}

	/// <summary>
	/// Init tile view with game controller data.
	/// </summary>
	public void InitFromPlayer () {

		// Board size and theme must be read before InitStaticTiles allocates arrays and picks
		// sprites.
		size_x = player.tileMap.size_x; size_y = player.tileMap.size_y;
		s_theme = m_gc.gc_multiplayer.GetPlayerByID (player.s_ID).s_theme;

		// Killing tagged sequences first stops delayed callbacks from pooling or editing views of
		// the board being rebuilt.
		StopAllSequences ();
		RemoveAllTiles ();
		InitStaticTiles ();

		if (player.tileMap.ll_tiles.Count > 0) {
			for (int x = 0; x < size_x; x++) {
				for (int y = 0; y < size_y; y++) {
					// The tile map is indexed [x][y]; empty tiles get no view.
					Tile _tile = player.tileMap.ll_tiles [x] [y];
					if (_tile.b_empty == false) {
						TileView _newtile = CreateTile (x, y, _tile.level, _tile.ID, _tile.bID, -1);
						_newtile.gameObject.SetActive (true);
					}
				}
			}
		}

		UpdateLogicalDepth_Static_All ();
		Debug.Log ("Init from player \ncurrent ID: " + LogIDs() + "\nreal ID: " + player.tileMap.ToIDs ());
	}

	/// <summary>
	/// Checks every cell against the player's tile map: emptiness, level and ID must all match. At
	/// the first mismatch it logs both layouts and returns false.
	/// </summary>
	public bool IsInSync () {
		for (int x = 0; x < size_x; x++) {
			for (int y = 0; y < size_y; y++) {
				Tile _tile = player.tileMap.ll_tiles [x] [y];
				if (_tile.b_empty == true) {
					if (tileViews [x, y] != null) {
						Debug.LogWarning ("out of sync\ncurrent: " + Log () + "\nreal: " + player.tileMap.ToString ());
						return false;
					}
				} else {
					if (tileViews [x, y] == null) {
						Debug.LogWarning ("out of sync\ncurrent: " + Log () + "\nreal: " + player.tileMap.ToString ());
						return false;
					}
					if (tileViews [x, y].i_lvl != _tile.level) {
						Debug.LogWarning ("out of sync\ncurrent: " + Log () + "\nreal: " + player.tileMap.ToString ());
						return false;
					}
					if (tileViews [x, y].ID != _tile.ID) {
						Debug.LogWarning ("out of sync\ncurrent: " + Log () + "\nreal: " + player.tileMap.ToString ());
						return false;
					}
				}
			}
		}
		return true;
	}

	public string Log () {
		string _s = string.Empty;
		// Prints the top row first, e.g. a 2x2 board with one level-3 tile at (0,0) gives
		// "0,0\n3,0\n".
		for (int y = size_y - 1; y >= 0; y--) {
			for (int x = 0; x < size_x; x++) { 
				_s += tileViews [x, y] == null ? 0 : tileViews [x, y].i_lvl;
				_s += x == size_x - 1 ? "\n" : ",";
			}
		}
		return _s;
	}
	/// <summary>
	/// Same layout as Log, with "n" for empty cells and "ID_level" for occupied ones.
	/// </summary>
	public string LogIDs () {
		string _s = string.Empty;
		for (int y = size_y - 1; y >= 0; y--) {
			for (int x = 0; x < size_x; x++) { 
				_s += tileViews [x, y] == null ? "n" : tileViews [x, y].ID + "_" + tileViews [x, y].i_lvl;
				_s += x == size_x - 1 ? "\n" : ",";
			}
		}
		return _s;
	}

	//update night tiles (level >= specific level)
	public void UpdateNight () {
		// Sky time, compared against each tile's randomised night start and end times.
		float _timeOfDay = sky.current;

		for (int i = 0; i < _keys_d_tileViews.Count; i++) {
			TileView _tile = d_tileViews [_keys_d_tileViews [i]];
			// The lower bound here is 1, so every tile that reaches the lookup uses an index of at
			// least 0.
			if (_tile.i_lvl < 1) { continue; }
			// Levels past the end of the schedule use its last entry, e.g. level 12 with 10
			// entries reads entry 9.
			if(l_lightSch [Mathf.Min(_tile.i_lvl - 1, l_lightSch.Count - 1)].b_alwaysOn) {
				//always stay on
				if (_tile.b_showingNight == false) {
					_tile.SetNight (true);
				}
				continue;
			}

			bool _shouldbenightstart = _timeOfDay > _tile.f_time_night_start;
			bool _shouldbenightend = false;

			// An end time past the gradient count wraps into the next cycle: with 4 gradients,
			// start 3.5 and end 4.5, night ends once time + 4 > 4.5 while time < 3.5, so at time
			// 0.6 it has ended.
			if (_tile.f_time_night_end > sky.gradients.Count) {
				_shouldbenightend = _timeOfDay + sky.gradients.Count > _tile.f_time_night_end && _timeOfDay < _tile.f_time_night_start;
			} else {
				_shouldbenightend = _timeOfDay > _tile.f_time_night_end; 
			}
			if (_shouldbenightend) { _shouldbenightstart = false; }

			// On entering night the flag is set once, and the lights then come on with the
			// schedule's show chance, so some tiles stay dark for the whole night.
			if (_shouldbenightstart && !_tile.b_isNight) {
				_tile.b_isNight = true;

				//chance to turn night
				if (UnityEngine.Random.value < l_lightSch[Mathf.Min(_tile.i_lvl - 1, l_lightSch.Count - 1)].f_night_show_chance) {
					_tile.SetNight (true);
				}
			}
			// Lit tiles switch off and reroll their next night times; tiles that never lit only
			// have their flag cleared.
			if (_shouldbenightend && (_tile.b_isNight) && _tile.b_showingNight) {
				_tile.SetNight (false);

				//set random start/end timings
				_tile.f_time_night_start = l_lightSch [Mathf.Min(_tile.i_lvl - 1, l_lightSch.Count - 1)].range_night_start.Randomize ();
				_tile.f_time_night_end = l_lightSch [Mathf.Min(_tile.i_lvl - 1, l_lightSch.Count - 1)].range_night_end.Randomize ();
			} else if (_shouldbenightend) {
				_tile.b_isNight = false;
			}
		}
	}

	//update background and shadow colors
	public void UpdateColor () {
		if (!b_gameover) {
			color_sky = sky.currentTint;
		} else {
			// On game over the sky colour is blended halfway toward dark gray.
			color_sky = Color.Lerp (sky.currentTint, new Color (0.25f, 0.25f, 0.25f), 0.5f);
		}
	}

	public void UpdateShadowColor (Color _c) {
		// Keeps the given RGB at a fixed alpha of 150/255, about 0.59.
		tex_shadow.color = new Color (_c.r, _c.g, _c.b, 150f / 255f);
	}

	public void PreparePools () {
		// Fills the pools once; b_filledPools stops later calls from rebuilding them.
		if (!b_filledPools) {
			d_fpools ();
		}
	}

	/// <summary>
	/// Adds the listeners.
	/// </summary>
	public void addListeners () {
		// Subscribes to the static ghost events, which fire for every ghost player; each handler
		// below drops events meant for another s_playerID.
		GC.GC_Ghost.OnStart += _onStart;
		GC.GC_Ghost.OnSync += _onSync;
		GC.GC_Ghost.OnMove += _onMove;
		GC.GC_Ghost.OnCreate += _onCreate;
		GC.GC_Ghost.OnRemove += _onRemove;
		GC.GC_Ghost.OnUpgrade += _onUpgrade;
		GC.GC_Ghost.OnShuffle += _onShuffle;
		GC.GC_Ghost.OnReverse += _onReverse;
		GC.GC_Ghost.OnRetry += _onRetry;
	}

	/// <summary>
	/// Removes the listeners.
	/// </summary>
	public void removeListeners () {
		GC.GC_Ghost.OnStart -= _onStart;
		GC.GC_Ghost.OnSync -= _onSync;
		GC.GC_Ghost.OnMove -= _onMove;
		GC.GC_Ghost.OnCreate -= _onCreate;
		GC.GC_Ghost.OnRemove -= _onRemove;
		GC.GC_Ghost.OnUpgrade -= _onUpgrade;
		GC.GC_Ghost.OnShuffle -= _onShuffle;
		GC.GC_Ghost.OnReverse -= _onReverse;
		GC.GC_Ghost.OnRetry -= _onRetry;
	}

	void _onStart (string _ID, CreateEvent _cre) {
		if (s_playerID != _ID) { return; }
		HandleCreateEvent (_cre);
	}
	void _onSync (string _ID) {
		if (s_playerID != _ID) { return; }

		//check if actually needed
		if (!IsInSync ()) {
			// Rebuilds only when the board differs from the player's tile map.
			InitFromPlayer ();
		}
	}
	void _onMove (string _ID, MoveEvent _mv) {
		if (s_playerID != _ID) { return; }
		HandleMoveEvent (_mv);
	}
	void _onCreate (string _ID, CreateEvent _mv) {
		if (s_playerID != _ID) { return; }
		HandleCreateEvent (_mv);
	}
	void _onRemove (string _ID, RemoveEvent _rm) {
		if (s_playerID != _ID) { return; }
		HandleRemoveEvent (_rm);
	}
	void _onUpgrade (string _ID, UpgradeEvent _ug) {
		if (s_playerID != _ID) { return; }
		HandleUpgradeEvent (_ug);
	}
	void _onShuffle (string _ID, ShuffleEvent _sf) {
		if (s_playerID != _ID) { return; }
		HandleShuffleEvent ();
	}
	void _onReverse (string _ID, EventStack _ev) {
		if (s_playerID != _ID) { return; }
		HandleReverseEvent (_ev);
	}
	void _onRetry (string _ID, CreateEvent _cre) {
		if (s_playerID != _ID) { return; }
		// A retry resets the board completely, then plays the new starting tiles.
		Init ();
		HandleCreateEvent (_cre);
	}

	// Use this for initialization
	void Awake () {
		pool_buildings.Init ();
		pool_bombs.Init ();
		pool_diamonds.Init ();
		pool_stones.Init ();
	}

	void Start () {
	}

	/// <summary>
	/// Subscription follows enable state, so disabling and re-enabling never adds duplicate
	/// handlers.
	/// </summary>
	void OnEnable () {
		addListeners ();
	}

	void OnDisable () {
		removeListeners ();
	}

	void OnDestroy () {
	}

	/// <summary>
	/// Rows for horizontal moves and columns for vertical ones step by 16, the other axis by 2,
	/// leaving room for the +1 to +11 raises used while tiles move. For example, x=1, y=2 gives
	/// 48-32+4 = 20 for LEFT/RIGHT and 48-16+2 = 34 for UP/DOWN.
	/// </summary>
	private int BaseLogicalDepth (MoveDirection _dir, int x, int y) {
		if (_dir == MoveDirection.LEFT || _dir == MoveDirection.RIGHT) {
			return 48 - 16 * y + (6 - 2 * x) + i_startingDepth;
		}
		return 48 - 16 * x + (6 - 2 * y) + i_startingDepth;
	}

	/// <summary>
	/// Static depth always uses the horizontal layout.
	/// </summary>
	public int BaseLogicalDepth (int x, int y) {
		return BaseLogicalDepth (MoveDirection.LEFT, x, y);
	}

	private void RegisterSequence (Sequence _seq) {
		// Only tags the sequence; this ID is what StopAllSequences kills.
		_seq.id = "ghost" + s_playerID;
	}

	// Update is called once per frame
	void Update () {
		// Night lights and sky colour are re-evaluated every frame.
		UpdateNight ();
		UpdateColor ();
	}

	[ContextMenu("Destroy pools")]
	void d_dpools () {
		// Destroys all pooled views, clears the item lists and marks the pools as empty, so
		// PreparePools will fill them again.
		b_filledPools = false;
		//if we need to destroy
		NGUITools.DestroyChildren (pool_buildings.parent);
		pool_buildings.items.Clear ();
		NGUITools.DestroyChildren (pool_stones.parent);
		pool_stones.items.Clear ();
		NGUITools.DestroyChildren (pool_diamonds.parent);
		pool_diamonds.items.Clear ();
		NGUITools.DestroyChildren (pool_bombs.parent);
		pool_bombs.items.Clear ();
	}

	[ContextMenu("Fill pools")]
	void d_fpools () {
		// Rebuilds each pool from scratch: 40 buildings, 40 stones, 25 diamonds and 25 bombs, each
		// parented to its pool's parent.
		b_filledPools = true;
		//if we need to destroy
		NGUITools.DestroyChildren (pool_buildings.parent);
		pool_buildings.items.Clear ();
		for (int i = 0; i < 40; i++) {
			TileView _view = Instantiate (d_tvc.prefab_tile_building) as TileView;
			Ixnonia.Utils.SetParentAndResetLocalTransform (pool_buildings.parent, _view.transform);
			pool_buildings.items.Add (_view);
		}

		NGUITools.DestroyChildren (pool_stones.parent);
		pool_stones.items.Clear ();
		for (int i = 0; i < 40; i++) {
			TileView _view = Instantiate (d_tvc.prefab_tile_stone) as TileView;
			Ixnonia.Utils.SetParentAndResetLocalTransform (pool_stones.parent, _view.transform);
			pool_stones.items.Add (_view);
		}

		NGUITools.DestroyChildren (pool_diamonds.parent);
		pool_diamonds.items.Clear ();
		for (int i = 0; i < 25; i++) {
			TileView _view = Instantiate (d_tvc.prefab_tile_diamond) as TileView;
			Ixnonia.Utils.SetParentAndResetLocalTransform (pool_diamonds.parent, _view.transform);
			pool_diamonds.items.Add (_view);
		}

		NGUITools.DestroyChildren (pool_bombs.parent);
		pool_bombs.items.Clear ();
		for (int i = 0; i < 25; i++) {
			TileView _view = Instantiate (d_tvc.prefab_tile_bomb) as TileView;
			Ixnonia.Utils.SetParentAndResetLocalTransform (pool_bombs.parent, _view.transform);
			pool_bombs.items.Add (_view);
		}
	}

	public bool b_filledPools;

	[ContextMenu("Show")]
	public void d_show () {
		for (int i = 0; i < trans_tiles.Count; i++) {
		}
	}
	[ContextMenu("Hide")]
	public void d_hide () {
		for (int i = 0; i < trans_tiles.Count; i++) {
		}
	}

	[ContextMenu("d")]
	public void dd () {
		// Prefixes "_" to the name of the first child of each anchor in the fifth row or column,
		// which needs a 25-anchor layout.
		for (int y = 0; y < 5; y++) {
			for (int x = 0; x < 5; x++) {
				if (x == 4 || y == 4) {
					trans_tile (x, y).GetChild (0).name = "_" + trans_tile (x, y).GetChild (0).name;
				}
			}
		}
	}
}
