/*
 * Tracks timed skill effects for players in a match and applies each skill's effect to boards, AI
 * timers and themes. A local cast goes through UseSkill, which applies the effect, raises the
 * static OnUseSkill event and sends the skill through gc_multiplayer. ReceiveSkill applies the
 * effects of flash and peter, and Update counts their timers down. IsSkillActive, GetActiveSkill
 * and UpdateMergesFlash read the active list to decide who is affected. l_activeSkills and
 * l_activeSkillIDs are parallel lists that must be added to and removed from at matching indexes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace GC
{
    [System.Serializable]
    public class GC_Skill : _Abs
    {
        //ActiveSkill(List<playerID>, Skill)
        public List<ActiveSkill> l_activeSkills = new List<ActiveSkill>();
        /// <summary>
        /// Holds the skill ID of each entry so Contains can rule out a skill before the full list
        /// is scanned. Update removes from it by index, so adding to one list without the other
        /// would corrupt both.
        /// </summary>
        public List<string> l_activeSkillIDs = new List<string>();//optimization
        /// <summary>
        /// Both UseSkill overloads clear and refill this same instance before passing it to
        /// OnUseSkill and SendSkill. A listener that keeps the reference will see it change on the
        /// next cast.
        /// </summary>
        public List<int> _skill_affected_players = new List<int>(); //只做临时使用，不需要每次请求一个

        /// <summary>
        /// Raised by both UseSkill overloads after the effect is applied, with the caster ID, skill
        /// ID, level and the shared affected list.
        /// </summary>
        public static Action<string/*playerID*/, string/*skillID*/, int/*lvl*/, List<int> /*_skill_affected_players*/> OnUseSkill;

        /// <summary>
        /// Clears both parallel lists together so their indexes stay aligned.
        /// </summary>
        public void Reset()
        {
            l_activeSkills.Clear();
            l_activeSkillIDs.Clear();
        }
        public bool CanUseSkill(string _uID, string _ID)
        {
            return true;
        }

        /// <summary>
        /// Only flash and peter are applied locally, through ReceiveSkill. Catwoman, joker and any
        /// other ID change no state here but are still announced and sent.
        /// </summary>
        public void UseSkill(string _uID, string _ID, int _lvl = 1)
        {
            _skill_affected_players.Clear();
            if (_ID == Skill.flash)
            {
                ReceiveSkill(_uID, Skill.flash, _lvl, _skill_affected_players);
            }
            else if (_ID == Skill.catwoman || _ID == Skill.joker)
            {
            }
            else if (_ID == Skill.peter)
            {
                ReceiveSkill(_uID, Skill.peter, _lvl, _skill_affected_players);
            }

            // The event and SendSkill run for every skill ID, including those with no local
            // effect.
            if (OnUseSkill != null)
            {
                OnUseSkill(_uID, _ID, _lvl, _skill_affected_players);
            }

            m_gc.gc_multiplayer.SendSkill(_uID, _ID, _lvl, _skill_affected_players);
        }

        /// <summary>
        /// A caster not known to gc_multiplayer stops the method before anything is cleared, raised
        /// or sent.
        /// </summary>
        public void UseSkill(string _uID, string _ID, MoveArg _mvArg, int _lvl = 1)
        {
            if (!m_gc.gc_multiplayer.HasPlayerByID(_uID))
                return;
            _skill_affected_players.Clear();
            if (_ID == Skill.wolverine)
            {
                List<Vector2> stones = new List<Vector2>();
                List<int> _stoneLevels = new List<int>();
                List<int> _stoneBelongs = new List<int>();
                int _maxRemoveCount;
                // The level caps how many stones are taken. Level 2 removes at most the first two
                // stones met in column-major scan order.
                _maxRemoveCount = _lvl;

                RemoveWolvPattern(m_gc.gc_tileMap.TileMapOf(_uID), m_gc.gc_tileMap.TileInstanceOf(_uID), _mvArg, stones, _stoneLevels, _stoneBelongs, _maxRemoveCount,
                    m_gc.gc_multiplayer.GetPlayerByID(_uID).i_index);
                // Each removed stone is passed on through gc_surv with its position, negated level
                // and the caster's index as owner.
                for (int i = 0; i < stones.Count; ++i)
                {
                    m_gc.gc_surv.PassStone(_uID, (int)stones[i].x, (int)stones[i].y, _stoneLevels[i], _stoneBelongs[i]);
                }
                // Adds the single marker value 1 when at least one stone was taken, so listeners
                // can tell a stone was passed.
                if (stones.Count > 0)
                    _skill_affected_players.Add(1);
            }


            if (OnUseSkill != null)
            {
                OnUseSkill(_uID, _ID, _lvl, _skill_affected_players);
            }

            m_gc.gc_multiplayer.SendSkill(_uID, _ID, _lvl, _skill_affected_players);
        }

        public void ReceiveSkill(string _uID, string _ID, int _lvl, List<int> l_players)
        {
            if (_ID == Skill.flash)
            {
                // The effect lasts the level plus two seconds, so level 1 gives 3 seconds.
                float _timer = _lvl + 2.0f;
                List<string> l_playerIDs = m_gc.gc_multiplayer.l_players.ConvertAll(__x => __x.s_uID);
                // Flash affects every player except the caster, and each of those players has its
                // AI timer reset.
                l_playerIDs.Remove(_uID);
                ActiveSkill activeSkill = new ActiveSkill {
                    l_IDs = l_playerIDs,
                    skill = new Skill { ID = _ID, lvl = _lvl },
                    timer = _timer
                };
                l_activeSkills.Add(activeSkill);
                l_activeSkillIDs.Add(_ID);
                for (int i = 0, i_cnt = l_playerIDs.Count; i < i_cnt; ++i)
                {
                    m_gc.gc_ai.ResetTimer(l_playerIDs[i], false);
                }

                // A second entry, flash_self, marks the caster for the same duration.
                // UpdateMergesFlash looks for this entry.
                ActiveSkill activeSkillSelf = new ActiveSkill {
                    l_IDs = new List<string> { _uID },
                    skill = new Skill { ID = Skill.flash_self },
                    timer = _timer
                };
                l_activeSkills.Add(activeSkillSelf);
                l_activeSkillIDs.Add(Skill.flash_self);
            }
            else if (_ID == Skill.peter)
            {
                PlayerState fromPlayer = m_gc.gc_multiplayer.GetPlayerByID(_uID);
                // Peter swaps theme and board with the next player chosen by gc_surv.
                PlayerState toPlayer = m_gc.gc_surv.GetNextPlayer(fromPlayer);
                string temp_theme = toPlayer.s_theme;
                string from_theme = fromPlayer.s_theme;
                fromPlayer.s_theme = temp_theme;
                toPlayer.s_theme = from_theme;
                GhostSync sysToPlayer = new GhostSync();

                // Both boards are copied to data before either is synced. Syncing one first would
                // overwrite the board the other needs to copy.
                m_gc.gc_tileMap.TileMapOf(toPlayer.s_uID).ToData(ref sysToPlayer.lvls, ref sysToPlayer.ids, ref sysToPlayer.bids);
                GhostSync sysFromPlayer = new GhostSync();
                m_gc.gc_tileMap.TileMapOf(fromPlayer.s_uID).ToData(ref sysFromPlayer.lvls, ref sysFromPlayer.ids, ref sysFromPlayer.bids);
                m_gc.gc_tileMap.TileMapOf(fromPlayer.s_uID).Sync(sysToPlayer.lvls, sysToPlayer.ids, sysToPlayer.bids, m_gc.gc_tileMap.TileInstanceOf(fromPlayer.s_uID));
                m_gc.gc_tileMap.TileMapOf(toPlayer.s_uID).Sync(sysFromPlayer.lvls, sysFromPlayer.ids, sysFromPlayer.bids, m_gc.gc_tileMap.TileInstanceOf(toPlayer.s_uID));
                // After the swap, each player involved gets a 2-second delay. The local player's
                // tile-map timer is set to 2, while an AI's think timer is increased by 2 seconds.
                if (fromPlayer == m_gc.gc_multiplayer.selfPlayer)
                    m_gc.gc_tileMap.f_timer = 2f;
                else
                    m_gc.gc_ai.d_thinkTimer[fromPlayer.s_uID].timer += 2f;
                if (toPlayer == m_gc.gc_multiplayer.selfPlayer)
                    m_gc.gc_tileMap.f_timer = 2f;
                else
                    m_gc.gc_ai.d_thinkTimer[toPlayer.s_uID].timer += 2f;
            }
        }

        /// <summary>
        /// Checks the skill against the local player's ID.
        /// </summary>
        public bool IsSkillActive(string _ID)
        {
            return IsSkillActive(m_gc.gc_multiplayer.s_selfID, _ID);
        }

        /// <summary>
        /// Returns the first active entry with this skill ID that affects the local player, or null
        /// when none does.
        /// </summary>
        public ActiveSkill GetActiveSkill(string _ID)
        {
            if (l_activeSkillIDs.Contains(_ID))
            {
                for (int i = 0, i_cnt = l_activeSkills.Count; i < i_cnt; ++i)
                {
                    if (l_activeSkills[i].skill.ID == _ID && l_activeSkills[i].l_IDs.Contains(m_gc.gc_multiplayer.s_selfID))
                    {
                        return l_activeSkills[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The ID list is a quick first check, and the loop then confirms that the player is among
        /// the entry's targets.
        /// </summary>
        public bool IsSkillActive(string _uID, string _ID)
        {
            if (l_activeSkillIDs.Contains(_ID))
            {
                for (int i = 0, i_cnt = l_activeSkills.Count; i < i_cnt; ++i)
                {
                    if (l_activeSkills[i].skill.ID == _ID && l_activeSkills[i].l_IDs.Contains(_uID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks tiles for removal in two ways. Any non-empty tile of level 1 or 2 is marked unless
        /// this move just created it at that cell. Stone tiles are marked only up to
        /// _maxRemoveCount. Stones are also recorded with their position, negated level and owner.
        /// The removals run as RemoveType.Skill, and their event info is appended to
        /// _mvArg._removes.
        /// </summary>
        public void RemoveWolvPattern(TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, MoveArg _mvArg, List<Vector2> _stones, List<int> _stoneLevels, List<int> _stoneBelong, int _maxRemoveCount, int _belongID)
        {
            int i_removeCount = 0;
            List<Vector2> l_removeTiles = new List<Vector2>();
            for (int x = 0; x < _tileMap.size_x; ++x)
            {
                for (int y = 0; y < _tileMap.size_y; ++y)
                {
                    // This branch is checked first, so a tile that fits both conditions is removed
                    // here and does not count toward the stone limit.
                    if (!_tileMap.ll_tiles[x][y].b_empty && _tileMap.ll_tiles[x][y].level <= 2 && _tileMap.ll_tiles[x][y].level > 0
                        && _mvArg._creates.Find(__x => __x.x == x && __x.y == y) == null)
                    {
                        l_removeTiles.Add(new Vector2(x, y));
                    }
                    else if (!_tileMap.ll_tiles[x][y].b_empty && GameUtils.GetTileType(_tileMap.ll_tiles[x][y].level) == TileType.Stone
                        && i_removeCount < _maxRemoveCount)
                    {
                        i_removeCount++;
                        l_removeTiles.Add(new Vector2(x, y));
                        _stones.Add(new Vector2(x, y));
                        _stoneLevels.Add(-_tileMap.ll_tiles[x][y].level);
                        _stoneBelong.Add(_belongID);
                    }
                }
            }
            List<RemoveEventInfo> _removeInfos = new List<RemoveEventInfo>();
            m_gc.gc_tileMap.RemoveTiles(_tileMap, _d_tileInstances, l_removeTiles, _removeInfos, RemoveType.Skill);
            _mvArg._removes.AddRange(_removeInfos);
        }

        public override void Update()
        {
            base.Update();
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // visited yet. Both lists are trimmed at the same index.
            for (int i = l_activeSkills.Count - 1; i >= 0; --i)
            {
                l_activeSkills[i].timer -= Time.deltaTime;
                if (l_activeSkills[i].timer <= 0)
                {
                    l_activeSkills.RemoveAt(i);
                    l_activeSkillIDs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Every other player with flash_self active has all stones on their board weakened by the
        /// number of moves in _mvArg that reached the configured level.
        /// </summary>
        public void UpdateMergesFlash(MoveArg _mvArg, string _playerID)
        {
            for (int i = 0; i < m_gc.gc_multiplayer.l_players.Count; ++i)
            {
                string playerString = m_gc.gc_multiplayer.l_players[i].s_uID;
                if (playerString == _playerID)
                    continue;
                if (!IsSkillActive(playerString, Skill.flash_self))
                    continue;
                int i_reduce = 0;
                for (int k = 0; k < _mvArg._moves.Count; k++)
                {
                    // Counts each move whose target level is at or above the configured threshold,
                    // so three qualifying merges reduce every stone by 3.
                    if (_mvArg._moves[k].toLevel >= DebugSettings.Instance.i_surv_building2stone_reduce_lvl)
                        i_reduce++;
                }
                if (i_reduce > 0)
                {
                    MoveArg mv = new MoveArg();
                    TileMap tileMap = m_gc.gc_tileMap.TileMapOf(playerString);
                    Dictionary<string, Tile> d_tileInstances = m_gc.gc_tileMap.TileInstanceOf(playerString);
                    for (int n = 0; n < tileMap.size_x; n++)
                    {
                        for (int y = 0; y < tileMap.size_y; y++)
                        {
                            Tile tile = tileMap.ll_tiles[n][y];
                            if (!tile.b_empty && GameUtils.GetTileType(tile.level) == TileType.Stone)
                            {
                                // Stones hold negative levels, and this is the strength left after
                                // the reduction. With level -3 and a reduction of 1, the result is
                                // 2, and the stone becomes -2. With level -1 and a reduction of 1,
                                // the result is 0, and the stone is removed.
                                int __i = -tile.level - i_reduce;
                                if (__i <= 0)
                                {
                                    // Each removal is recorded as RemoveType.Normal and its
                                    // instance is dropped. The sound plays only when the board
                                    // belongs to the local player.
                                    mv._removes.Add(m_gc.gc_surv.get_rm_info().Init(tile.ID, tile.x, tile.y, tile.level, RemoveType.Normal));
                                    m_gc.gc_tileMap.RemoveTileInstance(tileMap, d_tileInstances, tile.ID);
                                    if (playerString == m_gc.gc_multiplayer.s_selfID)
                                        AudioSet.playSFX("skill_abr_stone");
                                }
                                else
                                {
                                    int level = tile.level;
                                    tile.level = -__i;
                                    // The old and new levels are recorded so listeners can animate
                                    // the change.
                                    mv._levels.Add(m_gc.gc_surv.get_lvl_info().Init(tile.ID, level, tile.level));
                                }
                            }
                        }
                    }
                    // The local player's board reports through GameController.OnMove and other
                    // boards through GC_Ghost.OnMove. Both get a LEFT event with empty move and
                    // create lists, carrying only the level changes and removals.
                    if (m_gc.gc_multiplayer.IsSelf(playerString))
                    {
                        if (GameController.OnMove != null)
                        {
                            GameController.OnMove(new MoveEvent().Init(MoveDirection.LEFT, new List<MoveEventInfo>(), new List<int>(), new List<int>(), new List<CreateEventInfo>(), mv._levels, mv._removes));
                        }
                    }
                    else
                    {
                        if (GC_Ghost.OnMove != null)
                        {
                            GC_Ghost.OnMove(playerString, new MoveEvent().Init(MoveDirection.LEFT, new List<MoveEventInfo>(), new List<int>(), new List<int>(), new List<CreateEventInfo>(), mv._levels, mv._removes));
                        }
                    }
                }
            }
        }
    }
}
