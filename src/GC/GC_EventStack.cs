/*
 * Keeps a short undo history of board events and reverts them on a tile map. Add appends an
 * EventStack and drops the oldest once five are held. Reverse pops the newest stacks and undoes
 * each one through the tile-map controller reached via m_gc. It works either on the live board and
 * its instance dictionary or on a map and dictionary the caller passes in. Each stack groups
 * optional sections (create, move, remove, upgrade, shuffle, swap), and undoing walks them in a
 * fixed order, each list from its last entry to its first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC
{    
    [Serializable]
    public class GC_EventStack : _Abs
    {
        public bool b_autoReverse;

        /// <summary>
        /// Oldest entry sits at index 0 and the newest at the end; Add keeps at most five.
        /// </summary>
        public List<EventStack> l_stack = new List<EventStack>();

        public GC_EventStack()
        {
        }

        /// <summary>
        /// Undoes one stack on the live board held by the tile-map controller.
        /// </summary>
        public void Reverse(EventStack _stack)
        {
            Reverse(m_gc.gc_tileMap.self_tileMap, m_gc.gc_tileMap.d_self_tileInstances, _stack);
        }

        public void Reverse(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, EventStack _stack)
        {
            // Tiles spawned by the event are removed first, by ID, before the moves that came
            // before them are undone.
            if (_stack.cre != null)
            {
                for (int i = _stack.cre.l_creates.Count - 1; i >= 0; i--)
                {
                    m_gc.gc_tileMap.RemoveTileInstance(_tileMap, _d_tileInstances, _stack.cre.l_creates[i].ID);
                }
            }
            if (_stack.mov != null && _stack.mov.b_inited)
            {
                // A rotation is undone by rotating with the stored direction flag, and the method
                // returns here, so no later section of this stack is processed.
                if(_stack.mov.b_rotate)
                {
                    m_gc.gc_tileMap.RotateTiles(_stack.mov.b_rotateClockwise);
                    return;
                }
                else
                {
                    // Tiles created during the move are removed before moved tiles are put back,
                    // which frees their cells.
                    for (int i = _stack.mov.l_creates.Count - 1; i >= 0; i--)
                    {
                        m_gc.gc_tileMap.RemoveTileInstance(_tileMap, _d_tileInstances, _stack.mov.l_creates[i].ID);
                    }
                    for (int i = _stack.mov.l_moves.Count - 1; i >= 0; i--)
                    {
                        MoveEventInfo _info = _stack.mov.l_moves[i];
                        // A merge is split back: the merged tile with ID is removed, and two tiles
                        // one level lower are re-added, ID at the source cell and toID at the
                        // target cell. For example, a merge recorded with toLevel 4 comes back as
                        // two level-3 tiles.
                        if (_info.b_merged)
                        {
                            m_gc.gc_tileMap.RemoveTileInstance(_tileMap, _d_tileInstances, _info.ID);
                            m_gc.gc_tileMap.AddTileInstance(_tileMap, _d_tileInstances, new Vector2(_info.fromX, _info.fromY), _info.toLevel - 1, _info.ID, -1);
                            m_gc.gc_tileMap.AddTileInstance(_tileMap, _d_tileInstances, new Vector2(_info.toX, _info.toY), _info.toLevel - 1, _info.toID, -1);
                        }
                        else
                        {
                            // A plain move looks the tile up by ID and sends it back to its source
                            // cell, so the ID must still be in the dictionary.
                            Tile _t = _d_tileInstances[_info.ID];
                            m_gc.gc_tileMap.ChangeTileInstance(_tileMap, _d_tileInstances, _t, _info.fromX, _info.fromY);
                        }
                    }
                }
            }
            if (_stack.rmv != null)
            {
                for (int i = _stack.rmv.l_removes.Count - 1; i >= 0; i--)
                {
                    RemoveEventInfo _info = _stack.rmv.l_removes[i];
                    // Removed tiles come back at their old cell and level with their old IDs.
                    m_gc.gc_tileMap.AddTileInstance(_tileMap, _d_tileInstances, new Vector2(_info.x, _info.y), _info.level, _info.ID, -1);
                }
            }
            if (_stack.upg != null)
            {
                for (int i = _stack.upg.l_upgrades.Count - 1; i >= 0; i--)
                {
                    UpgradeEventInfo _info = _stack.upg.l_upgrades[i];
                    Tile _t = _tileMap.ll_tiles[_info.x][_info.y];
                    // An upgrade is undone in place by lowering the level of the tile at the
                    // recorded cell by one.
                    _t.level--;
                }
            }
            if (_stack.shf != null)
            {
                // A shuffle is undone by swapping each recorded pair back, newest first. When
                // there is no pair list, the board is restored from the stored snapshot of levels
                // and ids instead.
                if (_stack.shf.l_moves != null)
                {
                    for (int i = _stack.shf.l_moves.Count - 1; i >= 0; i--)
                    {
                        MoveEventInfo _info = _stack.shf.l_moves[i];
                        Tile _oldT = _tileMap.ll_tiles[_info.fromX][_info.fromY];
                        Tile _newT = _tileMap.ll_tiles[_info.toX][_info.toY];
                        m_gc.gc_tileMap.SwapTileInstance(_tileMap, _d_tileInstances, _oldT, _newT);
                    }
                }
                else if(_stack.shf.sync_from != null)
                {
                    _tileMap.Sync(_stack.shf.sync_from.lvls, _stack.shf.sync_from.ids, _stack.shf.sync_from.bids, _d_tileInstances);
                }
            }
            if (_stack.swp != null && _stack.swp.l_swaps != null)
            {
                for (int i = _stack.swp.l_swaps.Count - 1; i >= 0; i--)
                {
                    MoveEventInfo _info = _stack.swp.l_swaps[i];
                    Tile _oldT = _tileMap.ll_tiles[_info.fromX][_info.fromY];
                    Tile _newT = _tileMap.ll_tiles[_info.toX][_info.toY];
                    m_gc.gc_tileMap.SwapTileInstance(_tileMap, _d_tileInstances, _oldT, _newT);
                }
            }
        }

        public List<EventStack> Reverse(int _i = 1)
        {
            return Reverse(m_gc.gc_tileMap.self_tileMap, m_gc.gc_tileMap.d_self_tileInstances, l_stack, _i);
        }

        public List<EventStack> Reverse(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstance, List<EventStack> _stacks, int _i = 1)
        {
            List<EventStack> _l_stacks = new List<EventStack>();
            // Walks from the newest stack down to index Count - _i. For example, with five stacks
            // and _i = 2, indices 4 and then 3 are undone and returned in that order, and
            // RemoveRange(3, 2) drops them.
            for(int i = _stacks.Count - 1; i >= _stacks.Count - _i; i--)
            {
                Reverse(_tileMap, _d_tileInstance, _stacks[i]);
                _l_stacks.Add(_stacks[i]);
            }
            _stacks.RemoveRange(_stacks.Count - _i, _i);
            return _l_stacks;
        }

        public void Add(EventStack _stack)
        {
            Add(l_stack, _stack);
        }
        public void Add(List<EventStack> _stacks, EventStack _stack)
        {
            // Caps the history at five by removing the oldest entry before the new one is
            // appended.
            if (_stacks.Count >= 5)
            {
                _stacks.RemoveAt(0);
            }
            _stacks.Add(_stack);
        }

        public override void Init()
        {
            l_stack.Clear();
        }
    }
}
