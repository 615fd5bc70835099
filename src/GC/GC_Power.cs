/*
 * Implements the board powers (rewind, single removal, Remove2's clearing of all low-level tiles,
 * upgrade, shuffle, stone removal, swap) and a helper that builds the reward list offered on
 * continue. Each power first checks a b_can* predicate, which combines affordability with a
 * condition read from m_gc.gc_tileMap.self_tileMap. Immediate powers then fire events, charge
 * coins, change the board through m_gc and record a ghost-writer entry. Powers that need a target
 * only open a selection through GameController.OnOpenSelection and set b_openedSelection; charging
 * and the board change happen later in FinishSelection or FinishSelection2. Prices double with
 * each paid use and are cached per counter value, while perk flags in PlayerData.Instance grant a
 * few uses that cost nothing.
 */
using Ixnonia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GC
{
    /// <summary>
    /// Usage counters and cached costs live on this instance. Init resets the counters but not the
    /// cost cache, which recomputes by itself once a counter no longer matches its cached count.
    /// </summary>
    [System.Serializable]
    public class GC_Power : _Abs
    {
        /// <summary>
        /// Passed to OnUsedPower, OnUsedPowerPaid and GameController.OnOpenSelection, and branched
        /// on by FinishSelection and FinishSelection2 to decide what to apply.
        /// </summary>
        public enum Type
        {
            Rewind, Remove, Remove2, Upgrade, Shuffle, Remove_Stone, Swap
        }

        /// <summary>
        /// Raised on every use of a power, free or paid, before the board changes; the
        /// selection-opening methods do not raise it, only the steps that apply the power.
        /// </summary>
        public static System.Action<GC_Power.Type> OnUsedPower;
        /// <summary>
        /// Raised only when _b_isFree is false, through Ixnonia.Utils.Callback; a use covered by a
        /// free-use perk still raises it, since the perk is only considered during charging.
        /// Remove_Stone and Swap never raise it.
        /// </summary>
        public static System.Action<GC_Power.Type> OnUsedPowerPaid;

        //Power consumtion of the player
        public int i_used_rewind;
        /// <summary>
        /// Paid-use counters; each is the exponent in the matching Cost_* formula, so every charged
        /// use doubles the next price of that power. They grow only when coins were actually
        /// deducted.
        /// </summary>
        public int i_used_remove;
        public int i_used_remove2;
        public int i_used_upgrade;
        public int i_used_remove_stone;

        /// <summary>
        /// Perk-use counters, compared against 5 or 2 depending on which PlayerData perk flag is
        /// set; while under the limit a non-free use increments this instead of charging coins.
        /// </summary>
        public int i_used_rewind_free;
        public int i_used_remove_free;
        public int i_used_remove2_free;
        public int i_used_upgrade_free;
        public int i_used_remove_stone_free;

        /// <summary>
        /// True from the moment a selection-based power opens its selection until FinishSelection,
        /// FinishSelection2 or CancelSelection clears it.
        /// </summary>
        public bool b_openedSelection;
        /// <summary>
        /// Refilled by every b_canUpgrade call with the coordinates of empty tiles and of tiles at
        /// the highest level present; its count decides the result.
        /// </summary>
        private List<Vector2> _upgrade_excludes = new List<Vector2>(16);

        //Cost cache
        private int _i_used_remove = -1;
        /// <summary>
        /// Counter values the cached costs were computed for; starting at -1 makes the first Cost_*
        /// call compute instead of returning the unset cost of 0.
        /// </summary>
        private int _i_used_remove2 = -1;
        private int _i_used_rewind = -1;
        private int _i_used_upgrade = -1;
        /// <summary>
        /// Cached prices, valid only while the matching private counter equals the public usage
        /// counter.
        /// </summary>
        public int _i_cost_remove;
        public int _i_cost_remove2;
        public int _i_cost_rewind;
        public int _i_cost_upgrade;

        /// <summary>
        /// Needs at least one entry in m_gc.gc_stack.l_stack; when _b_isFree is true only that
        /// matters, otherwise Afford_Rewind must also pass.
        /// </summary>
        public bool b_canRewind(bool _b_isFree = false)
        {
            return (_b_isFree || Afford_Rewind()) && m_gc.gc_stack.l_stack.Count > 0;
        }
        /// <summary>
        /// Needs affordability (unless free) and at least one building on the map as reported by
        /// HasBuilding.
        /// </summary>
        public bool b_canRemove(bool _b_isFree = false)
        {
            return (_b_isFree || Afford_Remove()) && m_gc.gc_tileMap.self_tileMap.HasBuilding();
        }
        /// <summary>
        /// True only when the board holds both a non-empty tile of level 2 or lower and a non-empty
        /// tile above level 2; for example levels 1 and 4 qualify, while a board of only levels 1
        /// and 2 does not.
        /// </summary>
        public bool b_canRemove2(bool _b_isFree = false)
        {
            bool _b_basic = false, _b_other = false;
            if (_b_isFree || Afford_Remove2())
            {
                // The scan stops as soon as both kinds have been seen; when neither affordability
                // nor _b_isFree holds, the loops are skipped and false is returned.
                for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
                {
                    for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                    {
                        Tile _tile = m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j];
                        // Null grid entries are skipped and count as neither kind.
                        if (_tile == null)
                            continue;
                        if (!_tile.b_empty && _tile.level <= 2)
                            _b_basic = true;
                        else if (!_tile.b_empty)
                            _b_other = true;
                        if (_b_basic && _b_other)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Cost_Remove_Stone returns 0, so the coin test passes whenever i_coins is 0 or more and
        /// the result mostly rests on HasStone.
        /// </summary>
        public bool b_canRemoveStone(bool _b_isFree = false)
        {
            return (_b_isFree || PlayerData.Instance.i_coins >= Cost_Remove_Stone()) && m_gc.gc_tileMap.self_tileMap.HasStone();
        }
        /// <summary>
        /// The max-level pass must finish before the exclusion pass, since each tile is compared
        /// with the final maximum. Example: non-empty levels 1, 3 and 3 give a maximum of 3, so
        /// only the level-1 tile stays out of _upgrade_excludes and the method returns true.
        /// </summary>
        public bool b_canUpgrade(bool _b_isFree = false)
        {
            // Cleared first so the list reflects only this call; when the affordability check
            // fails it stays empty.
            _upgrade_excludes.Clear();
            if (_b_isFree || Afford_Upgrade())
            {
                int _i_max = 0;
                for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
                {
                    for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                    {
                        if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty)
                            _i_max = Mathf.Max(_i_max, m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level);
                    }
                }
                for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
                {
                    for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                    {
                        if (m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty ||
                            m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level >= _i_max)
                        {
                            _upgrade_excludes.Add(new Vector2(_i, _j));
                        }
                    }
                }
                // False only when exactly 16 positions were excluded; any other count returns
                // true.
                if (_upgrade_excludes.Count == 16)
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flat price from GameSettings.Instance.i_cost_shuffle; no perk counter or doubling
        /// applies here.
        /// </summary>
        public bool b_canShuffle(bool _b_isFree = false)
        {
            return _b_isFree || PlayerData.Instance.i_coins >= GameSettings.Instance.i_cost_shuffle;
        }
        /// <summary>
        /// Uses the shuffle price for its coin test and also requires at least two filled tiles
        /// from GetFilledCount.
        /// </summary>
        public bool b_canSwap(bool _b_isFree = false)
        {
            return (_b_isFree || PlayerData.Instance.i_coins >= GameSettings.Instance.i_cost_shuffle) && m_gc.gc_tileMap.self_tileMap.GetFilledCount() >= 2;
        }

        /// <summary>
        /// Resets the paid and free counters of every power and clears the selection flag; the cost
        /// cache and _upgrade_excludes are left as they are.
        /// </summary>
        public override void Init()
        {
            i_used_remove = i_used_remove2 = i_used_rewind = i_used_upgrade = i_used_remove_stone = 0;
            i_used_remove_free = i_used_remove2_free = i_used_rewind_free = i_used_upgrade_free = i_used_remove_stone_free = 0;
            b_openedSelection = false;
        }

        /// <summary>
        /// Events and the sound fire first, then coins are charged at the price for the current
        /// count, and only then does m_gc.Reverse change the board. Example: with no perks, a base
        /// rewind cost of 10 and two earlier paid rewinds, this use charges 2^2 × 10 = 40 and the
        /// next one 80.
        /// </summary>
        public void Rewind(bool _b_isFree = false)
        {
            if (!b_canRewind(_b_isFree))
                return; // not enough coins

            if (OnUsedPower != null)
                OnUsedPower(Type.Rewind);
            if (!_b_isFree)
                Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Rewind);
            AudioSet.playSFX("rewind");

            if (!_b_isFree)
            {
                // The five-use perk is tested before the two-use perk against the same counter;
                // with both flags set, the first branch succeeds until the counter reaches 5,
                // after which the second fails too and coins are charged.
                if (PlayerData.Instance.b_freeItemFiveTimes && i_used_rewind_free < 5)
                    i_used_rewind_free++;
                else if (PlayerData.Instance.b_freeItemTwoTimes && i_used_rewind_free < 2)
                    i_used_rewind_free++;
                else
                {
                    PlayerData.Instance.i_coins -= Cost_Rewind();
                    i_used_rewind++;
                }
            }

            // The ghost-writer sync here is written after the reversal, while the other immediate
            // powers write it before changing the board.
            m_gc.Reverse();

            // Ghost Writer
            if (m_gc.gc_ghostWriter.b_active)
            {
                m_gc.gc_ghostWriter.WriteToSync();
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }

        /// <summary>
        /// Only opens the selection; no coins are charged and no events fire until FinishSelection
        /// receives Type.Remove, which charges Cost_Remove at that time.
        /// </summary>
        public bool Remove(bool _b_isFree = false)
        {
            if (!b_canRemove(_b_isFree))
                return false;

            // Collects the coordinates of empty tiles; FinishSelection returns without effect for
            // an empty target.
            List<Vector2> _selectableTiles = new List<Vector2>();
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty)
                        _selectableTiles.Add(new Vector2(_i, _j));
                }
            }

            // Open Selection
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null)
                GameController.OnOpenSelection(_selectableTiles, Type.Remove);

            return true;
        }
        /// <summary>
        /// Same flow as Remove, but the list passed on holds every tile that is empty or not a
        /// stone, and FinishSelection accepts only stone tiles for Type.Remove_Stone.
        /// </summary>
        public bool RemoveStone(bool _b_isFree = false)
        {
            if (!b_canRemoveStone(_b_isFree))
                return false;

            List<Vector2> _selectableTiles = new List<Vector2>();
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty ||
                        GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level) != TileType.Stone)
                        _selectableTiles.Add(new Vector2(_i, _j));
                }
            }

            // Open Selection
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null)
                GameController.OnOpenSelection(_selectableTiles, Type.Remove_Stone);

            return true;
        }

        /// <summary>
        /// Applied at once without a selection: every non-empty tile of level 2 or lower is removed
        /// in one m_gc.Remove call. The ghost-writer sync is taken before events and charging, so
        /// it reflects the board before removal.
        /// </summary>
        public void Remove2(bool _b_isFree = false)
        {
            if (!b_canRemove2(_b_isFree))
                return; // not enough coins

            // Ghost Writer
            if (m_gc.gc_ghostWriter.b_active)
                m_gc.gc_ghostWriter.WriteToSync();

            if (OnUsedPower != null)
                OnUsedPower(Type.Remove2);
            if (!_b_isFree)
                Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Remove2);
            AudioSet.playSFX("renew");

            // tiles to remove (all basic)
            List<Vector2> _tiles = new List<Vector2>();
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty &&
                        m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level <= 2)
                        _tiles.Add(new Vector2(_i, _j));
                }
            }

            // Charging mirrors Rewind: perk counters first, otherwise Cost_Remove2 at the current
            // count, after which the count grows.
            if (!_b_isFree)
            {
                if (PlayerData.Instance.b_freeItemFiveTimes && i_used_remove2_free < 5)
                    i_used_remove2_free++;
                else if (PlayerData.Instance.b_freeItemTwoTimes && i_used_remove2_free < 2)
                    i_used_remove2_free++;
                else
                {
                    PlayerData.Instance.i_coins -= Cost_Remove2();
                    i_used_remove2++;
                }
            }

            // Because b_canRemove2 passed, _tiles holds at least one position and at least one
            // tile above level 2 remains after removal.
            m_gc.Remove(_tiles);

            // Ghost Writer
            if (m_gc.gc_ghostWriter.b_active)
            {
                // The rn event carries no coordinates; the removed set is not stored in the event
                // itself.
                m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent()
                {
                    rn = new GhostEvent._rn()
                });
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }

        /// <summary>
        /// Recomputes the maximum level, then opens the selection with the empty and maximum-level
        /// positions; FinishSelection charges and upgrades later.
        /// </summary>
        public bool Upgrade(bool _b_isFree = false)
        {
            if (!b_canUpgrade(_b_isFree))
                return false; // not enough coins

            int _i_max = 0;
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty)
                        _i_max = Mathf.Max(_i_max, m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level);
                }
            }

            // Random tiles are not selectable
            List<Vector2> _random_tiles = new List<Vector2>();
            // Same rule as b_canUpgrade: a tile joins this list if it is empty or already at the
            // highest level present.
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty ||
                        m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].level >= _i_max)
                    {
                        _random_tiles.Add(new Vector2(_i, _j));
                    }
                }
            }

            // Open Selection
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null)
                GameController.OnOpenSelection(_random_tiles, Type.Upgrade);

            return true;
        }

        /// <summary>
        /// Takes a full map snapshot before and after m_gc.Shuffle so the ghost event can hold both
        /// layouts; _from stays null when the ghost writer is inactive and is then not read.
        /// </summary>
        public void Shuffle(bool _b_isFree = false)
        {
            if (!b_canShuffle(_b_isFree))
                return; // not enough coins

            // Ghost Writer
            GhostSync _from = null;
            if (m_gc.gc_ghostWriter.b_active)
            {
                m_gc.gc_ghostWriter.WriteToSync();
                _from = new GhostSync();
                // ToData fills the lvls, ids and bids arrays of the snapshot through ref
                // parameters.
                m_gc.gc_tileMap.self_tileMap.ToData(ref _from.lvls, ref _from.ids, ref _from.bids);
            }

            if (OnUsedPower != null)
                OnUsedPower(Type.Shuffle);
            // Every non-free shuffle is charged the flat price; there are no perk counters for it.
            if (!_b_isFree)
            {
                Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Shuffle);
                PlayerData.Instance.i_coins -= GameSettings.Instance.i_cost_shuffle;
            }

            m_gc.Shuffle();

            // Ghost Writer
            if (m_gc.gc_ghostWriter.b_active)
            {
                GhostSync _to = new GhostSync();
                m_gc.gc_tileMap.self_tileMap.ToData(ref _to.lvls, ref _to.ids, ref _to.bids);
                m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent()
                {
                    sf = new GhostEvent._sf()
                    {
                        f = _from,
                        t = _to
                    }
                });
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }
        /// <summary>
        /// Opens the swap selection with the coordinates of empty tiles and returns true; the
        /// exchange itself happens in FinishSelection2.
        /// </summary>
        public bool Swap(bool _b_isFree)
        {
            List<Vector2> _selectableTiles = new List<Vector2>();
            for (int _i = 0; _i < m_gc.gc_tileMap.self_tileMap.size_x; _i++)
            {
                for (int _j = 0; _j < m_gc.gc_tileMap.self_tileMap.size_y; _j++)
                {
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[_i][_j].b_empty)
                        _selectableTiles.Add(new Vector2(_i, _j));
                }
            }

            // Open Selection
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null)
                GameController.OnOpenSelection(_selectableTiles, Type.Swap);

            return true;
        }

        /// <summary>
        /// Called with the chosen cell once a selection closes; x and y index ll_tiles directly, so
        /// they must lie within size_x and size_y. The flag is cleared before any validation, so a
        /// rejected target still closes the selection, and types other than the three handled here
        /// only close it.
        /// </summary>
        public void FinishSelection(int x, int y, Type _type, bool _b_isFree = false)
        {
            b_openedSelection = false;

            // Remove
            if (_type == Type.Remove)
            {
                // Only a non-empty tile whose level maps to TileType.Basic through
                // GameUtils.GetTileType is removed; otherwise nothing is charged.
                if (m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].b_empty ||
                    GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].level) != TileType.Basic)
                    return;

                // Charging happens before the ghost sync and events, using the price for the
                // current paid count.
                if (!_b_isFree)
                {
                    if (PlayerData.Instance.b_freeItemFiveTimes && i_used_remove_free < 5)
                        i_used_remove_free++;
                    else if (PlayerData.Instance.b_freeItemTwoTimes && i_used_remove_free < 2)
                        i_used_remove_free++;
                    else
                    {
                        PlayerData.Instance.i_coins -= Cost_Remove();
                        i_used_remove++;
                    }
                }

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                    m_gc.gc_ghostWriter.WriteToSync();

                if (OnUsedPower != null)
                    OnUsedPower(Type.Remove);

                if (!_b_isFree)
                    Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Remove);

                // Removes the single cell; the rm event then records its x and y.
                m_gc.Remove(new List<Vector2>() { new Vector2(x, y) });

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent()
                    {
                        rm = new GhostEvent._rm()
                        {
                            x = x,
                            y = y
                        }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }

                AudioSet.playSFX("remove");
            }
            // Upgrade
            else if (_type == Type.Upgrade)
            {
                // Charges in the perk-then-Cost_Upgrade order shared by the other powers, then
                // upgrades the chosen cell through m_gc.Upgrade with a third argument of 0.
                if (!_b_isFree)
                {
                    if (PlayerData.Instance.b_freeItemFiveTimes && i_used_upgrade_free < 5)
                        i_used_upgrade_free++;
                    else if (PlayerData.Instance.b_freeItemTwoTimes && i_used_upgrade_free < 2)
                        i_used_upgrade_free++;
                    else
                    {
                        PlayerData.Instance.i_coins -= Cost_Upgrade();
                        i_used_upgrade++;
                    }
                }

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                    m_gc.gc_ghostWriter.WriteToSync();

                if (OnUsedPower != null)
                    OnUsedPower(Type.Upgrade);

                if (!_b_isFree)
                    Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Upgrade);

                m_gc.Upgrade(x, y, 0);

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent()
                    {
                        ug = new GhostEvent._ug()
                        {
                            x = x,
                            y = y
                        }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }

                AudioSet.playSFX("upgrade");
            }
            else if (_type == Type.Remove_Stone)
            {
                // Only a non-empty stone tile is accepted; this branch charges nothing and does
                // not raise OnUsedPowerPaid, matching Cost_Remove_Stone returning 0.
                if (m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].b_empty ||
                    GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].level) != TileType.Stone)
                    return;

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                    m_gc.gc_ghostWriter.WriteToSync();

                if (OnUsedPower != null)
                    OnUsedPower(Type.Remove_Stone);

                m_gc.Remove(new List<Vector2>() { new Vector2(x, y) });

                // Ghost Writer
                if (m_gc.gc_ghostWriter.b_active)
                {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent()
                    {
                        rs = new GhostEvent._rs()
                        {
                            x = x,
                            y = y
                        }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }

                AudioSet.playSFX("remove");
            }
        }
        /// <summary>
        /// Only Type.Swap does anything: it raises OnUsedPower and exchanges a and b through
        /// m_gc.Swap, with no coin change.
        /// </summary>
        public void FinishSelection2(Vector2 a, Vector2 b, Type _type, bool _b_isFree = false)
        {
            b_openedSelection = false;
            if (_type == Type.Swap)
            {
                if (OnUsedPower != null)
                    OnUsedPower(Type.Swap);

                m_gc.Swap(a, b);
                AudioSet.playSFX("remove");
            }
        }

        /// <summary>
        /// Closes the selection; since opening a selection charges nothing, cancelling leaves coins
        /// and counters untouched.
        /// </summary>
        public void CancelSelection()
        {
            b_openedSelection = false;
        }

        /// <summary>
        /// Returns the cached price when the paid count is unchanged; otherwise recomputes base ×
        /// 2^count. Example: a base of 5 and 3 paid removes give 2^3 × 5 = 40.
        /// </summary>
        public int Cost_Remove()
        {
            if (_i_used_remove == i_used_remove)
                return _i_cost_remove;
            _i_used_remove = i_used_remove;
            // Mathf.Pow returns a float, which is cast to int before the multiplication by the
            // base price.
            _i_cost_remove = (int)Mathf.Pow(2, i_used_remove) * GameSettings.Instance.i_cost_remove;
            return _i_cost_remove;
        }
        /// <summary>
        /// Same caching and doubling over i_used_remove2 and the Remove2 base price.
        /// </summary>
        public int Cost_Remove2()
        {
            if (_i_used_remove2 == i_used_remove2)
                return _i_cost_remove2;
            _i_used_remove2 = i_used_remove2;
            _i_cost_remove2 = (int)Mathf.Pow(2, i_used_remove2) * GameSettings.Instance.i_cost_remove2;
            return _i_cost_remove2;
        }
        /// <summary>
        /// Same scheme for rewinds; Afford_Rewind and Rewind both read it, so the check and the
        /// charge see the same price.
        /// </summary>
        public int Cost_Rewind()
        {
            if (_i_used_rewind == i_used_rewind)
                return _i_cost_rewind;
            _i_used_rewind = i_used_rewind;
            _i_cost_rewind = (int)Mathf.Pow(2, i_used_rewind) * GameSettings.Instance.i_cost_rewind;
            return _i_cost_rewind;
        }
        /// <summary>
        /// Same scheme for upgrades, read by Afford_Upgrade and by FinishSelection when charging.
        /// </summary>
        public int Cost_Upgrade()
        {
            if (_i_used_upgrade == i_used_upgrade)
                return _i_cost_upgrade;
            _i_used_upgrade = i_used_upgrade;
            _i_cost_upgrade = (int)Mathf.Pow(2, i_used_upgrade) * GameSettings.Instance.i_cost_upgrade;
            return _i_cost_upgrade;
        }
        public int Cost_Remove_Stone()
        {
            return 0;
        }

        /// <summary>
        /// Follows the charging order: an unused perk use counts as affordable regardless of coins,
        /// otherwise the balance must cover Cost_Remove. Example: with the two-use perk and 2 perk
        /// uses spent, 15 coins against a price of 20 is not enough.
        /// </summary>
        public bool Afford_Remove()
        {
            return  (PlayerData.Instance.b_freeItemFiveTimes && i_used_remove_free < 5) ||
                    (PlayerData.Instance.b_freeItemTwoTimes && i_used_remove_free < 2) ||
                    PlayerData.Instance.i_coins >= Cost_Remove();
        }
        /// <summary>
        /// Same test for Remove2, against its own perk counter and Cost_Remove2.
        /// </summary>
        public bool Afford_Remove2()
        {
            return  (PlayerData.Instance.b_freeItemFiveTimes && i_used_remove2_free < 5) ||
                    (PlayerData.Instance.b_freeItemTwoTimes && i_used_remove2_free < 2) ||
                    PlayerData.Instance.i_coins >= Cost_Remove2();
        }
        /// <summary>
        /// Same test for Rewind, against its own perk counter and Cost_Rewind.
        /// </summary>
        public bool Afford_Rewind()
        {
            return  (PlayerData.Instance.b_freeItemFiveTimes && i_used_rewind_free < 5) ||
                    (PlayerData.Instance.b_freeItemTwoTimes && i_used_rewind_free < 2) ||
                    PlayerData.Instance.i_coins >= Cost_Rewind();
        }
        /// <summary>
        /// Same test for Upgrade, against its own perk counter and Cost_Upgrade.
        /// </summary>
        public bool Afford_Upgrade()
        {
            return  (PlayerData.Instance.b_freeItemFiveTimes && i_used_upgrade_free < 5) ||
                    (PlayerData.Instance.b_freeItemTwoTimes && i_used_upgrade_free < 2) ||
                    PlayerData.Instance.i_coins >= Cost_Upgrade();
        }
    }

    /// <summary>
    /// Chooses the reward a continue offers, using GC_Power's checks with _b_isFree set so coins do
    /// not matter; b_used is reset by Init.
    /// </summary>
    [System.Serializable]
    public class GC_Continue : _Abs
    {
        public bool b_used;

        public override void Init()
        {
            b_used = false;
        }

        /// <summary>
        /// Appends candidates to the caller's lists: Shuffle always, then Remove, Renew, Rewind and
        /// Upgrade only where the matching b_can* check passes for free. Each Add to _types is
        /// paired with one to _chances, keeping the lists parallel. The b_canUpgrade call here also
        /// refills GC_Power's _upgrade_excludes.
        /// </summary>
        public int Continue(List<UFOReward> _types, List<float> _chances)
        {
            // shuffle
            _types.Add(UFOReward.Shuffle);
            // Shuffle is always listed, but its chance is 0 when GameSettings reports a free
            // continue and 0.2 otherwise.
            if (GameSettings.Instance.FreeContinue())
                _chances.Add(0f);
            else
                _chances.Add(0.2f);

            // other powerups
            if (m_gc.gc_power.b_canRemove(true))
            {
                _types.Add(UFOReward.Remove);
                _chances.Add(0.2f);
            }
            if (m_gc.gc_power.b_canRemove2(true))
            {
                _types.Add(UFOReward.Renew);
                _chances.Add(0.2f);
            }
            if (m_gc.gc_power.b_canRewind(true))
            {
                _types.Add(UFOReward.Rewind);
                _chances.Add(0.2f);
            }
            if (m_gc.gc_power.b_canUpgrade(true))
            {
                _types.Add(UFOReward.Upgrade);
                _chances.Add(0.2f);
            }

            // IndexOf maps the item returned by PickFromList back to its position in _types,
            // giving -1 if it is absent; items the caller already had come first, and IndexOf
            // returns the first match.
            int _result = _types.IndexOf(Ixnonia.Utils.PickFromList(_chances, _types));
            // reset chances
            for (int i = 0; i < _chances.Count; i++)
                _chances[i] = .2f;

            // Before returning, every chance in the list, including any the caller supplied, has
            // been set to 0.2, so a zero shuffle chance does not persist; the appended entries
            // stay in both lists.
            return _result;
        }
    }
}
