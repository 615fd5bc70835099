/*
 * Records board changes (moves, merges, swaps, creations, removals, upgrades) and the compact
 * forms used to save them or send them between players. Each change is a small object filled by an
 * Init method that returns itself. These objects are grouped into an EventStack, and Progress
 * keeps a list of stacks together with the map and counters. GhostEvent, GhostSync and GhostData
 * turn a player action and a 25-cell board snapshot into bytes: fixed slots, one-byte length
 * prefixes, and a matching Deserialize that must read fields in the same order they were written.
 * The PUNMessage classes carry match messages, either as JSON with short keys or through static
 * stream serializers that share one locked scratch buffer per class.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// One tile's movement record. InitMove, InitMerge and InitSwap each overwrite the same fields and
/// return this, so a fresh or reused instance can be filled in one expression.
/// </summary>
[Serializable]
public class MoveEventInfo
{
	public string ID ;
	public int fromX ;
	public int fromY ;
	public int toX ;
	public int toY ;
	public bool b_merged ;
	public string toID ;
    public int toLevel;
    public bool b_swapped;


	public MoveEventInfo() {
	}

	public MoveEventInfo InitMove( string _ID, int _fromX, int _fromY, int _toX, int _toY ) {
		ID = _ID ;
		fromX = _fromX ;
		fromY = _fromY ;
		toX = _toX ;
		toY = _toY ;
		b_merged = false ;
		toID = null ;
        b_swapped = false;

        return this ;
	}
	/// <summary>
	/// ID names the tile that moves and toID the tile it lands on; toLevel carries the level passed
	/// in by the caller.
	/// </summary>
	public MoveEventInfo InitMerge( string _fromID, string _toID, int _fromX, int _fromY, int _toX, int _toY, int _toLevel ) {
		ID = _fromID ;
		fromX = _fromX ;
		fromY = _fromY ;
		toX = _toX ;
		toY = _toY ;
		b_merged = true ;
		toID = _toID ;
        toLevel = _toLevel;
        b_swapped = false;

        return this ;
    }
    /// <summary>
    /// A swap sets both b_merged and b_swapped to true, so any check on b_merged alone also matches
    /// swaps; look at b_swapped to tell the two apart.
    /// </summary>
    public MoveEventInfo InitSwap(string _fromID, string _toID, int _fromX, int _fromY, int _toX, int _toY)
    {
        ID = _fromID;
        fromX = _fromX;
        fromY = _fromY;
        toX = _toX;
        toY = _toY;
        b_merged = true;
        toID = _toID;
        b_swapped = true;

        return this;
    }
}

[Serializable]
public class CreateEventInfo
{
	public string ID ;
	public int level ;
	public int x ;
	public int y ;
	public CreateType type ;
    public int bID;
    public int belong;

	public CreateEventInfo Init( string _ID, int _x, int _y, int _level, CreateType _type = CreateType.Normal, int _belong = -1) {
		ID = _ID ;
		level = _level ;
		x = _x ;
		y = _y ;
		type = _type ;
        belong = _belong;

        return this ;
	}
    /// <summary>
    /// The level is not taken from the caller but computed by GameUtils.TileTypeSpToLvl for the
    /// bomb tile type. belong is not assigned here.
    /// </summary>
    public CreateEventInfo InitBomb(string _ID, int _x, int _y, int _bID, CreateType _type = CreateType.Normal)
    {
        ID = _ID;
        level = GameUtils.TileTypeSpToLvl(TileType.Bomb);
        x = _x;
        y = _y;
        type = _type;
        bID = _bID;

        return this;
    }
}

[Serializable]
public class CreateEvent
{
	public List< CreateEventInfo > l_creates = new List<CreateEventInfo>() ;
}

[Serializable]
public class LevelEvent
{
    public List<LevelEventInfo> l_levels = new List<LevelEventInfo>();
}

[Serializable]
public class EventStack
{
	public MoveEvent mov ;
	public CreateEvent cre ;
	public RemoveEvent rmv ;
	public UpgradeEvent upg ;
	public ShuffleEvent shf ;
    public SwapEvent swp;
    public LevelEvent lvl;

    /// <summary>
    /// Clears all seven event slots to null and returns this, so a stack taken from a pool starts
    /// with no events set.
    /// </summary>
    public EventStack Init()
    {
        mov = null;
        cre = null;
        rmv = null;
        upg = null;
        shf = null;
        lvl = null;
        swp = null;

        return this;
    }
}

[Serializable]
public class RemoveEvent
{
	public List< RemoveEventInfo > l_removes = new List<RemoveEventInfo>() ;
}

[Serializable]
public class RemoveEventInfo
{
	public string ID ;
	public int x ;
	public int y ;
    public int level;
	public RemoveType type ;

	public RemoveEventInfo Init(  string _ID, int _x, int _y, int _level, RemoveType _type=RemoveType.Normal ) {
		ID = _ID ;
		x = _x ;
		y = _y ;
        level = _level;
        type = _type ;

		return this ;
	}
}

[Serializable]
public class UpgradeEvent
{
	public List< UpgradeEventInfo > l_upgrades = new List<UpgradeEventInfo>() ;
}

[Serializable]
public class UpgradeEventInfo
{
	public string ID ;
	public int x ;
	public int y ;
	public int toLevel ;

	public UpgradeEventInfo Init( string _ID, int _x, int _y, int _toLevel ) {
		ID = _ID ;
		x = _x ;
		y = _y ;
		toLevel = _toLevel ;

		return this ;
	}
}

[Serializable]
public class SwapEvent
{
	public List< MoveEventInfo > l_swaps = new List<MoveEventInfo>() ;
}

[Serializable]
public class ShuffleEvent
{
	public GhostSync sync_from ;
	public GhostSync sync_to ;
	public List< MoveEventInfo > l_moves = new List<MoveEventInfo>() ;
}

[Serializable]
public class LogicalInput
{
	public float time ;
	public MoveDirection direction ;
}

[Serializable]
public class Progress
{
	public bool b_inited ;
	public bool b_valid ;

	public TileMap map ;

	public List< EventStack > l_stack ;

	public int i_score ;
	public float f_time ;

	public int i_used_rewind ;
	public int i_used_remove ;
	public int i_used_remove2 ;
	public int i_used_upgrade ;

	/// <summary>
	/// The four *_free counters are saved under one-letter JSON keys, so renaming these fields
	/// keeps saved data readable, but changing the keys does not.
	/// </summary>
	[JsonProperty("a")]
	public int i_used_rewind_free ;
	[JsonProperty("b")]
	public int i_used_remove_free ;
	[JsonProperty("c")]
	public int i_used_remove2_free ;
	[JsonProperty("d")]
	public int i_used_upgrade_free ;

	public int i_highest_lvl ;

	public bool b_continued ;

	public bool b_record ;
}

/// <summary>
/// One recorded player action. Each nested class stands for one kind of action, and a non-null
/// field (or a true flag) means that action is present. The names in Type are what ToString prints.
/// </summary>
[Serializable]
public class GhostEvent
{
	public enum Type
	{
		NONE = 0,
		MOVE = 1,
		REWIND = 2,
		REMOVE = 3,
		RENEW = 4,
		UPGRADE = 5,
		SHUFFLE = 6,
		RETRY = 7,
		FINISH = 8,
        REMOVE_STONE = 9,
	}

	public class _mv {
		public MoveDirection dir ;
	}
	public class _rw {
	}
	public class _rm {
		public int x ;
		public int y ;
	}
    public class _rs
    {
        public int x;
        public int y;
    }
    public class _rn
    {
    }
    public class _rp
    {
    }
    public class _ug
	{
		public int x;
		public int y;
	}
	public class _sf
	{
		public GhostSync f ;
		public GhostSync t ;
	}


	public _mv mv ;
	public _rw rw ;
	public _rm rm ;
    public _rs rs;
    public _rn rn ;
	public _rp rp ;
	public _ug ug ;
	public _sf sf ;
	public CreateEvent cr ;
	public bool retry ;
	public bool finish ;

	/// <summary>
	/// Writes the event starting at _offset and returns the offset just past the last byte written.
	/// The layout is a fixed 12-byte block of slots for mv, rw, rm, rs, rn, ug, retry and finish,
	/// then a create count, then the create entries. Each slot starts with a presence byte of 1 or
	/// 0. The mv, rm, rs and ug slots have a second value byte, which is skipped without being
	/// written when the field is absent. Example: a move-only event with no creates, written from
	/// offset 0, returns 13.
	/// </summary>
	public int Serialize( int _offset, byte[] _b ) {
		int offset = _offset;

		if (mv != null) {
			_b [offset] = 1;
			_b [offset + 1] = (byte)mv.dir;
		} else {
			_b [offset] = 0;
        }
        offset += 2;

		if (rw != null) {
			_b [offset] = 1;
		} else {
			_b [offset] = 0;
        }
        offset += 1;

        if ( rm != null ) {
			_b [offset] = 1;
            // The tile's x and y are packed into one byte with GameUtils.Tile2Int; Deserialize
            // unpacks it with Int2Tile.
            _b[offset + 1] = (byte)GameUtils.Tile2Int((int)rm.x, (int)rm.y);
        } else {
			_b [offset] = 0;
        }
        offset += 2;

        if (rs != null)
        {
            _b[offset] = 1;
            _b[offset + 1] = (byte)GameUtils.Tile2Int((int)rs.x, (int)rs.y);
        }
        else
        {
            _b[offset] = 0;
        }
        offset += 2;

        if (rn != null) {
			_b [offset] = 1;
		} else {
			_b [offset] = 0;
        }
        offset += 1;

        if ( ug != null ) {
			_b [offset] = 1;
			_b [offset + 1] = (byte)GameUtils.Tile2Int (ug.x, ug.y);
		} else {
			_b [offset] = 0;
        }
        offset += 2;

        if (retry) {
			_b [offset] = 1;
		} else {
			_b [offset] = 0;
        }
        offset += 1;

        if (finish) {
			_b [offset] = 1;
		} else {
			_b [offset] = 0;
        }
        offset += 1;

        // The count is a single byte, and a count of 0 marks an event with no creates.
        if ( cr != null && cr.l_creates != null && cr.l_creates.Count > 0 ) {
			_b [offset++] = (byte) cr.l_creates.Count;
			for ( int i = 0 ; i < cr.l_creates.Count ; ++ i ) {
				// Each create entry is the ID as an int (the string must parse as an integer), the
				// level plus 128 in one byte, the packed tile in one byte, and bID as an int: 10
				// bytes per entry.
				ExitGames.Client.Photon.Protocol.Serialize (int.Parse(cr.l_creates [i].ID), _b, ref offset);
				// The +128 shift lets levels from -128 to 127 fit in one byte and survive the
				// round trip; for example, level 3 is stored as 131.
				_b [offset++] = (byte) (cr.l_creates [i].level + 128);
				_b [offset++] = (byte) GameUtils.Tile2Int (cr.l_creates [i].x, cr.l_creates [i].y);
				ExitGames.Client.Photon.Protocol.Serialize (cr.l_creates [i].bID, _b, ref offset);
            }
		} else {
			_b [offset++] = 0;
		}

		return offset ;
	}
	/// <summary>
	/// Reads the layout written by Serialize, in the same order and with the same slot widths. A
	/// slot whose presence byte is 0 leaves its field untouched, and retry and finish are only ever
	/// set to true, so call this on a new GhostEvent. It returns this rather than the end offset,
	/// so GhostData steps over the section using its own length byte.
	/// </summary>
	public GhostEvent Deserialize( int _offset, byte[] _b ) {
		int offset = _offset ;

		if (_b [offset] == 1) {
			mv = new _mv () {
				dir = ( MoveDirection )Convert.ToInt32( _b [ offset + 1 ] )
			} ;
		}
        offset += 2 ;

		if ( _b [ offset ] == 1 ) {
			rw = new _rw () ;
		}
        offset += 1;

        if ( _b [ offset ] == 1 ) {
			Vector2 p = GameUtils.Int2Tile ( Convert.ToInt32( _b [ offset + 1 ] ) ) ;
			rm = new _rm () {
				x = (int)p.x,
				y = (int)p.y,
			} ;
        }
        offset += 2;

        if (_b[offset] == 1)
        {
            Vector2 p = GameUtils.Int2Tile(Convert.ToInt32(_b[offset + 1]));
            rs = new _rs()
            {
                x = (int)p.x,
                y = (int)p.y,
            };
        }
        offset += 2;

        if (_b [ offset ] == 1) {
			rn = new _rn () ;
		}
        offset += 1;

        if ( _b [ offset ] == 1 ) {
			Vector2 p = GameUtils.Int2Tile ( Convert.ToInt32( _b [ offset + 1 ] ) ) ;
			ug = new _ug () {
				x = (int)p.x,
				y = (int)p.y,
			} ;
        }
        offset += 2;

        if (_b [ offset ] == 1) {
			retry = true;
		}
        offset += 1;

        if (_b [ offset ] == 1) {
			finish = true;
		}
        offset += 1;

        // Any nonzero byte here is taken as the create count; a zero sets cr to null.
        if (_b [ offset ] != 0) {
			cr = new CreateEvent () ;
			int count = _b[offset];
			offset++;
			for ( int i = 0 ; i < count ; ++ i ) {
				CreateEventInfo info = new CreateEventInfo ();

				int Id ;
				ExitGames.Client.Photon.Protocol.Deserialize (out Id, _b, ref offset);
				info.ID = Id.ToString();
				// Undoes the +128 shift, so a stored 131 becomes level 3. type and belong are not
				// in the byte form and keep their default values.
				info.level = Convert.ToInt32( _b [offset++] ) - 128;
				Vector2 p = GameUtils.Int2Tile( Convert.ToInt32(_b[offset++]) );
				info.x = (int)p.x;
				info.y = (int)p.y;
				ExitGames.Client.Photon.Protocol.Deserialize (out info.bID, _b, ref offset);
                
                cr.l_creates.Add (info);
			}
		} else {
			cr = null;
		}

		return this ;
	}

	/// <summary>
	/// Builds a readable dump with one line per present action. It ends with a CREATE block whose
	/// entries are separated by comma lines and show tile, ID, level and bID.
	/// </summary>
	public override string ToString()
	{
		StringBuilder buffer = new StringBuilder ();
		if (mv != null) {
			buffer.Append (Type.MOVE.ToString ());
			buffer.Append (',');
			buffer.Append (mv.dir);
            buffer.Append('\n');
		}
		if (rw != null) {
			buffer.AppendLine (Type.REWIND.ToString ());
        }
        if ( rm != null ) {
			buffer.Append (Type.REMOVE.ToString ());
			buffer.Append (',');
			buffer.Append (new Vector2 (rm.x, rm.y));
			buffer.Append ('\n');
        }
        if (rs != null)
        {
            buffer.Append(Type.REMOVE_STONE.ToString());
            buffer.Append(',');
            buffer.Append(new Vector2(rs.x, rs.y));
            buffer.Append('\n');
        }
        if ( rn != null ) {
			buffer.AppendLine (Type.RENEW.ToString ());
        }
        if ( ug != null ) {
			buffer.Append (Type.UPGRADE.ToString ());
			buffer.Append (',');
			buffer.Append (new Vector2 (ug.x, ug.y));
			buffer.Append ('\n');
        }
        if ( retry ) {
			buffer.AppendLine (Type.RETRY.ToString ());
        }
        if (finish) {
			buffer.AppendLine (Type.FINISH.ToString ());
		}
        if (cr != null && cr.l_creates != null && cr.l_creates.Count > 0) {
			buffer.AppendLine ("CREATE");
            for ( int i = 0 ; i < cr.l_creates.Count ; ++ i ) {
                if (i > 0)
                    buffer.AppendLine(",");
                buffer.Append (new Vector2( cr.l_creates [i].x, cr.l_creates [i].y ));
				buffer.Append (" ,");
				buffer.Append ("ID: ");
				buffer.Append (cr.l_creates [i].ID);
				buffer.Append (" ,");
				buffer.Append ("lvl: ");
				buffer.Append (cr.l_creates [i].level);
				buffer.Append (" ,");
				buffer.Append ("bID: ");
                buffer.Append(cr.l_creates[i].bID);
            }
		}
        return buffer.ToString ();
	}
}

/// <summary>
/// Pairs a player ID string with a board snapshot. Serialize converts the snapshot to bytes so it
/// can travel as JSON through GhostIDSync_Serialized.
/// </summary>
[Serializable]
public class GhostIDSync
{
	public string ID ;
	public GhostSync sync ;
	public GhostIDSync_Serialized Serialize() {
		GhostIDSync_Serialized inst = new GhostIDSync_Serialized ();
		inst.ID = this.ID;
		// The full 1000-byte array is allocated and stored. GhostSync fills the first 150 bytes
		// (25 level bytes, 25 two-byte ids, 25 two-byte bids, 25 belong bytes) and the rest stays
		// zero.
		inst.sync = new byte[1000];
		sync.Serialize (0, inst.sync);
		return inst;
	}
}

[Serializable]
public class GhostIDSync_Serialized {
	[JsonProperty ("i")]
	public string ID;
	[JsonProperty("s")]
	public byte[] sync;

	/// <summary>
	/// Rebuilds the snapshot by reading from offset 0, the reverse of GhostIDSync.Serialize.
	/// </summary>
	public GhostIDSync ToData(){
		return new GhostIDSync () {
			ID = this.ID,
			sync = new GhostSync().Deserialize( 0, this.sync )
		};
	}
}


/// <summary>
/// Snapshot of a 5 by 5 board as four parallel 25-cell arrays indexed by GameUtils.Tile2Int. score
/// and b_hasMap are not carried by the byte form.
/// </summary>
[Serializable]
public class GhostSync
{
	public int score ;
	public bool b_hasMap ;
	public int[] lvls = new int[ 25 ];
	public string[] ids = new string[ 25 ];
	public int[] bids = new int[ 25 ];
	public int[] belong = new int[ 25 ];

	/// <summary>
	/// Writes the four arrays back to back, 150 bytes in all, and returns the end offset; for
	/// example, starting at offset 10 it returns 160.
	/// </summary>
	public int Serialize( int _offset, byte[] _b ) {
		int offset = _offset;

		for ( int i = 0 ; i < 25 ; ++i ) {
			// The +128 shift fits levels from -128 to 127 into one byte, so level 0 is stored as
			// 128.
			_b [offset] = (byte)(lvls [i] + 128);
			offset++;
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			// A null id is written as -1, which reserves that value. For an id to round-trip, it
			// must parse as an integer within the short range.
			ExitGames.Client.Photon.Protocol.Serialize ((short)(ids[ i ] == null ? -1 : int.Parse (ids [i])), _b, ref offset);
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			ExitGames.Client.Photon.Protocol.Serialize ((short)bids [i], _b, ref offset);
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			// belong is narrowed to a byte here and read back as sbyte, so values from -128 to 127
			// round-trip; for example, -1 is stored as 255.
			_b [offset] = (byte)belong[i];
			offset++;
		}

		return offset ;
	}
	/// <summary>
	/// Reads the same 150-byte layout into the existing arrays and returns this, not an end offset.
	/// Callers rely on the fixed size or on GhostData's length byte to find where the data ends.
	/// </summary>
	public GhostSync Deserialize( int _offset, byte[] _b ) {
		int offset = _offset;

		for ( int i = 0 ; i < 25 ; ++i ) {
			lvls [i] = Convert.ToInt32 ( _b[offset] ) - 128;
			offset++;
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			short id ;
			ExitGames.Client.Photon.Protocol.Deserialize (out id, _b, ref offset);
			ids [i] = id == -1 ? null : id.ToString ();
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			short bid ;
			ExitGames.Client.Photon.Protocol.Deserialize (out bid, _b, ref offset);
			bids [i] = bid ;
		}
		for ( int i = 0 ; i < 25 ; ++i ) {
			belong[i] = (sbyte)_b[offset];
			offset++;
		}

		return this ;
	}

	/// <summary>
	/// Prints five comma-separated rows, starting with y = 4 and ending with y = 0, with x running
	/// from 0 to 4 in each row.
	/// </summary>
	public override string ToString ()
	{
		string result = string.Empty ;
		for ( int y = 4 ; y >= 0 ; -- y ) {
			for ( int x = 0 ; x < 5 ; ++ x ) {
				int i = GameUtils.Tile2Int ( x, y );
				result += lvls [i];
				result += x == 4 ? "\n" : ",";
			}
		}
		return result;
	}
}

/// <summary>
/// One time-stamped entry: a float time, a one-byte index, then optional event and snapshot
/// sections.
/// </summary>
public class GhostData
{
	public float t ;
	public int index ;
	public GhostEvent ev ;
	public GhostSync sync ;

	/// <summary>
	/// Always writes from position 0. The layout is the time as a Photon float, the index as one
	/// byte, then each section as a length byte followed by its bytes, where a length of 0 means
	/// absent. Example: a move-only event with no sync takes 4 + 1 + (1 + 13) + 1 = 20 bytes.
	/// </summary>
	public int Serialize( byte[] _b, bool _includeSync ) {
		int offset = 0 ;

		ExitGames.Client.Photon.Protocol.Serialize (t, _b, ref offset);
		_b [offset++] = (byte) index;
		if (ev != null) {
			// The nested serializer starts one byte past the length slot, so its returned end
			// minus that start is the section length. Because the length must fit in one byte, an
			// event can hold at most 24 creates (13 + 10 × 24 = 253).
			int count = ev.Serialize( offset + 1, _b ) - offset - 1;
			_b [offset] = (byte)count ;
			offset += count ;
			offset++;
		} else {
			_b [offset] = 0;
			offset++;
		}

		// When _includeSync is false, a zero length is written, so the reader sees no snapshot
		// even if sync is set.
		if (sync != null && _includeSync) {
			int count = sync.Serialize( offset + 1, _b ) - offset - 1;
			_b [offset] = (byte)count;
			offset += count;
			offset++;
		} else {
			_b [offset] = 0;
			offset++;
		}

		return offset;
	}

	/// <summary>
	/// Reads from position 0. For each section, a nonzero length byte creates the object and parses
	/// it from the next byte, then the offset jumps by that length. The trailing increment steps
	/// past the length byte itself, whether or not the section was present.
	/// </summary>
	public void Deserialize( byte[] _b ) {
		int offset = 0;

		ExitGames.Client.Photon.Protocol.Deserialize (out t, _b, ref offset);
		index = Convert.ToInt32( _b [ offset++ ] );
		if (_b [offset] != 0) {
			ev = new GhostEvent ();
			ev.Deserialize( offset + 1, _b );
			offset += Convert.ToInt32 (_b [offset]);
		}
		offset++;
		if (_b [offset] != 0) {
			sync = new GhostSync ();
			sync.Deserialize( offset + 1, _b );
			offset += Convert.ToInt32 (_b [offset]);
		}
		offset++;
	}

	public override string ToString()
	{
		StringBuilder buffer = new StringBuilder ();
		buffer.AppendLine ("t: " + t.ToString ());
		buffer.AppendLine ("index: " + index.ToString ());
		if (ev != null) {
			buffer.AppendLine ("EV");
			buffer.AppendLine (ev.ToString ());
		}
		if (sync != null) {
			buffer.AppendLine ("SYNC");
			buffer.AppendLine (sync.ToString ());
		}
		return buffer.ToString ();
	}
}

[Serializable]
public class GhostPlayer
{
	public string s_ID ;
	public int i_score ;

	public TileMap tileMap;
	public Dictionary<string, Tile> d_tileInstances ;
	public List< EventStack > l_stack ;

	public List< MoveEvent > pool_mv ;
	public int pool_mv_index ;
	public List< EventStack > pool_stack ;
	public int pool_stack_index ;
	public List< MoveArg > pool_mvArg ;
	public int pool_mvArg_index ;

	/// <summary>
	/// Creates an empty map and tile lookup, fills each of the three pools with 16 new objects and
	/// sets their indexes to 0, then calls tileMap.Init last.
	/// </summary>
	public GhostPlayer() {
		this.tileMap = new TileMap ();
		this.d_tileInstances = new Dictionary<string, Tile> ();
		this.l_stack = new List<EventStack> ();

		this.pool_mv = new List<MoveEvent> ();
		for ( int i = 0 ; i < 16 ; ++ i ) {
			this.pool_mv.Add (new MoveEvent ());
		}
		this.pool_mv_index = 0;

		this.pool_stack = new List<EventStack> ();
		for ( int i = 0 ; i < 16 ; ++ i ) {
			this.pool_stack.Add (new EventStack ());
		}
		this.pool_stack_index = 0;

		this.pool_mvArg = new List<MoveArg> ();
		for ( int i = 0 ; i < 16 ; ++ i ) {
			this.pool_mvArg.Add (new MoveArg ());
		}
		this.pool_mvArg_index = 0;

		this.tileMap.Init ();
	}
}

/// <summary>
/// The JSON message classes below are keyed by their short JsonProperty names, so sender and
/// receiver must agree on those keys rather than on the field names.
/// </summary>
[Serializable]
public class PUNMessage_MSG {
	[JsonProperty ("c")]
	public string chat ;
	[JsonProperty ("gs")]
	public List<GhostIDSync_Serialized> host_ghost_syncs ;
}

[Serializable]
public class PUNMessage_ELM_START {
	[JsonProperty ("t")]
	public float time ;
    [JsonProperty("p")]
    public List<int> l_patterns;
    [JsonProperty("b")]
    public List<int> l_bonuses;
}

[Serializable]
public class PUNMessage_ELM_STAGE {
	[JsonProperty ("t")]
	public float time ;
	[JsonProperty ("s")]
	public int stage ;
	[JsonProperty ("r")]
	public List<string> l_rank ;
	[JsonProperty ("i")]
	public List<int> l_score ;
	[JsonProperty ("f")]
	public List<int> l_finalScore ;
    [JsonProperty ("b")]
    public List<List<int>> l_buildings ;
}

[Serializable]
public class PUNMessage_ELM_END {
	[JsonProperty ("r")]
	public List<string> l_rank ;
	[JsonProperty ("fr")]
	public List<string> l_final_rank ;
	[JsonProperty ("i")]
	public List<int> l_score ;
	[JsonProperty ("f")]
	public List<int> l_finalScore ;
    [JsonProperty ("b")]
    public List<List<int>> l_buildings ;
}

[Serializable]
public class PUNMessage_PATTERN {
	[JsonProperty ("s")]
	public int stage ;
	[JsonProperty ("p")]
	public int pattern ;
}

/// <summary>
/// The static Serialize and Deserialize methods take the Photon StreamBuffer shapes. The wire form
/// is a player index byte, a skill index byte, a level byte, then one byte per entry in players.
/// </summary>
[Serializable]
public class PUNMessage_SKILL {

	/// <summary>
	/// One scratch buffer is shared by all instances, and locking it stops concurrent calls from
	/// overwriting each other's bytes. With 8 bytes and 3 header bytes, it has room for 5 player
	/// entries.
	/// </summary>
	public static readonly byte[] _mem = new byte[ 8 ];

	public static short Serialize(ExitGames.Client.Photon.StreamBuffer outStream, object customobject)
	{
		PUNMessage_SKILL data = ( PUNMessage_SKILL )customobject ;
		int offset = 0 ;
		int index = 0 ;
		// A uID the multiplayer controller does not know is sent as index 0.
		if (GameController.Instance.gc_multiplayer.HasPlayerByID (data.uID)) {
			index = GameController.Instance.gc_multiplayer.GetPlayerByID (data.uID).i_index ;
		}

		lock( _mem ) {
			byte[] buffer = _mem;

			buffer[ offset++ ] = (byte)index ;
			buffer[ offset++ ] = (byte)Skill.ToIndex( data.ID );
			buffer[ offset++ ] = (byte)data.lvl ;
			for ( int i = 0 ; i < data.players.Count ; ++ i ) {
				buffer[ offset++ ] = (byte)data.players[ i ] ;
			}
			
			outStream.Write (buffer, 0, offset);
		}

		return ( short )offset;
	}

	public static object Deserialize(ExitGames.Client.Photon.StreamBuffer inStream, short length)
	{
		PUNMessage_SKILL data = new PUNMessage_SKILL ();
		
		lock( _mem ) {
			// A negative length is treated as 0, and a length larger than the scratch buffer is
			// read into a new array instead.
			int count = Math.Max( 0, (int)length );
			byte[] buffer = count > _mem.Length ? new byte[ count ] : _mem;
			inStream.Read( buffer, 0, count );
			int offset = 0;
			
			// The receiver turns the index back into an ID with GetID, so both sides must assign
			// the same indexes to the same players.
			data.uID = GameController.Instance.gc_multiplayer.GetID ( buffer[ offset++ ] );
			data.ID = Skill.ToID( buffer[ offset++ ] );
			data.lvl = (int)buffer[ offset++ ] ;
			// Every byte after the three header bytes becomes a player entry, so the message
			// length determines how many players are read.
			while (offset < count) {
				data.players.Add ((int)buffer [offset++]);
			}
		}
		
		return data;
	}

	[JsonProperty ("u")]
	public string uID ;
	[JsonProperty ("s")]
	public string ID ;
	[JsonProperty ("l")]
	public int lvl ;
	[JsonProperty ("p")]
	public List<int> players = new List<int>();
}

[Serializable]
public class PUNMessage_SRV_START {
	/// <summary>
	/// The wire form is only the float time, which fills the 4-byte scratch buffer exactly.
	/// </summary>
	public static readonly byte[] _mem = new byte[ 4 ];

	public static short Serialize(ExitGames.Client.Photon.StreamBuffer outStream, object customobject)
	{
		PUNMessage_SRV_START data = ( PUNMessage_SRV_START )customobject ;
		int offset = 0 ;
		lock( _mem ) {
			byte[] buffer = _mem;
			
			ExitGames.Client.Photon.Protocol.Serialize( data.time, buffer, ref offset);
			outStream.Write (buffer, 0, offset);
		}
		return ( short )offset;
	}

	public static object Deserialize(ExitGames.Client.Photon.StreamBuffer inStream, short length)
	{
		PUNMessage_SRV_START data = new PUNMessage_SRV_START ();
		
		lock( _mem ) {
			int count = Math.Max( 0, (int)length );
			byte[] buffer = count > _mem.Length ? new byte[ count ] : _mem;
			inStream.Read( buffer, 0, count );
			int offset = 0;
			ExitGames.Client.Photon.Protocol.Deserialize( out data.time, buffer, ref offset );
		}
		
		return data;
	}

	[JsonProperty ("t")]
	public float time ;
}

[Serializable]
public class PUNMessage_SRV_PASS_STONE {
	public static readonly byte[] _mem = new byte[ 32 ];

	public static short Serialize(ExitGames.Client.Photon.StreamBuffer outStream, object customobject)
	{
		PUNMessage_SRV_PASS_STONE data = ( PUNMessage_SRV_PASS_STONE )customobject ;
		int offset = 0 ;
		lock( _mem ) {
			byte[] buffer = _mem;
			
			// The layout is the float time followed by nine single bytes, 13 bytes within the
			// 32-byte buffer. Each int is cut to its low byte, so only values from 0 to 255 come
			// back unchanged.
			ExitGames.Client.Photon.Protocol.Serialize( data.time, buffer, ref offset);
			buffer[ offset++ ] = (byte)data.i_from ;
			buffer[ offset++ ] = (byte)data.i_to ;
			buffer[ offset++ ] = (byte)data.x_from ;
			buffer[ offset++ ] = (byte)data.y_from ;
			buffer[ offset++ ] = (byte)data.x_to ;
			buffer[ offset++ ] = (byte)data.y_to ;
            buffer[ offset++ ] = (byte)data.level ;
            buffer[ offset++ ] = (byte)data.belong ;
            buffer[ offset++ ] = (byte)data.type ;

			outStream.Write (buffer, 0, offset);
		}
		return ( short )offset;
	}

	public static object Deserialize(ExitGames.Client.Photon.StreamBuffer inStream, short length)
	{
		PUNMessage_SRV_PASS_STONE data = new PUNMessage_SRV_PASS_STONE ();
		
		lock( _mem ) {
			int count = Math.Max( 0, (int)length );
			byte[] buffer = count > _mem.Length ? new byte[ count ] : _mem;
			inStream.Read( buffer, 0, count );
			int offset = 0;
			
			ExitGames.Client.Photon.Protocol.Deserialize( out data.time, buffer, ref offset );
			data.i_from = buffer[ offset++ ] ;
			data.i_to = buffer[ offset++ ] ;
			data.x_from = buffer[ offset++ ] ;
			data.y_from = buffer[ offset++ ] ;
			data.x_to = buffer[ offset++ ] ;
			data.y_to = buffer[ offset++ ] ;
			data.level = buffer[ offset++ ] ;
            data.belong = buffer[ offset++ ] ;
			// Every field is read back as an unsigned byte; type is cast straight to
			// IndicatorType.
			data.type = (IndicatorType) buffer[ offset++ ] ;
        }

        return data;
	}

	[JsonProperty ("c")]
	public float time ;
	[JsonProperty ("f")]
	public int i_from ;
	[JsonProperty ("t")]
	public int i_to ;
	[JsonProperty ("xf")]
	public int x_from ;
	[JsonProperty ("yf")]
	public int y_from ;
	[JsonProperty ("xt")]
	public int x_to ;
	[JsonProperty ("yt")]
	public int y_to ;
	[JsonProperty ("l")]
	public int level ;
	[JsonProperty ("b")]
	public int belong ;
	[JsonProperty ("ty")]
	public IndicatorType type ;
}

[Serializable]
public class PUNMessage_SRV_PASS_BOMB {
    public static readonly byte[] _mem = new byte[ 40 ];

	public static short Serialize(ExitGames.Client.Photon.StreamBuffer outStream, object customobject)
	{
		PUNMessage_SRV_PASS_BOMB data = ( PUNMessage_SRV_PASS_BOMB )customobject ;
		int offset = 0 ;
		lock( _mem ) {
			byte[] buffer = _mem;
			
			// The layout is the float time, six index and coordinate bytes, the float bomb_timer,
			// the int i_bID, then b_new as 1 or 0: 19 bytes within the 40-byte buffer.
			ExitGames.Client.Photon.Protocol.Serialize( data.time, buffer, ref offset);
			buffer[ offset++ ] = (byte)data.i_from ;
			buffer[ offset++ ] = (byte)data.i_to ;
			buffer[ offset++ ] = (byte)data.x_from ;
			buffer[ offset++ ] = (byte)data.y_from ;
			buffer[ offset++ ] = (byte)data.x_to ;
            buffer[ offset++ ] = (byte)data.y_to ;
            ExitGames.Client.Photon.Protocol.Serialize( data.bomb_timer, buffer, ref offset);
            ExitGames.Client.Photon.Protocol.Serialize( data.i_bID, buffer, ref offset);
            buffer[offset++] = data.b_new ? (byte)1 : (byte)0;

			outStream.Write (buffer, 0, offset);
		}
		return ( short )offset;
	}

	public static object Deserialize(ExitGames.Client.Photon.StreamBuffer inStream, short length)
	{
		PUNMessage_SRV_PASS_BOMB data = new PUNMessage_SRV_PASS_BOMB ();
		
		lock( _mem ) {
			int count = Math.Max( 0, (int)length );
			byte[] buffer = count > _mem.Length ? new byte[ count ] : _mem;
			inStream.Read( buffer, 0, count );
			int offset = 0;
			
			ExitGames.Client.Photon.Protocol.Deserialize( out data.time, buffer, ref offset );
			data.i_from = buffer[ offset++ ] ;
			data.i_to = buffer[ offset++ ] ;
			data.x_from = buffer[ offset++ ] ;
			data.y_from = buffer[ offset++ ] ;
			data.x_to = buffer[ offset++ ] ;
            data.y_to = buffer[ offset++ ] ;
            ExitGames.Client.Photon.Protocol.Deserialize( out data.bomb_timer, buffer, ref offset );
            ExitGames.Client.Photon.Protocol.Deserialize( out data.i_bID, buffer, ref offset );
            // Only a byte of exactly 1 reads as true.
            data.b_new = buffer[ offset++ ] == 1;
        }

        return data;
	}

	[JsonProperty ("c")]
	public float time ;
	[JsonProperty ("f")]
	public int i_from ;
	[JsonProperty ("t")]
	public int i_to ;
	[JsonProperty ("xf")]
	public int x_from ;
	[JsonProperty ("yf")]
	public int y_from ;
	[JsonProperty ("xt")]
	public int x_to ;
	[JsonProperty ("yt")]
	public int y_to ;
	[JsonProperty ("b")]
	public float bomb_timer ;
	[JsonProperty ("bID")]
	public int i_bID ;
	[JsonProperty ("n")]
	public bool b_new ;
}

[Serializable]
public class PUNMessage_SRV_FINISH {
	
	public static readonly byte[] _mem = new byte[ 8 ];

	public static short Serialize(ExitGames.Client.Photon.StreamBuffer outStream, object customobject)
	{
		PUNMessage_SRV_FINISH data = ( PUNMessage_SRV_FINISH )customobject ;
		int offset = 0 ;
		int index = 0 ;
		// The layout is a player index byte, the float time and a win flag, 6 bytes in the 8-byte
		// buffer. An ID the controller does not know is sent as index 0.
		if (GameController.Instance.gc_multiplayer.HasPlayerByID(data.ID)) {
			index = GameController.Instance.gc_multiplayer.GetPlayerByID(data.ID).i_index;
		}
		lock( _mem ) {
			byte[] buffer = _mem;
			
			buffer[ offset++ ] = (byte)index ;
			ExitGames.Client.Photon.Protocol.Serialize( data.f_time, buffer, ref offset );
			buffer[ offset++ ] = data.b_win ? (byte)1 : (byte)0 ;
			
			outStream.Write (buffer, 0, offset);
		}
		return ( short )offset;
	}

	public static object Deserialize(ExitGames.Client.Photon.StreamBuffer inStream, short length)
	{
		PUNMessage_SRV_FINISH data = new PUNMessage_SRV_FINISH ();
		
		lock( _mem ) {
			int count = Math.Max( 0, (int)length );
			byte[] buffer = count > _mem.Length ? new byte[ count ] : _mem;
			inStream.Read( buffer, 0, count );
			int offset = 0;
			
			// The index is mapped back to an ID with GetID, the reverse of the GetPlayerByID
			// lookup used when sending.
			data.ID = GameController.Instance.gc_multiplayer.GetID ( buffer[ offset++ ] );
			ExitGames.Client.Photon.Protocol.Deserialize( out data.f_time, buffer, ref offset );
			data.b_win = buffer[ offset++ ] == 1 ;
		}
		
		return data;
	}

	public string ID ;
	public bool b_win ;
	public float f_time ;
}
