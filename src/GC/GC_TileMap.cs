/*
 * Keeps a board's grid of Tile objects in step with a dictionary from tile ID to the Tile that
 * currently holds it, and runs the board operations on both: sliding and merging in four
 * directions, adding, removing, upgrading, swapping, shuffling and rotating tiles, plus the
 * game-over and can-move checks. Most operations come in two overloads: one uses this object's own
 * map and dictionary, the other takes any TileMap and dictionary, which TileMapOf and
 * TileInstanceOf supply for the local player or a ghost player. Changing operations do not touch
 * visuals; they append move, merge, create, remove or upgrade records to lists the caller passes
 * in. Move and create records come from fixed pools that Init fills, so Init must run before any
 * slide or random add.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Ixnonia;

namespace GC {
/// <summary>
/// Base for controller parts: m_gc fetches the GameController singleton on each access, and Init
/// and Update are empty hooks that subclasses override.
/// </summary>
public class _Abs // remember to always give everything a unique name !! most important thing to remember!
{
	public GameController m_gc
	{
		get { return GameController.Instance; }
	}
	
	public virtual void Init() {

	}
	
	public virtual void Update () 
	{
	
	}	
}

/// <summary>
/// Rule kept by the methods below: for each non-empty cell, the dictionary maps that cell's ID to
/// that cell's Tile object. Moves copy a tile's data into the destination cell, re-point the
/// dictionary entry and clear the source cell, so Tile objects stay put. RotateTiles is the one
/// method that puts new Tile objects in the grid.
/// </summary>
[Serializable]
public class GC_TileMap : _Abs {

	public TileMap self_tileMap = new TileMap();
	public Dictionary<string,Tile> d_self_tileInstances = new Dictionary<string, Tile>(); //maps the tiles with the objects in the board

	/// <summary>
	/// Counted down toward zero by Update and clamped there; nothing else in this class reads it.
	/// </summary>
	public float f_timer;

	/// <summary>
	/// Next slot to hand out from _pool_cre_info; it wraps to 0 after the last of the 64 entries.
	/// </summary>
	private int _pool_cre_info_index;
	private int _pool_mv_info_index; // used for looping the pooled move info;
	/// <summary>
	/// Pooled event records, reused round-robin instead of allocated on each slide or spawn, so a
	/// record handed out is overwritten once the pool wraps.
	/// </summary>
	private List<CreateEventInfo>	_pool_cre_info = new List<CreateEventInfo>();
	private List<MoveEventInfo>		_pool_mv_info = new List<MoveEventInfo>();

	/// <summary>
	/// Scratch lists reused by AddRandomEmptyTile; their contents are only valid until the next
	/// call.
	/// </summary>
	private List<Vector2> _poss = new List<Vector2>(16);
	private List<Vector2> _aret_emptyTiles = new List<Vector2>(32);
		
	/// <summary>
	/// Returns the next pooled move record and advances the index modulo the pool size; with 1024
	/// entries, a record is handed out again after 1024 further calls. Before Init fills the pool
	/// the list is empty and indexing it throws.
	/// </summary>
	private MoveEventInfo get_mv_info() {
		MoveEventInfo tmp = _pool_mv_info[_pool_mv_info_index];
		_pool_mv_info_index = (_pool_mv_info_index+1) % _pool_mv_info.Count;
		return tmp;
	}

	/// <summary>
	/// Resets the current map and the dictionary, then refills both pools with fresh objects and
	/// rewinds their indices.
	/// </summary>
	public override void Init()
	{
		self_tileMap.Init();
		d_self_tileInstances.Clear();
        
        _pool_cre_info.Clear();
        for (int i = 0; i < 64; i++)
        {
            _pool_cre_info.Add(new CreateEventInfo());
        }
        _pool_cre_info_index = 0;

        _pool_mv_info.Clear();
        for (int i = 0; i < 1024; i++)
        {
            _pool_mv_info.Add(new MoveEventInfo());
        }
        _pool_mv_info_index = 0;		
	}

    /// <summary>
    /// Adopts a loaded map. The base Init runs first so pools are ready and the dictionary is
    /// empty, then the map is replaced and scanned. i_ID_index is raised past every numeric ID
    /// found, so generated IDs do not collide: with _ID 3 and tiles "2" and "7", it ends at 8.
    /// Non-empty tiles are registered in the dictionary.
    /// </summary>
    public void Init(TileMap _map, int _ID)
    {
        Init();
        self_tileMap = _map;
        self_tileMap.i_ID_index = _ID;

        for (int i = 0; i < _map.size_x; i++)
        {
            for (int j = 0; j < _map.size_y; j++)
            {
                Tile t = _map.ll_tiles[i][j];
                int id_num = 0;
                if (t != null && t.ID != null)
                {
                    // A non-numeric ID leaves id_num at 0, so after the increment it only forces
                    // the counter to at least 1.
                    int.TryParse(t.ID, out id_num);
                    id_num++;
                    self_tileMap.i_ID_index = Mathf.Max(id_num, self_tileMap.i_ID_index);
                }   
                if (!t.b_empty)	// dont create sprite for empty tile, but we need to test level next time
                {
                    d_self_tileInstances[t.ID] = t; // add into d_self_tileInstances
                }
            }
        }
    }

	/// <summary>
	/// Sizes the map passed in, not the own map: 5x5 for the Chars.catherine character, 4x4 for any
	/// other.
	/// </summary>
	public void SetSize(TileMap _tileMap, string _cID) {
		if (_cID == Chars.catherine)
		{
			_tileMap.Init(5, 5);
		}
		else
		{
			_tileMap.Init(4, 4);
		}
	}

    /// <summary>
    /// Sizes the own map, 4x4 by default.
    /// </summary>
    public void SetSize(int _x = 4, int _y = 4)
    {
        self_tileMap.Init(_x, _y);
    }

    // add a normal tile. Generic call
    public string AddTileInstance(TileMap _tileMap,  Dictionary<string,Tile> _d_tileInstances, Vector2 _v2, int _level, string _fixedID = null, int _belong = -1 ) // return newly created tile ID
    {
        // A fixed ID is used as given and does not advance the counter. Otherwise the counter's
        // current value becomes the ID and is then advanced, e.g. 12 gives "12" and leaves 13.
        // Coordinates are truncated to int.
        string ID = null;
        if (_fixedID != null)
        {
            ID = _fixedID;
        }
        else
        {
            ID = _tileMap.i_ID_index.ToString();
            _tileMap.i_ID_index ++;
        }
        Tile t = _tileMap.ll_tiles[(int)_v2.x][(int)_v2.y];
        t.Create(ID, _level, _belong);

		// A duplicate ID is only logged; the next line still points the ID at the new cell.
		if (_d_tileInstances.ContainsKey(ID))
		{
			Debug.LogError("Already Contains key: " + ID);
		}
        _d_tileInstances[ID] = t; // add into d_self_tileInstances
        return ID;
    }

    // add a bomb tile. Generic call
    public string AddBombInstance(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, Vector2 _v2, int _bID, string _fixedID = null)
    {
        // Same ID rules as AddTileInstance. Here the tile is written through CreateBomb with
        // belong -1.
        string ID = null;
        if (_fixedID != null)
        {
            ID = _fixedID;
        }
        else
        {
            ID = _tileMap.i_ID_index.ToString();
            _tileMap.i_ID_index++;
        }
        Tile t = _tileMap.ll_tiles[(int)_v2.x][(int)_v2.y];
        t.CreateBomb(ID, _bID, -1);

        if (_d_tileInstances.ContainsKey(ID))
        {
            Debug.LogError("Already Contains key: " + ID);
        }
        _d_tileInstances[ID] = t; // add into d_self_tileInstances
		return ID;
    }


	/// <summary>
	/// Empties the cell holding _ID by clearing its ID, bID and level, leaving belong as it was,
	/// and drops the dictionary entry. An unknown ID is logged and nothing changes.
	/// </summary>
	public void RemoveTileInstance(TileMap _tileMap, Dictionary<string,Tile> _d_tileInstances, string _ID) {
		if (!_d_tileInstances.ContainsKey(_ID))
		{
			Debug.LogError("Does not contains key: "+ _ID);
			return;
		}
		Tile t = _d_tileInstances[_ID];
		// now set it to empty
		t.ID = null;
		t.bID = -1;
		t.level = 0;
		_d_tileInstances.Remove(_ID);
	}

	/// <summary>
	/// Moves _tile's content to (_toX, _toY) and returns that destination tile. The dictionary is
	/// updated before _tile.ID is cleared, because the key is read from it. The destination must be
	/// another cell: if it were _tile itself, the clearing lines would wipe what was just written.
	/// Belong is first set to -1 by Create and then copied over.
	/// </summary>
	public Tile ChangeTileInstance(TileMap _tileMap, Dictionary<string,Tile> _d_tileInstances, Tile _tile, int _toX, int _toY) {
		Tile ret = _tileMap.ll_tiles[_toX][_toY];
		ret.Create(_tile.ID, _tile.level, -1);
		ret.bID = _tile.bID;
        ret.belong = _tile.belong;
		_d_tileInstances[_tile.ID] = ret;
		_tile.ID = null;
		_tile.bID = -1;
		_tile.level = 0;
		return ret;
	}

	/// <summary>
	/// Same as the overload above, but the destination gets _level instead of the old level;
	/// MoveTiles uses it to write the merged result.
	/// </summary>
	public Tile ChangeTileInstance(TileMap _tileMap, Dictionary<string,Tile> _d_tileInstances, Tile _tile, int _toX, int _toY, int _level) {
		Tile ret = _tileMap.ll_tiles[_toX][_toY];
		ret.Create(_tile.ID, _level, -1);
		ret.bID = _tile.bID;
        ret.belong = _tile.belong;
		_d_tileInstances[_tile.ID] = ret;
		_tile.ID = null;
		_tile.bID = -1;
		_tile.level = 0;
		return ret;
	}

	// SWAP ITEM BETWEEN TWO TILES, most likely only for change item's owner
	public void SwapTileInstance(Tile _tileA, Tile _tileB) {
		SwapTileInstance(self_tileMap,d_self_tileInstances,_tileA,_tileB);
	}

	/// <summary>
	/// All six fields of both tiles are read before either is written, because Create on _tileA
	/// would otherwise overwrite values still needed for _tileB. Only non-null IDs are re-pointed,
	/// so swapping a tile with an empty cell moves the tile and leaves the other cell empty.
	/// </summary>
	public void SwapTileInstance(TileMap _tileMap, Dictionary<string,Tile> _d_tileInstances, Tile _tileA, Tile _tileB) {
		string id_b = _tileB.ID;
		int level_b = _tileB.level;
		string id_a = _tileA.ID;
		int level_a = _tileA.level;
		int bID_a = _tileA.bID;
		int bID_b = _tileB.bID;

        int belong_a = _tileA.belong;
        int belong_b = _tileB.belong;

		_tileA.Create(id_b,level_b, belong_b);
		_tileA.bID = bID_b;
		if (id_b != null)
		{
			_d_tileInstances[id_b] = _tileA;	
		}

        _tileB.Create(id_a, level_a, belong_a);
		_tileB.bID = bID_a;
		if (id_a != null)
		{
			_d_tileInstances[id_a] = _tileB;
		}
		
		
	}

	/// <summary>
	/// Slides the own board; the null player sends merge points to the main score.
	/// </summary>
	public bool MoveTiles(MoveDirection _direction, List<MoveEventInfo> _moves, 
		List<int> _movedCol, List<int> _movedRow) {
        return MoveTiles(null, this.self_tileMap, this.d_self_tileInstances, _direction, _moves, _movedCol, _movedRow);
	}

    /// <summary>
    /// Slides every line toward the _direction edge and merges neighbours where
    /// GameUtils.IsMergeable allows. The three output lists are cleared first. Returns true only if
    /// at least one move or merge was recorded. A tile that stays where it is records nothing.
    /// Columns that changed go to _movedCol for UP and DOWN; rows go to _movedRow for LEFT and
    /// RIGHT.
    /// </summary>
    public bool MoveTiles(GhostPlayer _player, TileMap _tileMap,  Dictionary<string, Tile> _d_tileInstances, MoveDirection _direction, List<MoveEventInfo> _moves,
		List<int> _movedCol, List<int> _movedRow) {
		_moves.Clear();
		_movedCol.Clear();
		_movedRow.Clear();
		if (_direction == MoveDirection.UP)
		{
			for (int intX = 0; intX < _tileMap.size_x; intX++)
			{
				// insert_y is the landing cell next to the packed part of the column. It starts at
				// the top edge, and tiles are read from the top down, so cells not yet read are
				// never written.
				int insert_y = _tileMap.size_y-1;
				for (int intY = _tileMap.size_y-1; intY >=0; intY--)
				{
					Tile tile = _tileMap.ll_tiles[intX][intY];
					if (tile.b_empty)
					{
						continue; // go to next target's top
					}else
					{
						Tile target_tile = _tileMap.ll_tiles[intX][insert_y]; // move to INSERT_Y
						// If the landing cell is empty, the tile moves into it and insert_y stays,
						// so the next tile can still try to merge with it.
						if(target_tile.b_empty) // +++ y
						{   
							int x = intX;
							int y = insert_y;
							string tID = tile.ID;
							ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

							Utils.AddIfNotContained(_movedCol, intX);
							_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));
						}
						else if (insert_y != intY && GameUtils.IsMergeable(target_tile, tile)) // +++merge, not the same
						{// ,must be mergeable
						    // This branch needs a different, mergeable tile at insert_y. The
						    // moving tile lands on it and the target's ID is dropped.
						    int x = intX;
							int y = insert_y;
							string tID = tile.ID;
							string target_tID = target_tile.ID;

                            // A normal merge is one level above the higher of the two, e.g. levels
                            // 3 and 3 give 4.
                            int endLevel = Mathf.Max(tile.level, target_tile.level) + 1;
                            // When the moving tile is of Stone type, the levels are added instead.
                            // If the sum is at or below the negated i_surv_stone2dia_lvl setting,
                            // the result becomes the Diamond level; e.g. with setting 6, levels -3
                            // and -3 sum to -6 and turn into Diamond.
                            if (GameUtils.GetTileType(tile.level) == TileType.Stone)
                            {
                                endLevel = tile.level + target_tile.level;
                                if (endLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
                                {
                                    endLevel = GameUtils.TileTypeSpToLvl(TileType.Diamond);
                                }
                            }
							// The target's ID is read and removed before ChangeTileInstance writes
							// into that cell; otherwise the old ID would stay in the dictionary
							// pointing at the merged tile.
							RemoveTileInstance(_tileMap, _d_tileInstances, target_tile.ID);
							Tile combine_t = ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y, endLevel);
                            // The merged tile belongs to nobody, whatever either source had.
                            combine_t.belong = -1;

							Utils.AddIfNotContained(_movedCol, intX);
							_moves.Add( get_mv_info().InitMerge(tID, target_tID, intX, intY, x, y,endLevel));
							// add scores
                            if (_player == null)
                            {
                                // The merge adds endLevel to the main score, or to the ghost
                                // player's score when one was passed.
                                m_gc.gc_score.Add(ref m_gc.gc_score.score, endLevel);
                            }
                            else
                            {
                                m_gc.gc_score.Add(ref _player.i_score, endLevel);
                            }
							// Stepping past the merged cell stops a second merge into it in the
							// same move. For a column read top down as A, A, B, where the two A
							// tiles are mergeable: the top A stays, the second merges into it, and
							// B slides into the freed cell below instead of merging again.
							insert_y -= 1;

						}else if (insert_y != intY)  
						{
							// Blocked by an unmergeable tile, so the landing cell steps one below
							// the blocker.
							insert_y -= 1; // go to the place above
							// If that cell is the tile's own position, the tile is already
							// adjacent and does not move.
							if (insert_y != intY) // +++ y
							{
								int x = intX;
								int y = insert_y;
								string tID = tile.ID;

								ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

								Utils.AddIfNotContained(_movedCol, intX);
								_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));

							}
						}
					}
				}
			}
		}else if (_direction == MoveDirection.DOWN)
		{
			// Mirror of UP: insert_y starts at row 0 and grows, and tiles are read bottom up.
			for (int intX = 0; intX < _tileMap.size_x; intX++)
			{
				int insert_y = 0;
				for (int intY = 0; intY < _tileMap.size_y; intY++)
				{
					Tile tile = _tileMap.ll_tiles[intX][intY];
					if (tile.b_empty)
					{
						continue; // go to next target's top
					}else
					{
						Tile target_tile = _tileMap.ll_tiles[intX][insert_y]; // move to INSERT_Y
						if(target_tile.b_empty) // --- y
						{   
							int x = intX;
							int y = insert_y;
							string tID = tile.ID;
							ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

							Utils.AddIfNotContained(_movedCol, intX);
							_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));
						}
						else if (insert_y != intY && GameUtils.IsMergeable(target_tile, tile)) // ---merge, not the same
						{// ,must be mergeable
						    int x = intX;
							int y = insert_y;
							string tID = tile.ID;
							string target_tID = target_tile.ID;
                            int endLevel = Mathf.Max(tile.level, target_tile.level)+1;
                            if (GameUtils.GetTileType(tile.level) == TileType.Stone)
                            {
                                endLevel = tile.level + target_tile.level;
                                if (endLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
                                {
                                    endLevel = GameUtils.TileTypeSpToLvl(TileType.Diamond);
                                }
                            }
							RemoveTileInstance(_tileMap, _d_tileInstances, target_tile.ID);
							Tile combine_t = ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y, endLevel);
                            combine_t.belong = -1;

							Utils.AddIfNotContained(_movedCol, intX);
							_moves.Add( get_mv_info().InitMerge(tID, target_tID, intX, intY, x, y,endLevel));
							// add scores
                            if (_player == null)
                            {
                                m_gc.gc_score.Add(ref m_gc.gc_score.score, endLevel);
                            }
                            else
                            {
                                m_gc.gc_score.Add(ref _player.i_score, endLevel);
                            }
						    insert_y += 1;

						}else if (insert_y != intY)  
						{
							insert_y += 1;
							if (insert_y != intY) // --- y
							{
								int x = intX;
								int y = insert_y;
								string tID = tile.ID;
								ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

								Utils.AddIfNotContained(_movedCol, intX);
								_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));

							}
						}
					}
				}
			}
		}else if (_direction == MoveDirection.LEFT)
		{
			// Row-wise version: insert_x starts at column 0 and tiles are read left to right,
			// recording rows in _movedRow.
			for (int intY = 0; intY < _tileMap.size_y; intY++)
			{
				int insert_x = 0;
				for (int intX = 0; intX < _tileMap.size_x; intX++)
				{
					Tile tile = _tileMap.ll_tiles[intX][intY];
					if (tile.b_empty)
					{
						continue; // go to next target's top
					}else
					{
						Tile target_tile = _tileMap.ll_tiles[insert_x][intY]; // move to INSERT_X
						if(target_tile.b_empty) // --- x
						{   
							int x = insert_x;
							int y = intY;
							string tID = tile.ID;
							ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

							Utils.AddIfNotContained(_movedRow, intY);
							_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));
						}
						else if (insert_x != intX && GameUtils.IsMergeable(target_tile, tile)) // ---merge, not the same
						{// ,must be mergeable
						    int x = insert_x;
							int y = intY;
							string tID = tile.ID;
							string target_tID = target_tile.ID;
                            int endLevel = Mathf.Max(tile.level, target_tile.level) + 1;
                            if (GameUtils.GetTileType(tile.level) == TileType.Stone)
                            {
                                endLevel = tile.level + target_tile.level;
                                if (endLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
                                {
                                    endLevel = GameUtils.TileTypeSpToLvl(TileType.Diamond);
                                }
                            }
							RemoveTileInstance(_tileMap, _d_tileInstances, target_tile.ID);
							Tile combine_t = ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y, endLevel);
                            combine_t.belong = -1;

							Utils.AddIfNotContained(_movedRow, intY);
							_moves.Add( get_mv_info().InitMerge(tID, target_tID, intX, intY, x, y,endLevel));

							// add scores
                            if (_player == null)
                            {
                                m_gc.gc_score.Add(ref m_gc.gc_score.score, endLevel);
                            }
                            else
                            {
                                m_gc.gc_score.Add(ref _player.i_score, endLevel);
                            }
						    insert_x += 1;

						}else if (insert_x != intX)  
						{
							insert_x += 1;
							if (insert_x != intX) // --- x
							{
								int x = insert_x;
								int y = intY;
								string tID = tile.ID;
								ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

								Utils.AddIfNotContained(_movedRow, intY);
								_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));

							}
						}
					}
				}
			}

		}else if (_direction == MoveDirection.RIGHT)
		{
			// Mirror of LEFT: insert_x starts at the right edge and tiles are read right to left.
			for (int intY = 0; intY < _tileMap.size_y; intY++)
			{
				int insert_x = _tileMap.size_x -1;
				for (int intX = _tileMap.size_x -1; intX >=0; intX--)
				{
					Tile tile = _tileMap.ll_tiles[intX][intY];
					if (tile.b_empty)
					{
						continue; // go to next target's top
					}else
					{
						Tile target_tile = _tileMap.ll_tiles[insert_x][intY]; // move to INSERT_X
						if(target_tile.b_empty) // +++ x
						{   
							int x = insert_x;
							int y = intY;
							string tID = tile.ID;
							ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

							Utils.AddIfNotContained(_movedRow, intY);
							_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));
						}
						else if (insert_x != intX && GameUtils.IsMergeable(target_tile, tile)) // +++merge, not the same
						{// ,must be mergeable
						    int x = insert_x;
							int y = intY;
							string tID = tile.ID;
							string target_tID = target_tile.ID;

                            int endLevel = Mathf.Max(tile.level, target_tile.level)+1;
                            if (GameUtils.GetTileType(tile.level) == TileType.Stone)
                            {
                                endLevel = tile.level + target_tile.level;
                                if (endLevel <= -DebugSettings.Instance.i_surv_stone2dia_lvl)
                                {
                                    endLevel = GameUtils.TileTypeSpToLvl(TileType.Diamond);
                                }
                            }
							RemoveTileInstance(_tileMap, _d_tileInstances, target_tile.ID);
							Tile combine_t = ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y, endLevel);
                            combine_t.belong = -1;

							Utils.AddIfNotContained(_movedRow, intY);
							_moves.Add( get_mv_info().InitMerge(tID, target_tID, intX, intY, x, y,endLevel));

							// add scores
                            if (_player == null)
                            {
                                m_gc.gc_score.Add(ref m_gc.gc_score.score, endLevel);
                            }
                            else
                            {
                                m_gc.gc_score.Add(ref _player.i_score, endLevel);
                            }
						    insert_x -= 1;

						}else if (insert_x != intX)  
						{
							insert_x -= 1;
							if (insert_x != intX) // +++ x
							{
								int x = insert_x;
								int y = intY;
								string tID = tile.ID;
								ChangeTileInstance(_tileMap, _d_tileInstances, tile, x, y);

								Utils.AddIfNotContained(_movedRow, intY);
								_moves.Add( get_mv_info().InitMove(tID, intX, intY, x, y));

							}
						}
					}
				}
			}
		}
		// Merges also add a record, so a move that only merges still returns true.
		return _moves.Count > 0;
	}

    /// <summary>
    /// Removes the listed cells from the own board with the Normal remove type.
    /// </summary>
    public void RemoveTiles(List<Vector2> _l, List<RemoveEventInfo> _removes) {
        RemoveTiles(self_tileMap, d_self_tileInstances, _l, _removes);
    }

    /// <summary>
    /// Empty cells in _l are skipped without a record. Each removed tile gets a newly allocated
    /// RemoveEventInfo with its ID, position, level and _type.
    /// </summary>
    public void RemoveTiles(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, List<Vector2> _l, List<RemoveEventInfo> _removes, RemoveType _type = RemoveType.Normal) {   
	    for (int i = 0; i < _l.Count; i++)
	    {
	        int x = (int)_l[i].x;
	        int y = (int)_l[i].y;
            Tile t = _tileMap.ll_tiles[x][y];
			// The level is read before removal because RemoveTileInstance sets it to 0.
			int level = t.level;
	        if (!t.b_empty) {
	            string tID = t.ID;

	            RemoveTileInstance(_tileMap, _d_tileInstances, tID);
	            _removes.Add(new RemoveEventInfo().Init(tID, x, y, level, _type));
	        }
	    }
	}

    /// <summary>
    /// Upgrades a cell on the own board.
    /// </summary>
    public void UpgradeTile(int _x, int _y, List<UpgradeEventInfo> _upgrades, int _specificLvl = 0)
    {
        UpgradeTile(this.self_tileMap, this.d_self_tileInstances, _x, _y, _upgrades, _specificLvl);
    }

    /// <summary>
    /// Only a non-empty cell changes. _specificLvl 0 means add one level, so 0 can never be set as
    /// an explicit level. The record carries the tile's own x and y and its new level.
    /// </summary>
    public void UpgradeTile(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, int _x, int _y, List<UpgradeEventInfo> _upgrades, int _specificLvl = 0)
    {
        Tile tile = _tileMap.ll_tiles[_x][_y];

        if (!tile.b_empty)
        {
            if (_specificLvl == 0)
            {
                tile.level++; 
            }
            else
            {
                tile.level = _specificLvl;
            }
            _upgrades.Add(new UpgradeEventInfo().Init(tile.ID, tile.x, tile.y, tile.level));
        }
    }

	/// <summary>
	/// Shuffles the own board by pairing each cell, in grid order, with the cell at the same index
	/// of a shuffled copy of all cells. A pair is skipped if either cell was already swapped this
	/// call or both are the same cell. The result is a set of separate two-cell swaps, so some
	/// tiles may not move.
	/// </summary>
	public void ShuffleTiles(List<MoveEventInfo> _moves) {
		// randomize a queue to swap with original
		List<int> seats = new List<int>();
		int count = 0;
		for (int intX = 0; intX < self_tileMap.size_x; intX++)
		{
			for (int intY  = 0; intY < self_tileMap.size_y; intY++)
			{
				seats.Add(GameUtils.Tile2Int(intX,intY));
			}
		}

		// Example with cells p0 to p3 and a shuffled order of p2, p0, p3, p1: p0 swaps with p2;
		// p1's partner p0 is used, so it is skipped; p2 is used, so it is skipped; p3 swaps with
		// p1.
		List<int> target_seats = seats.Shuffle();

		List<int> ret_order = new List<int>();
		count = 0;
		for (int intX = 0; intX < self_tileMap.size_x; intX++)
		{
			for (int intY  = 0; intY < self_tileMap.size_y; intY++)
			{
				int fromX = intX;
				int fromY = intY;

				int target_seat = target_seats[count]; count++;
				Vector2 v2 = GameUtils.Int2Tile(target_seat);
				int toX = (int)v2.x;
				int toY = (int)v2.y;

				if (ret_order.Contains(GameUtils.Tile2Int(fromX, fromY)))
				{
					continue;
				}
				if(ret_order.Contains(GameUtils.Tile2Int(toX,toY)))
				{
					continue;
				}
				if (fromX == toX && fromY == toY)
				{
					continue;
				}

				Tile mTile = self_tileMap.ll_tiles[fromX][fromY];
				Tile tTile = self_tileMap.ll_tiles[toX][toY];

				string tID = mTile.ID;
				string target_tID = tTile.ID;

				SwapTileInstance(mTile, tTile);
				// Empty cells take part too, so a record's IDs can be null. These records are
				// newly allocated, not taken from the pool.
				_moves.Add(new MoveEventInfo().InitSwap(tID, target_tID, fromX, fromY, toX, toY));

				ret_order.Add(GameUtils.Tile2Int(fromX, fromY));
				ret_order.Add(GameUtils.Tile2Int(toX, toY));

			}
		}
		
	}

	// swap a picks b
	public void SwapTiles(int _fromX, int _fromY, int _toX, int _toY, List<MoveEventInfo> _moves) {
		Tile fTile = self_tileMap.ll_tiles[_fromX][_fromY];
		Tile tTile = self_tileMap.ll_tiles[_toX][_toY];
		
		// IDs are read before the swap, so the record names each tile by its starting cell.
		string tID = fTile.ID;
		string target_tID = tTile.ID;

		SwapTileInstance(fTile, tTile);
		_moves.Add(new MoveEventInfo().InitSwap(tID, target_tID, _fromX, _fromY, _toX, _toY));
		
	}

	// _AC: anti clock to rotate
	public void RotateTiles(bool _AC = false) {
		// Rotates the own board clockwise unless _AC is true.
		RotateTiles(self_tileMap, d_self_tileInstances,_AC);
	}

	/// <summary>
	/// Snapshots every Tile object, then puts fresh Tile objects in the grid so that reads and
	/// writes never overlap. Each old tile's ID, level and belong are copied to its rotated cell.
	/// Only the board width goes to RotateBoard, so the board is assumed to be square. bID is
	/// copied as well.
	/// </summary>
	public void RotateTiles(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, bool _AC = false) {
		// remember all
		Dictionary<int, Tile> d_holding_tile = new Dictionary<int,Tile>();
		for (int i = 0; i < _tileMap.size_x; i++)
		{
			for (int j = 0; j < _tileMap.size_y; j++)
			{
				d_holding_tile[GameUtils.Tile2Int(i,j)] = _tileMap.ll_tiles[i][j];
			}
		}
		// create new
		for (int i = 0; i < _tileMap.size_x; i++)
		{
			for (int j = 0; j < _tileMap.size_y; j++)
			{				
				// Replacing the objects means any reference to an old Tile no longer points into
				// the grid.
				_tileMap.ll_tiles[i][j] = new Tile(i,j);
			}
		}
		//transfer
		foreach (KeyValuePair<int, Tile> kvp in d_holding_tile)
		{
			int fromX, fromY;
			Vector2 v2 = GameUtils.Int2Tile(kvp.Key);
			fromX = (int)v2.x; fromY = (int)v2.y;
			Vector2 start = Vector2.zero;
			Vector2 target = Vector2.zero;
			GameUtils.RotateBoard(_tileMap.size_x, fromX, fromY, ref start, ref target, _AC);

			_tileMap.ll_tiles[(int)target.x][(int)target.y].Create(
                                                            kvp.Value.ID, kvp.Value.level, kvp.Value.belong);
			_tileMap.ll_tiles[(int)target.x][(int)target.y].bID = kvp.Value.bID;
			// Each ID is re-pointed to its new Tile object; without this the dictionary would keep
			// the discarded ones. Cells without an ID have no entry to update.
			if (kvp.Value.ID != null)
			{
				_d_tileInstances[kvp.Value.ID] = _tileMap.ll_tiles[(int)target.x][(int)target.y];
			}
		}
	}

    /// <summary>
    /// Spawns a tile at a random empty cell of the own board.
    /// </summary>
    public bool AddRandomEmptyTile(int _level, List<CreateEventInfo> _creates)
    {
        return AddRandomEmptyTile(this.self_tileMap, this.d_self_tileInstances, _level, _creates);
    }

	/// <summary>
	/// Returns false and changes nothing when no cell is empty. Otherwise one empty cell is picked
	/// at random and gets a tile with a generated ID at _level, recorded as a Normal create with
	/// belong -1.
	/// </summary>
	public bool AddRandomEmptyTile(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances,  int _level, List<CreateEventInfo> _creates)
	{
		_tileMap.GetEmpties(ref _aret_emptyTiles);
		if (_aret_emptyTiles.Count > 0)
		{
			_poss.Clear();

			_aret_emptyTiles.PickFromList(1, ref _poss);
			string tID = AddTileInstance(_tileMap, _d_tileInstances, _poss[0], _level);
			// Create records are taken round-robin from the 64-entry pool, so a record is reused
			// after 64 more spawns.
			CreateEventInfo cre = _pool_cre_info[_pool_cre_info_index];
            _pool_cre_info_index = (_pool_cre_info_index + 1) % _pool_cre_info.Count;

			_creates.Add(cre.Init(tID, (int)_poss[0].x, (int)_poss[0].y, _level, CreateType.Normal, -1));
			return true;
		}
		return false;
		
	}

    // belong will have a different code
    public void AddTile(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, int _x, int _y, int _level, List<CreateEventInfo> _creates, CreateType _type = CreateType.Normal, int _belong = -1)
    {
        // An occupied cell is emptied first so its old ID leaves the dictionary. The new tile
        // always gets a generated ID, and _belong is passed to both the tile and its create
        // record.
        Tile rm_tile = _tileMap.ll_tiles[_x][_y];
        if (!rm_tile.b_empty)
        {
            RemoveTileInstance(_tileMap, _d_tileInstances, rm_tile.ID);
        }
        // add new
        string ID = AddTileInstance(_tileMap, _d_tileInstances, new Vector2(_x, _y), _level, null, _belong);
        CreateEventInfo cre = _pool_cre_info[_pool_cre_info_index];
        _pool_cre_info_index = (_pool_cre_info_index + 1) % _pool_cre_info.Count;

        _creates.Add(cre.Init(ID, _x, _y, _level, _type, _belong));
    }

    public void AddBomb(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, int _x, int _y, int _level, List<CreateEventInfo> _creates, int _bID, CreateType _type)
    {
        // Same replace-then-add order as AddTile, writing a bomb with bomb ID _bID. The record
        // comes from InitBomb and takes no level.
        Tile rm_tile = _tileMap.ll_tiles[_x][_y];
        if (!rm_tile.b_empty)
        {
            RemoveTileInstance(_tileMap, _d_tileInstances, rm_tile.ID);
        }
        // add new
        string ID = AddBombInstance(_tileMap, _d_tileInstances, new Vector2(_x, _y), _bID);
        CreateEventInfo cre = _pool_cre_info[_pool_cre_info_index];
        _pool_cre_info_index = (_pool_cre_info_index + 1) % _pool_cre_info.Count;

        _creates.Add(cre.InitBomb(ID, _x, _y, _bID, _type));
    }

	/// <summary>
	/// Counts f_timer down by frame time and clamps it at 0; at 0 or below it is left alone.
	/// </summary>
	public override void Update()
	{
		if (f_timer > 0) 
		{
			f_timer -= Time.deltaTime;

			if (f_timer <= 0) 
			{
				f_timer = 0;
			}
		}
	}
	
	// Game over when 1. no space, 2. no mergeable
	public bool IsGameOver(TileMap _tileMap) {
		// 1. no empty tile
	    for (int intX = 0; intX < _tileMap.size_x; intX++)
	    {
	        for (int intY = 0; intY < _tileMap.size_y; intY++)
	        {
	            // The board can only be over when it is full, so any empty cell returns false at
	            // once.
	            if (_tileMap.ll_tiles[intX][intY].b_empty)
	                return false;
	        }

	    }
	    // 2. all tiles can not merge
	    for (int intX = 0; intX < _tileMap.size_x; intX++)
	    {
	        // Each column is scanned for neighbours that could still combine: two Stone-type
	        // tiles, or two tiles of equal level. For example, levels 2, 3, 3, 5 in a column
	        // return false at the pair of 3s. The loop after this one does the same along each
	        // row, and true means no pair was found.
	        int level = _tileMap.ll_tiles[intX][0].level;
	        for (int intY = 1; intY < _tileMap.size_y; intY++)
	        {

                if (GameUtils.GetTileType(level) == TileType.Stone
                    && GameUtils.GetTileType(_tileMap.ll_tiles[intX][intY].level) == TileType.Stone)
                {
                    return false;
                }else if (_tileMap.ll_tiles[intX][intY].level == level)        
                {
                    return false;
                }

	            level = _tileMap.ll_tiles[intX][intY].level;
	        }
	    }
	    for (int intY = 0; intY < _tileMap.size_y; intY++)
	    {
	        int level = _tileMap.ll_tiles[0][intY].level;
	        for (int intX = 1; intX < _tileMap.size_x; intX++)
	        {
                if (GameUtils.GetTileType(level) == TileType.Stone
                    && GameUtils.GetTileType(_tileMap.ll_tiles[intX][intY].level) == TileType.Stone)
                {
                    return false;
                }
                else if (_tileMap.ll_tiles[intX][intY].level == level)
                {
                    return false;
                }
                level = _tileMap.ll_tiles[intX][intY].level;
	        }
	    }
		return true;
	}

	/// <summary>
	/// Decides whether a slide in _dir would change anything, without changing the board. Each line
	/// is checked twice, in the order the slide reads it.
	/// </summary>
	public bool IsMovable(TileMap _tileMap, MoveDirection _dir)
	{
        if (_dir == MoveDirection.UP)
        {
            for (int intX = 0; intX < _tileMap.size_x; intX++)
            {
                // The first pass returns true once a tile follows an empty cell, since that tile
                // could slide into the gap. For UP, a column holding a tile below an empty top
                // cell returns true.
                bool eat_empty = false;
                for (int intY = _tileMap.size_y - 1; intY >= 0; intY--)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        eat_empty = true;
                    }
                    else
                    {
                        if (eat_empty)
                            return true;
                    }
                }
                // The second pass skips gaps and returns true when GameUtils.IsMergeable accepts
                // two consecutive tiles.
                Tile last_tile = null;
                for (int intY = _tileMap.size_y - 1; intY >= 0; intY--)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        continue;
                    }
                    else
                    {
                        if (last_tile != null && GameUtils.IsMergeable(_tileMap.ll_tiles[intX][intY], last_tile))
                        {
                            return true;
                        }
                        last_tile = _tileMap.ll_tiles[intX][intY];
                    }
                }
            }
        }
        else if (_dir == MoveDirection.DOWN)
        {
            for (int intX = 0; intX < _tileMap.size_x; intX++)
            {
                bool eat_empty = false;
                for (int intY = 0; intY < _tileMap.size_y; intY++)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        eat_empty = true;
                    }
                    else
                    {
                        if (eat_empty)
                            return true;
                    }
                }
                Tile last_tile = null;
                for (int intY = 0; intY < _tileMap.size_y; intY++)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        continue;
                    }
                    else
                    {
                        if (last_tile != null && GameUtils.IsMergeable(_tileMap.ll_tiles[intX][intY], last_tile))
                        {
                            return true;
                        }
                        last_tile = _tileMap.ll_tiles[intX][intY];
                    }
                }
            }
        }
        else if (_dir == MoveDirection.LEFT)
        {
            for (int intY = 0; intY < _tileMap.size_y; intY++)
            {
                bool eat_empty = false;
                for (int intX = 0; intX < _tileMap.size_x; intX++)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        eat_empty = true;
                    }
                    else
                    {
                        if (eat_empty)
                            return true;
                    }
                }
                Tile last_tile = null;
                for (int intX = 0; intX < _tileMap.size_x; intX++)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        continue;
                    }
                    else
                    {
                        if (last_tile != null && GameUtils.IsMergeable(_tileMap.ll_tiles[intX][intY], last_tile))
                        {
                            return true;
                        }
                        last_tile = _tileMap.ll_tiles[intX][intY];
                    }
                }
            }
        }
        else if (_dir == MoveDirection.RIGHT)
        {
            for (int intY = 0; intY < _tileMap.size_y; intY++)
            {
                bool eat_empty = false;
                for (int intX = _tileMap.size_x - 1; intX >= 0; intX--)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        eat_empty = true;
                    }
                    else
                    {
                        if (eat_empty)
                            return true;
                    }
                }
                Tile last_tile = null;
                for (int intX = _tileMap.size_x - 1; intX >= 0; intX--)
                {
                    if (_tileMap.ll_tiles[intX][intY].b_empty)
                    {
                        continue;
                    }
                    else
                    {
                        if (last_tile != null && GameUtils.IsMergeable(_tileMap.ll_tiles[intX][intY], last_tile))
                        {
                            return true;
                        }
                        last_tile = _tileMap.ll_tiles[intX][intY];
                    }
                }
            }
        }
        return false;
	}


	/// <summary>
	/// Null or the local player's ID gives the own map; any other ID is looked up in the ghost
	/// players' d_players.
	/// </summary>
	public TileMap TileMapOf(string _uID = null) {
		if (_uID == null || m_gc.gc_multiplayer.s_selfID == _uID)
		{
			return self_tileMap;
		}
		return m_gc.gc_ghost.d_players[_uID].tileMap;
	}

	/// <summary>
	/// Same lookup as TileMapOf, returning the matching ID dictionary; passing both results to the
	/// generic overloads keeps a ghost board and its dictionary together.
	/// </summary>
	public Dictionary<string, Tile> TileInstanceOf(string _uID = null) {
		if (_uID == null || m_gc.gc_multiplayer.s_selfID == _uID)
		{
			return d_self_tileInstances;
		}
		return m_gc.gc_ghost.d_players[_uID].d_tileInstances;
	}

	/// <summary>
	/// Copies the synced level, ID and bID arrays into the own map through TileMap.Sync, passing
	/// the own dictionary along with them.
	/// </summary>
	public void SyncSelf(GhostIDSync _data) {
		self_tileMap.Sync(_data.sync.lvls, _data.sync.ids, _data.sync.bids, d_self_tileInstances);
	}
}
}
