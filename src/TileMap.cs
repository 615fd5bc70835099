/*
 * Models a rectangular board of Tile objects addressed as ll_tiles[column][row], size_x columns by
 * size_y rows. A tile is empty when its ID is null or empty, and levels, IDs and bomb IDs describe
 * its contents. Init rebuilds the grid; Sync and ToData convert between the grid and flat arrays
 * indexed through GameUtils.Tile2Int. Sync also rebuilds an ID-to-tile dictionary and the next
 * free numeric ID. The remaining methods scan the grid in column-major order to answer queries or
 * fill caller-supplied lists of (column, row) positions.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Tile
{
	public string ID;
	[Space(20)]
	public int x;             // Column
	public int y;             // Row
	[Space(20)]
	public int level = 0;
	/// <summary>
	/// -1 means not a bomb; Clear leaves it unchanged, so lookups by bID also require the tile to
	/// be non-empty.
	/// </summary>
	public int bID = -1;
	public int belong = -1;

	public bool b_empty { get {return string.IsNullOrEmpty(ID);}}

	public Tile (int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	/// <summary>
	/// Resets bID to -1 so a regular tile does not keep an earlier bomb's ID.
	/// </summary>
	public void Create(string _ID, int _level, int _belong = -1)
	{
		ID = _ID;
		level = _level;
		bID = -1;
	}

	public void CreateBomb(string _ID, int _bID, int _belong = -1)
	{
		ID = _ID;
		// A bomb's level is derived from its tile type rather than passed in.
		level = GameUtils.TileTypeSpToLvl(TileType.Bomb);
		bID = _bID;
	}

	public void Move(int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	public void Merge(int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	/// <summary>
	/// Empties the tile by nulling ID; coordinates and bID are kept.
	/// </summary>
	public void Clear()
	{
		ID = null;
		level = 0;
	}
}

[System.Serializable]
public class TileMap
{
	/// <summary>
	/// Next numeric tile ID; Sync raises it past every ID it loads.
	/// </summary>
	public int i_ID_index = 0;

	public List<List<Tile>> ll_tiles = new List<List<Tile>>();
	/// <summary>
	/// Defaults to a 4 by 4 board; Init() with no arguments reuses the current sizes.
	/// </summary>
	public int size_x = 4;
	public int size_y = 4;


	//Format 4 * 4
	private string _format_4x4 =
	"       \n" +
	"\t\t         {15} \n" +
	"\t\t      {14}   {11} \n" +
	"\t\t   {13}   {10}   {7}  \n" +
	"\t\t{12}   {9}   {6}   {3} \n" +
	"\t\t   {8}   {5}   {2}   \n" +
	"\t\t      {4}   {1}   \n" +
	"\t\t         {0}";

	//Format 5 * 5
	private string _format_5x5 = 
	"          \n" +
	"\t\t            {24}\n" +
	"\t\t         {23}   {19}\n" +
	"\t\t      {22}   {18}   {14}\n" +
	"\t\t   {21}   {17}   {13}   {9}   \n" +
	"\t\t{20}   {16}   {12}   {8}   {4}  \n" +
	"\t\t   {15}   {11}   {7}   {3} \n" +
	"\t\t      {10}   {6}   {2}   \n" +
	"\t\t         {5}   {1}   \n" +
	"\t\t            {0}";

	public TileMap ()
	{
	}

	public void Init()
	{
		Init(size_x, size_y);
	}

	public void Init(int _x, int _y)
	{
		ll_tiles.Clear();
		size_x = _x;
		size_y = _y;

		// Reset map informations
		for (int col = 0; col < size_x; col++)
		{
			ll_tiles.Add(new List<Tile>());
			for (int row = 0; row < size_y; row++) 
			{
				ll_tiles[col].Add(new Tile(col, row));
			} 
		}

		// Restarts ID numbering for the new board.
		i_ID_index = 0;
	}

	/// <summary>
	/// Sync the specified data with local map.
	/// </summary>
	public void Sync(int[] _levels, string[] _ids, int[] _bids, Dictionary<string, Tile> _tileInstances)
	{
		// Builds the grid with the current sizes if it is empty; unlike Init, this leaves
		// i_ID_index alone.
		if(ll_tiles.Count == 0) 
		{
			// Reset map informations
			for (int col = 0; col < size_x; col++)
			{
				ll_tiles.Add(new List<Tile>());
				for (int row = 0; row < size_y; row++) {
					ll_tiles[col].Add(new Tile(col, row));
				} 
			}
		}

		bool needSync = false;

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				int newLevel = _levels[GameUtils.Tile2Int(c, r)];
				// Incoming level 0 on a tile that still has an ID also counts as a difference.
				if(newLevel == 0 && !ll_tiles[c][r].b_empty) 
				{
					needSync = true;
					break;
				}
				else if(newLevel != ll_tiles[c][r].level)
				{
					needSync = true;
					break;
				}
			}
		}

		if(needSync)
		{
			Debug.LogWarning("Resync");
			// Rebuilt from scratch so the dictionary maps exactly the IDs in _ids to their tile
			// objects.
			_tileInstances.Clear();
			for (int c = 0; c < size_x; ++c)
			{
				for (int r = 0; r < size_y; ++r) 
				{
					string id = _ids[GameUtils.Tile2Int(c, r)];
					if(!string.IsNullOrEmpty(id)) {
						_tileInstances[id] = ll_tiles[c][r];
						// IDs must parse as integers; e.g. IDs "3" and "7" raise i_ID_index to at
						// least 8, and it never decreases here.
						i_ID_index = Mathf.Max(i_ID_index, int.Parse(id) + 1);
					}
					ll_tiles[c][r].ID = _ids[GameUtils.Tile2Int(c, r)];
					ll_tiles[c][r].level = _levels[GameUtils.Tile2Int(c, r)];
					ll_tiles[c][r].bID = _bids[GameUtils.Tile2Int(c, r)];
				} 
			}
		}
	}

	/// <summary>
	/// Writes into the given arrays in place; they must already cover every index Tile2Int returns
	/// for this grid.
	/// </summary>
	public void ToData(ref int[] _levels, ref string[] _ids, ref int[] _bids)
	{
		for (int col = 0; col < size_x; col++)
		{
			for (int row = 0; row < size_y; row++) 
			{
				_levels[GameUtils.Tile2Int(col, row)] = ll_tiles[col][row].level;
				_ids[GameUtils.Tile2Int(col, row)] = ll_tiles[col][row].ID;
				_bids[GameUtils.Tile2Int(col, row)] = ll_tiles[col][row].bID;
			} 
		}
	}

	public int BestLevel()
	{
		int best = 0;
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				best = Mathf.Max(best, ll_tiles[c][r].level);
			}
		}

		return best;
	}

	/// <summary>
	/// Every cell is included, empty ones too, so a 4 by 4 board always gives 16 ascending values.
	/// </summary>
	public void OrderedLevels(List<int> _l)
	{
		_l.Clear();
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				_l.Add(ll_tiles[c][r].level);
			}
		}

		_l.Sort();
	}

	public override string ToString ()
	{
		// Arguments are listed row by row, so placeholder {row*4+col} holds that cell, e.g. {15}
		// is column 3, row 3, printed at the top of the diamond.
		if(size_x == 4 && size_y == 4)
		{
			return string.Format(_format_4x4, 	ll_tiles[0][0].level, ll_tiles[1][0].level, ll_tiles[2][0].level, ll_tiles[3][0].level,
				ll_tiles[0][1].level, ll_tiles[1][1].level, ll_tiles[2][1].level, ll_tiles[3][1].level,
				ll_tiles[0][2].level, ll_tiles[1][2].level, ll_tiles[2][2].level, ll_tiles[3][2].level,
				ll_tiles[0][3].level, ll_tiles[1][3].level, ll_tiles[2][3].level, ll_tiles[3][3].level);
		}
		else if(size_x == 5 && size_y == 5)
		{
			return string.Format(_format_5x5, 	ll_tiles[0][0].level, ll_tiles[1][0].level, ll_tiles[2][0].level, ll_tiles[3][0].level, ll_tiles[4][0].level,
				ll_tiles[0][1].level, ll_tiles[1][1].level, ll_tiles[2][1].level, ll_tiles[3][1].level, ll_tiles[4][1].level,
				ll_tiles[0][2].level, ll_tiles[1][2].level, ll_tiles[2][2].level, ll_tiles[3][2].level, ll_tiles[4][2].level,
				ll_tiles[0][3].level, ll_tiles[1][3].level, ll_tiles[2][3].level, ll_tiles[3][3].level, ll_tiles[4][3].level,
				ll_tiles[0][4].level, ll_tiles[1][4].level, ll_tiles[2][4].level, ll_tiles[3][4].level, ll_tiles[4][4].level);
		}
		else
		{
			string str = string.Empty;
			// Fallback prints the highest row first; e.g. a 3 by 2 board gives "a,b,c" for row 1,
			// then row 0, each ending in a newline.
			for (int row = size_y - 1; row >= 0; row--)
			{
				for (int col = 0; col < size_x; col++)
				{
					str += ll_tiles[col][row].level;
					str += col == size_x - 1 ? "\n" : ",";
				}
			}

			return str;
		}
	}

	public string ToIDs()
	{
		if(ll_tiles.Count == 0) return string.Empty;

		string str = string.Empty;
		for (int row = size_y - 1; row >= 0; row--)
		{
			for (int col = 0; col < size_x; col++)
			{
				// Empty cells print "n"; others print ID and level, e.g. ID "5" at level 3 gives
				// "5_3".
				str += ll_tiles[col][row].b_empty ? "n" : ll_tiles[col][row].ID + "_" + ll_tiles[col][row].level.ToString();
				str += col == size_x - 1 ? "\n" : ",";
			}
		}

		return str;
	}

	public bool HasLevel(int _level)
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty && ll_tiles[c][r].level == _level) {
					return true;
				}
			}
		}

		return false;
	}

	public Tile GetTile(int _level)
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				// Returns the first match in column-major order, or null if none.
				if(!ll_tiles[c][r].b_empty && ll_tiles[c][r].level == _level) {
					return ll_tiles[c][r];
				}
			}
		}

		return null;
	}


	public bool HasBuilding()
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty && (GameUtils.GetTileType(ll_tiles[c][r].level) == TileType.House))
				{
					return true;
				}
			}
		}

		return false;
	}

	public int GetFilledCount()
	{
		int filled = 0;
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty)
				{
					filled++;
				}
			}
		}

		return filled;
	}

	public bool HasStone()
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty && GameUtils.GetTileType(ll_tiles[c][r].level) == TileType.Stone)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void GetNonBuildings(ref List<Vector2> _l)
	{
		_l.Clear();

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				// Empty cells count as non-buildings and are included.
				if(ll_tiles[c][r].b_empty || (GameUtils.GetTileType(ll_tiles[c][r].level) != TileType.House))
				{
					_l.Add(new Vector2(c, r));
				}
			}
		}
	}

	public void GetBuildings(ref List<Vector2> _l)
	{
		_l.Clear();

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty && (GameUtils.GetTileType(ll_tiles[c][r].level) == TileType.House))
				{
					_l.Add(new Vector2(c, r));
				}
			}
		}
	}

	public void GetNonStone(ref List<Vector2> _l)
	{
		_l.Clear();

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(ll_tiles[c][r].b_empty || (GameUtils.GetTileType(ll_tiles[c][r].level) != TileType.Stone))
				{
					_l.Add(new Vector2(c, r));
				}
			}
		}
	}

	public void GetNonUpgradables(ref List<Vector2> _l)
	{
		_l.Clear();

		// Highest level among non-empty tiles; 0 if the board is empty, in which case every cell
		// is returned.
		int max = 0;

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty) {
					max = Mathf.Max(max, ll_tiles[c][r].level);
				}
			}
		}

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				// Example: with tile levels 2, 3 and 3, both level-3 tiles and every empty cell
				// are added.
				if(ll_tiles[c][r].b_empty || ll_tiles[c][r].level >= max)
				{
					_l.Add(new Vector2(c, r));
				}
			}
		}
	}

	public void GetEmpties(ref List<Vector2> _l)
	{
		_l.Clear();

		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(ll_tiles[c][r].b_empty)
				{
					_l.Add(new Vector2(c, r));
				}
			}
		}
	}

	public bool HasBomb(int _bID)
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				if(!ll_tiles[c][r].b_empty && ll_tiles[c][r].bID == _bID)
				{
					return true;
				}
			}
		}

		return false;
	}

	public Tile GetBomb(int _bID)
	{
		for (int c = 0; c < size_x; ++c)
		{
			for (int r = 0; r < size_y; ++r) 
			{
				// Checking b_empty skips cleared tiles whose bID still holds an old value.
				if(!ll_tiles[c][r].b_empty && ll_tiles[c][r].bID == _bID)
				{
					return ll_tiles[c][r];
				}
			}
		}

		return null;
	}
}
