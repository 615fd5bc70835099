/*
 * Holds the records of one board move. MoveArg keeps six reusable lists, preallocated for 16
 * items, which Init empties and returns for chaining. MoveEvent is either a directional move or a
 * rotation, selected by b_rotate, plus the moves, moved columns and rows, created tiles, level
 * changes and removals. Its constructor and both Init methods store the given list references
 * without copying them, so clearing a MoveArg whose lists an event holds also empties that event's
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

using Random=System.Random;

[System.Serializable]
public class MoveArg
{
	public List<MoveEventInfo> _moves = new List<MoveEventInfo>(16);
	public List<int> _movedCol = new List<int>(16);
	public List<int> _movedRow = new List<int>(16);
	public List<CreateEventInfo> _creates = new List<CreateEventInfo>(16);
	public List<LevelEventInfo> _levels = new List<LevelEventInfo>(16);
	public List<RemoveEventInfo> _removes = new List<RemoveEventInfo>(16);

	/// <summary>
	/// Returns this instance so callers can clear and pass it in one expression.
	/// </summary>
	public MoveArg Init()
	{
		_moves.Clear();
		_movedCol.Clear();
		_movedRow.Clear();
		_creates.Clear();
		_levels.Clear();
		_removes.Clear();

		return this;
	}
}

[System.Serializable]
public class MoveEvent
{
	public bool b_inited;
	/// <summary>
	/// Only meaningful when b_rotate is false; InitRotate leaves it unchanged.
	/// </summary>
	public MoveDirection direction;

	[Space(20)]
	public List<MoveEventInfo> l_moves;
	public List<int> l_movedCol;
	public List<int> l_movedRow;

	[Space(20)]
    public bool b_new;

	public bool b_rotate;
	public bool b_rotateClockwise;

	[Space(20)]
	public List<CreateEventInfo> l_creates = new List<CreateEventInfo>();
	public List<LevelEventInfo> l_levels = new List<LevelEventInfo>();
	public List<RemoveEventInfo> l_removes = new List<RemoveEventInfo>();

	public MoveEvent(MoveDirection _dir, List<MoveEventInfo> _moves, List<int> _movedCol, List<int> _movedRow, List<CreateEventInfo> _creates, List<LevelEventInfo> _levels, List<RemoveEventInfo> _removes)
	{
		direction = _dir;
		l_moves = _moves;
		l_movedCol = _movedCol;
		l_movedRow = _movedRow;
		l_creates = _creates;
		l_levels = _levels;
		l_removes = _removes;
		b_inited = true;

		b_rotate = false;
	}

	/// <summary>
	/// Allocates only the move lists; the create, level and remove lists come from the field
	/// initialisers.
	/// </summary>
	public MoveEvent()
	{
		l_moves = new List<MoveEventInfo>(16);
		l_movedCol = new List<int>(16);
		l_movedRow = new List<int>(16);
	}

	/// <summary>
	/// Assigns the caller's lists directly, so later changes to them show up in this event.
	/// </summary>
	public MoveEvent Init(MoveDirection _dir, List<MoveEventInfo> _moves, List<int> _movedCol, List<int> _movedRow, List<CreateEventInfo> _creates, List<LevelEventInfo> _levels, List<RemoveEventInfo> _removes)
	{
		direction = _dir;
		l_moves = _moves;
		l_movedCol = _movedCol;
		l_movedRow = _movedRow;
		l_creates = _creates;
		l_levels = _levels;
		l_removes = _removes;
		b_inited = true;

		b_new = false;

		b_rotate = false;

		return this;
	}

	/// <summary>
	/// Does not touch direction, which keeps its previous value.
	/// </summary>
	public MoveEvent InitRotate(bool _clockwise, List<MoveEventInfo> _moves, List<int> _movedCol, List<int> _movedRow, List<CreateEventInfo> _creates, List<LevelEventInfo> _levels, List<RemoveEventInfo> _removes)
	{
		b_rotateClockwise = _clockwise;
		b_rotate = true;

		l_moves = _moves;
		l_movedCol = _movedCol;
		l_movedRow = _movedRow;
		l_creates = _creates;
		l_levels = _levels;
		l_removes = _removes;
		b_inited = true;
		b_new = false;

		return this;
	}
}
