/*
 * Drives the on-screen look of one board tile: its sprites, NGUI widgets, tweens and animation
 * clips. UpdateLogicalDepth turns a logical depth into widget depths and sprite sorting orders.
 * The move, swap, rotate, create and destroy methods set tween endpoints and play clips on anim.
 * Update recolors the tile and refreshes bomb visuals each frame unless the static d_disableUpdate
 * flag is set. The grid coordinates x and y, and whichever of view_controller or
 * view_controller_ghost is assigned, are shared by nearly every method to find board positions,
 * colors and depths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

#pragma warning disable CS0168  // Variable declared but never used
#pragma warning disable CS0219  // Variable assigned but never used
#pragma warning disable CS0414  // Private field assigned but not used.

/// <summary>
/// Implements IComparable by last-use time only, so sorting a list of views orders them by
/// f_lastUsed.
/// </summary>
public class TileView : MonoBehaviour, IComparable
{
	#region Fields
	public Transform cachedTransform; //!< Cached transform.

	public SpriteRenderer spr_tile; //!< Sprite Renderer of the tile.
	public SpriteRenderer spr_building; //!< Sprite Renderer of the building.
	public SpriteRenderer spr_light; //!< Sprite Renderer of the light.
	public SpriteRenderer spr_tile_white; //!< Sprite Renderer of the white tile.
	public SpriteRenderer spr_building_white; //!< Sprite Renderer of the white building.

	[Space(20)]
	public List<UIWidget> l_wids; //!< List of \ref UIWidget(s) of TileView.
	public List<UIWidget> l_wids_level; //!< List of linked \ref UIWidget(s).
	/// <summary>
	/// Set only through UpdateLogicalDepth, which multiplies it by
	/// GameSettings.i_indicePerLogicalDepth to get the base draw order.
	/// </summary>
	public int i_logicalDepth; //!< Logical Depth.

	[Space(20)]
	public GameObject go_level; //!< GameObject of level.

	public UILabel lbl_lvl_building; //!< Label showing building last turns.

	public GameObject go_night; //!< GameObject of night.

	[Space(20)]
	public UITweenerAnimation anim; //!< Animation controller.
	
	public TweenTransform twn_move; //!< Tween transform controller for move.
	public TweenTransform twn_swap; //!< Tween transform controller for swap.

	[Space(20)]
	public SpriteRenderer spr_stone_bg; //!< SpriteRenderer of stone background.
	public List<SpriteRenderer> spr_stone_charge; //!< SpriteRenderer list of stone charge.

	public UILabel lbl_lvl; //!< Label showing level.

	[Space(20)]
	public string uID; //!< Player ID string.
	/// <summary>
	/// -1 means no bomb; UpdateBomb does nothing while it is -1.
	/// </summary>
	public int bID = -1; //!< Bomb ID int.
	
	public SpriteRenderer spr_bomb_bg; //!< SpriteRenderer of bomb background.
	public List<SpriteRenderer> spr_bomb_charge; //!< SpriteRenderer list of bomb charge.
	public Animation anim_bomb; //!< Animation controller of bomb.

	public UILabel lbl_bomb_charge; //!< Label showing bomb charge.
	public UILabel lbl_bomb_timer; //!< Label showing bomb timer.
	
	[Space(20)]
	public string ID; //!< IA ID strin.
	public int belong = -1;
	/// <summary>
	/// Theme key passed to ResourceController when UpdateSprite picks stone or bomb sprites.
	/// </summary>
	public string s_theme = "US";

	[Space(20)]
	public int x; //!< X-Coord.
	public int y; //!< Y-Coord.
	
	[Space(20)]
	public bool b_showingNight; //!< Flag if showing Night.
	public bool b_isNight; //!< Flag if night.
	public float f_time_night_start; //!< Time stamp of night start.
	public float f_time_night_end; //!< Time stamp of night end.

	[Space(20)]
	public int i_lvl = 0; //!< Level number.

	[Space(20)]
	public GameObject go_add; //!< Game Object of additional number.

	public List<SpriteRenderer> l_addStar; //!< Sprite Renderers of star for additional number.
	public UILabel lbl_addStar; //!< Label for additional number when reach Max.
	public SpriteRenderer prefab_addStar; //!< Prefab of star for additional number.
	public UIGrid grid_add_1; //!< Grid for level 1-5.
	public UIGrid grid_add_2; //!< Grid for level 6-10.

	[Space(20)]
	public TileViewController view_controller = null; //!< View controller of tile.
	public TileViewController_Ghost view_controller_ghost = null; //!< Ghost view controller.

	[Space(20)]
	public bool b_inUse; //!< Flag if being used.
	public float f_lastUsed; //!< Flag when last being used.

	/// <summary>
	/// Static, so one flag switches off Init, SetNight, SetColor and the per-frame Update for every
	/// TileView at once.
	/// </summary>
	public static bool d_disableUpdate = false; //!< Debug flag if disable update.
	#endregion
	#region Methods - Public
	/// <summary>
	/// Returns null when neither controller is assigned, which callers such as DoSwap do not check.
	/// </summary>
	public Transform trans_tile(int x, int y)
	{
		if (view_controller != null)
			return view_controller.trans_tile(x, y);
		if (view_controller_ghost != null)
			return view_controller_ghost.trans_tile(x, y);
		return null;
	}
	public void Init()
	{
		if (d_disableUpdate)
			return;
		// Kills any DOTween sequence tagged with this view (DoClockwise tags its sequence this
		// way) without completing it, so its pending depth callback never runs.
		DOTween.Kill(this, false);

		if (go_add != null)
			go_add.SetActive(false);
		
		if (anim.Contains("DestroyBySkill"))
			anim.Reset("DestroyBySkill", false);
		
		if (anim.Contains("CreateBySkill"))
			anim.Finish("CreateBySkill", true);
		
		if (anim.Contains("Destroy"))
			anim.Reset("Destroy", false);
		anim.Finish("Create", true);
	}
	/// <summary>
	/// Example with i_indicePerLogicalDepth 10 and depth 3: base 30, widgets get 30, 31, …, tile
	/// 30, building 31, light 32, stars and white tile 33, white building 34, bomb background 35,
	/// bomb charges 36, stone background 37, stone charges 38. Neighbouring depths only stay apart
	/// if the per-depth step exceeds both the widget count and 8.
	/// </summary>
	public void UpdateLogicalDepth(int _i)
	{
		i_logicalDepth = _i;

		var f0 = GameSettings.Instance.i_indicePerLogicalDepth * i_logicalDepth;
		for (int i = 0; i < l_wids.Count; i++)
			l_wids[i].depth = f0 + i;

		if (spr_tile != null)
			spr_tile.sortingOrder = f0;
		if (spr_building != null)
			spr_building.sortingOrder = f0 + 1;
		if (spr_light != null)
			spr_light.sortingOrder = f0 + 2;
		
		// Star sprites are reordered only while the additional-number object is active.
		if (go_add != null && go_add.activeSelf)
		{
			for (int i = 0; i < l_addStar.Count; i++)
				l_addStar[i].sortingOrder = f0 + 3;
		}

		if (spr_tile_white != null)
			spr_tile_white.sortingOrder = f0 + 3;
		if (spr_building_white != null)
			spr_building_white.sortingOrder = f0 + 4;
		
		if (spr_bomb_bg != null)
			spr_bomb_bg.sortingOrder = f0 + 5;
		foreach (var it in spr_bomb_charge)
			it.sortingOrder = f0 + 6;
		
		if (spr_stone_bg != null)
			spr_stone_bg.sortingOrder = f0 + 7;
		foreach (var it in spr_stone_charge)
			it.sortingOrder = f0 + 8;
	}
	/// <summary>
	/// Fills twn_move's endpoints and duration first, so the "Move" clip played afterwards runs
	/// with these values.
	/// </summary>
	public void DoMove(Transform _from, Transform _to, float _time, bool _forward = true)
	{
		twn_move.from = _from;
		twn_move.duration = _time;
		twn_move.to = _to;
		
		anim.Play("Move", _forward, true);
	}
	/// <summary>
	/// Each direction value goes to its own method; any other value does nothing.
	/// </summary>
	public void DoDirection(MoveDirection _dir)
	{
		switch (_dir)
		{
			case MoveDirection.LEFT:
				DOLeft();
				break;
			case MoveDirection.RIGHT:
				DORight();
				break;
			case MoveDirection.UP:
				DOUp();
				break;
			case MoveDirection.DOWN:
				DODown();
				break;
			default:
			break;
		}
	}
	public void DOLeft()
	{
	}
	public void DORight()
	{
	}
	public void DOUp()
	{
	}
	public void DODown()
	{
	}
	public void DoSwap(Transform _from, Transform _to, float _time, bool _forward = true)
	{
		twn_swap.from = _from;
		twn_swap.duration = _time;
		twn_swap.to = _to;
		(twn_swap as TweenTransformVariant).variant_right = .1f * Mathf.Abs(Vector3.Distance(_from.position, _to.position) / Vector3.Distance(trans_tile(0, 0).position, trans_tile(0, 1).position));
		anim.Play("Swap", _forward, true);
	}
	/// <summary>
	/// Moves the tile to its rotated cell in up to two legs via a middle cell given by
	/// GameUtils.RotateBoard, starting from the board's size_x. Each leg's time is its larger axis
	/// distance divided by the count RotateBoard returns, times _time. With a return of 4 and _time
	/// 1, a leg from (0,0) to (3,0) lasts 0.75 s. A leg of length zero is skipped.
	/// </summary>
	public void DoClockwise(float _time, bool _reverse = false)
	{
		DOTween.Kill(this, false);

		var _from = new Vector2(x, y);
		var _middle = Vector2.zero;
		var _final = Vector2.zero;
		int _turns = 0;
		if (view_controller != null)
			_turns = view_controller.size_x;
		if (view_controller_ghost != null)
			_turns = view_controller_ghost.size_x;
		_turns = GameUtils.RotateBoard(_turns, x, y, ref _middle, ref _final, _reverse);
		
		float _duration_1 = Mathf.Max(Mathf.Abs(_middle.x - _from.x), Mathf.Abs(_middle.y - _from.y)) / _turns * _time;
		float _duration_2 = Mathf.Max(Mathf.Abs(_middle.x - _final.x), Mathf.Abs(_middle.y - _final.y)) / _turns * _time;

		Transform _from_pos = null;
		Transform _first_pos = null;
		Transform _final_pos = null;

		if (view_controller != null)
		{
			_from_pos = view_controller.trans_tile((int)_from.x, (int)_from.y);
			_first_pos = view_controller.trans_tile((int)_middle.x, (int)_middle.y);
			_final_pos = view_controller.trans_tile((int)_final.x, (int)_final.y);

			// While moving, the depth is the final cell's base plus the base of cell (0,0); the
			// sequence's last callback drops it back to the final cell's base alone.
			UpdateLogicalDepth(view_controller.BaseLogicalDepth((int)_final.x, (int)_final.y) + view_controller.BaseLogicalDepth(0, 0));
		}
		else
		{
			_from_pos = view_controller_ghost.trans_tile((int)_from.x, (int)_from.y);
			_first_pos = view_controller_ghost.trans_tile((int)_middle.x, (int)_middle.y);
			_final_pos = view_controller_ghost.trans_tile((int)_final.x, (int)_final.y);

			UpdateLogicalDepth(view_controller_ghost.BaseLogicalDepth((int)_final.x, (int)_final.y) + view_controller_ghost.BaseLogicalDepth(0, 0));
		}
		// Coordinates jump to the destination immediately, so code reading x and y during the
		// animation already sees the new cell.
		x = (int)_final.x;
		y = (int)_final.y;

		// The id lets Init and the next DoClockwise kill this sequence through DOTween.Kill(this).
		var _seq = DOTween.Sequence().SetId(this);
		if (_duration_1 > 0)
		{
			_seq.AppendCallback(() =>
			{
				DoMove(_from_pos, _first_pos, _duration_1);
			});
			_seq.AppendInterval(_duration_1);
		}
		if (_duration_2 > 0)
		{
			_seq.AppendCallback(() =>
			{
				DoMove(_first_pos, _final_pos, _duration_2);
			});			
			 _seq.AppendInterval(_duration_2);
		}
		_seq.AppendCallback(() => { 

			if (view_controller != null)
				UpdateLogicalDepth(view_controller.BaseLogicalDepth((int)_final.x, (int)_final.y));
			else
				UpdateLogicalDepth(view_controller_ghost.BaseLogicalDepth((int)_final.x, (int)_final.y));
		});
	}
	/// <summary>
	/// Returns the clip length so a caller can wait for the merge to finish.
	/// </summary>
	public float DoMerged(bool _forward = true)
	{
		anim.Play("Merged", _forward, true);
		return anim.Duration("Merged");
	}
	/// <summary>
	/// Backward with a Destroy clip: finish Create and play Destroy forward, or in immediate mode
	/// hide Create and jump Destroy to its end. Without a Destroy clip, backward plays or resets
	/// Create in reverse. Forward resets Destroy first so the two clips never show together.
	/// Immediate paths return 0.01 rather than a clip length.
	/// </summary>
	public float DoCreate(bool _forward = true, bool _immediate = false)
	{

		if (!_forward && anim.Contains("Destroy"))
		{
			if (!_immediate)
			{
				anim.Finish("Create", true);
				anim.Play("Destroy", true, true);
				return anim.Duration("Destroy");
			}
			else
			{
				anim.Reset("Create", false); // Hide
				anim.Finish("Destroy", true);
				return 0.01f;
			}
		}

		if (!_immediate)
		{
			if (anim.Contains("Destroy"))
				anim.Reset("Destroy", false);
			anim.Play("Create", _forward, true);
			return anim.Duration("Create");
		}
		else
		{
			if (_forward)
			{
				if (anim.Contains("Destroy"))
					anim.Reset("Destroy", false);
				anim.Finish("Create", true);
				return 0.01f;
			}
			else
			{
				anim.Reset("Create", false);
				return 0.01f;
			}
		}
	}
	/// <summary>
	/// Clears both Destroy and Create before the skill clip so neither overlays it; without a
	/// CreateBySkill clip it falls back to the normal forward create.
	/// </summary>
	public float DoCreateBySkill()
	{
		if (anim.Contains("CreateBySkill"))
		{
			if (anim.Contains("Destroy"))
				anim.Reset("Destroy", false);
			anim.Reset("Create", false);
			return anim.Play("CreateBySkill", true, true);
		}
		return DoCreate();
	}
	public float DoDestroyBySkill()
	{
		if (anim.Contains("DestroyBySkill"))
			return anim.Play("DestroyBySkill", true, true);
		// Fallback is the normal backward create: the Destroy clip if present, otherwise Create
		// reversed.
		return DoCreate(false);
	}
	public void SetNight(bool _b)
	{
		if (d_disableUpdate)
			return;
		// Only records that night is shown; b_isNight and the night timestamps are not touched
		// here.
		b_showingNight = _b;
		if (go_night != null)
			go_night.SetActive(_b);
	}
	/// <summary>
	/// Replaces RGB but keeps each sprite's own alpha. When a controller is assigned, the next
	/// UpdateColor overwrites these colors.
	/// </summary>
	public void SetColor(Color _col)
	{
		if (d_disableUpdate)
			return;
		if (spr_tile != null)
			spr_tile.color = new Color(_col.r, _col.g, _col.b, spr_tile.color.a);
		if (spr_building != null)
			spr_building.color = new Color(_col.r, _col.g, _col.b, spr_building.color.a);
	}
	#region SetAdditionalStars
	/// <summary>
	/// Shows at most 50 stars: indices 0–16 go to grid 1, 17–32 to grid 2, and 33–49 back to grid
	/// 1. For _i = 55, fifty stars are built and the label reads "+5". For _i = 0 the star object
	/// is still activated, with no stars and the label hidden.
	/// </summary>
	public void SetAdditional(int _i)
	{
		go_add.SetActive(true);
		NGUITools.DestroyChildren(grid_add_1.transform);
		NGUITools.DestroyChildren(grid_add_2.transform);
		grid_add_1.repositionNow = true;
		grid_add_2.repositionNow = true;

		// The prefab is deactivated before cloning, so the template itself never shows.
		prefab_addStar.gameObject.SetActive(false);
		l_addStar.Clear();
		for (int i = 0; i < _i && i < 50; i++)
		{
			if (i < 17)
				l_addStar.Add(Ixnonia.Utils.InstantiateTo(grid_add_1.transform, prefab_addStar, true));
			else if (i < 33)
				l_addStar.Add(Ixnonia.Utils.InstantiateTo(grid_add_2.transform, prefab_addStar, true));
			else
				l_addStar.Add(Ixnonia.Utils.InstantiateTo(grid_add_1.transform, prefab_addStar, true));
		}
		for (int i = 0; i < l_addStar.Count; i++)
			l_addStar[i].transform.localScale = new Vector3(100f, 100f, 100f);
		if (_i > 50)
		{
			lbl_addStar.gameObject.SetActive(true);
			lbl_addStar.text = "+" + (_i - 50).ToString();
		}
		else
			lbl_addStar.gameObject.SetActive(false);
	}
	#endregion
	/// <summary>
	/// Picks one color scheme by priority: level display, then selection mode, then the plain
	/// controller, then the ghost controller; with no controller, colors are left alone.
	/// </summary>
	public void UpdateColor()
	{
		if (d_disableUpdate)
			return;
		if (view_controller != null && view_controller.b_showLevel)
		{
			if (spr_tile != null)
				spr_tile.color = view_controller.color_sky;
			if (spr_building != null)
				spr_building.color = new Color(view_controller.color_sky.r, view_controller.color_sky.g, view_controller.color_sky.b, 160f / 255f);
			if (spr_light != null)
				spr_light.color = new Color(1f, 1f, 1f, 160f / 255f);
		}
		else if (view_controller != null && view_controller.b_showingSelection)
		{
			// Excluded cells only tint building and light with the cannot-select color; the tile
			// sprite keeps its previous color.
			if (!view_controller.l_showingSelectionExcludes.Contains(new Vector2(x, y)))
			{
				if ((view_controller.v2_selected_1.x == x && view_controller.v2_selected_1.y == y) ||
				    (view_controller.v2_selected_2.x == x && view_controller.v2_selected_2.y == y))
				{
					if (spr_tile != null)
						spr_tile.color = view_controller.color_selected;
					if (spr_building != null)
						spr_building.color = new Color(view_controller.color_selected.r, view_controller.color_selected.g, view_controller.color_selected.b, 1f);
					if (spr_light != null)
						spr_light.color = new Color(1f, 1f, 1f, 1f);
				}
				else
				{
					if (spr_tile != null)
						spr_tile.color = view_controller.color_sky;
					if (spr_building != null)
						spr_building.color = view_controller.color_selection;
					if (spr_light != null)
						spr_light.color = new Color(1f, 1f, 1f, view_controller.color_selection.a);
				}
			}
			else
			{
				if (spr_building != null)
					spr_building.color = view_controller.color_cannot_select;
				if (spr_light != null)
					spr_light.color = view_controller.color_cannot_select;
			}
		}
		else if (view_controller != null)
		{
			if (spr_tile != null)
				spr_tile.color = view_controller.color_sky;
			if (spr_building != null)
				spr_building.color = view_controller.color_sky;
			if (spr_light != null)
				spr_light.color = Color.white;
		}
		else if (view_controller_ghost != null)
		{
			if (spr_tile != null)
				spr_tile.color = view_controller_ghost.color_sky;
			if (spr_building != null)
				spr_building.color = view_controller_ghost.color_sky;
			if (spr_light != null)
				spr_light.color = Color.white;
		}
	}
	#region level.
	/// <summary>
	/// Stone levels are stored as negatives: _level -3 with a maximum of 5 shows "3/5" and the
	/// first three charge sprites. Nothing changes when lbl_lvl is missing, and unlike
	/// UpdateStoneLevel, i_lvl is not stored.
	/// </summary>
	public void SetStoneLevel(int _level)
	{
		if (lbl_lvl != null)
		{
			lbl_lvl.text = (-_level).ToString() + "/" + DebugSettings.Instance.i_surv_stone2dia_lvl.ToString();
			
			for (int i = 0; i < spr_stone_charge.Count; i++)
				spr_stone_charge[i].gameObject.SetActive(-_level > i);
		}
	}
	public void UpdateStoneLevel(int _level)
	{
		if (lbl_lvl != null)
		{
			lbl_lvl.text = (-_level).ToString() + "/" + DebugSettings.Instance.i_surv_stone2dia_lvl.ToString();
			for (int i = 0; i < spr_stone_charge.Count; i++)
				spr_stone_charge[i].gameObject.SetActive(-_level > i);
		}
		// Stored even when lbl_lvl is missing, so tile-type checks use the new level.
		i_lvl = _level;
	}
	#endregion
	/// <summary>
	/// Runs only for a bomb-type level with a bomb ID that the multiplayer controller still knows.
	/// </summary>
	public void UpdateBomb()
	{
		if (GameUtils.GetTileType(i_lvl) == TileType.Bomb && bID != -1 && GameController.Instance.gc_multiplayer.HasBombByID(bID))
		{
			BombState _state = GameController.Instance.gc_multiplayer.GetBombByID(bID);
			for (int i = 0; i < spr_bomb_charge.Count; i++)
				spr_bomb_charge[i].gameObject.SetActive(10 - _state.i_charge > i);

			float _interval = GameController.Instance.gc_surv.GetBombInterval(_state.i_bID);
			// Remaining time is the bomb interval minus elapsed time, clamped at zero; under 10 s
			// switches to the second bomb clip.
			float _timer = Mathf.Max(0f, _interval - _state.f_timer);

			if (_timer < 10f) 
			{
				if (anim_bomb.clip.name != "BombAnimation2")
					anim_bomb.Play("BombAnimation2");
			}
			else 
			{
				if (anim_bomb.clip.name != "BombAnimation1")
					anim_bomb.Play("BombAnimation1");
			}
			
			// The bomb animation is stopped for bombs that belong to uID and kept playing for the
			// others.
			if (GameUtils.BombBelongsTo(bID, uID)) 
			{
				if (anim_bomb.isPlaying)
					anim_bomb.Stop();
			}
			else 
			{
				if (!anim_bomb.isPlaying)
					anim_bomb.Play();
			}
			
			// Remaining time is shown with two decimals, in red under ten seconds and green
			// otherwise.
			lbl_bomb_timer.text = Mathf.Max(0f, _interval - _state.f_timer).ToString ("N2");
			if (_interval - _state.f_timer < 10f)
				lbl_bomb_timer.color = Color.red;
			else
				lbl_bomb_timer.color = Color.green;
		}
	}
	/// <summary>
	/// Only stone and bomb levels change the building sprite; other tile types keep whatever sprite
	/// is set.
	/// </summary>
	public void UpdateSprite()
	{
		if (GameUtils.GetTileType(i_lvl) == TileType.Stone) 
		{
			spr_building.sprite = ResourceController.Instance.GetStoneSprite(this.s_theme, this.belong);
		}
		else if (GameUtils.GetTileType(i_lvl) == TileType.Bomb) 
		{
			spr_building.sprite = ResourceController.Instance.GetBombSprite(s_theme, this.bID);
		}
	}
	#endregion
	#region Methods - Events
	public void addListeners()
	{
	}
	public void removeListeners()
	{
	}
	#endregion
	#region Methods - Callbacks
	void Awake()
	{
	}
	void Start()
	{
		// Listener registration here is paired with removal in OnDestroy.
		addListeners();
	}
	void OnDestroy()
	{
		removeListeners();
	}
	void Update()
	{
		if (d_disableUpdate)
			return;
		// Color runs before bomb refresh each frame; both are skipped while d_disableUpdate is
		// set.
		UpdateColor();
		UpdateBomb();
	}
	public int CompareTo(object _view)
	{
		// Ascending comparison, so a sorted list puts the least recently used view first.
		return f_lastUsed.CompareTo((_view as TileView).f_lastUsed);
	}
	#endregion
	#region Methods - Debug Functions
	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion
}
