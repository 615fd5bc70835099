/*
 * Replays other players' boards from timestamped GhostData and packages the local player's state
 * into GhostData to send out. Incoming data either goes into a per-player queue that Update
 * replays once game time reaches each entry's t, or is applied at once through SyncGhostData.
 * ProcessData applies a board snapshot first, then at most one event, pushes an undo entry and
 * raises the static callbacks. On the sending side, WriteToSync and WriteToEvent stage data per
 * player ID, and FinishWrite then merges the staged data into one GhostData and sends it, so the
 * two staging calls must come first. A per-player timer limits how often full snapshots go out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using System.Xml.Serialization;


using UnityEngine.SceneManagement;

namespace GC
{
    // -------------------------------------------------------------
    // --------------------------- Ghost ---------------------------
    // -------------------------------------------------------------
    [Serializable]
    public class GC_Ghost : _Abs
    {
        /// <summary>
        /// Static callbacks, shared by every GC_Ghost instance, that ProcessData raises with the
        /// ghost player's ID after changing that player's board.
        /// </summary>
        public static Action<string, CreateEvent> OnStart;
        public static Action<string>              OnSync;
        public static Action<string>              OnSyncNow;
        public static Action<string, MoveEvent>   OnMove;
        public static Action<string, CreateEvent> OnCreate;
        public static Action<string, RemoveEvent> OnRemove;
        public static Action<string, UpgradeEvent> OnUpgrade;
        public static Action<string, ShuffleEvent> OnShuffle;
        public static Action<string, EventStack> OnReverse;
        public static Action<string, CreateEvent> OnRetry;
        public static Action<string>              OnFinish;
        /// <summary>
        /// Raised after every datum that passes ProcessData's early returns, even when the datum
        /// has no event.
        /// </summary>
        public static Action<string, GhostData>   OnProcessData;


        /// <summary>
        /// Sets the order in which Update visits players; CreateGhostEntry keeps it free of
        /// duplicates.
        /// </summary>
        public List<string> l_IDs = new List<string>();
        public Dictionary<string, GhostPlayer>       d_players   = new Dictionary<string, GhostPlayer>();
        /// <summary>
        /// Per-player timeline. Update replays it in list order and stops at the first entry that
        /// is still in the future, so an entry is processed no earlier than every entry before it.
        /// </summary>
        public Dictionary<string, List<GhostData>>   d_datas     = new Dictionary<string, List<GhostData>>();
        /// <summary>
        /// Index of the next entry in d_datas not yet replayed.
        /// </summary>
        public Dictionary<string, int>               d_dataIndex = new Dictionary<string, int>();

        public GC_Ghost() : base() { /* Empty */ }
        public override void Init()
        {
            l_IDs.Clear();
            d_players.Clear();
            d_datas.Clear();
            d_dataIndex.Clear();
        }

        /// <summary>
        /// Empties every queue and rewinds its index, but keeps players and their boards as they
        /// are.
        /// </summary>
        public void Restart()
        {
            // For now, reset all ghost data indices for mission restarts or level replays
            foreach (KeyValuePair<string, List<GhostData>> p in d_datas)
            {
                p.Value.Clear();
                // A stale index would skip the first entries queued after the restart, because
                // replay starts from this index.
                d_dataIndex[p.Key] = 0;
            }
        }

        // Initial construction after multiplayer /////////////////////////////////////////////////
        public void PreloadGhostData(List<string> _IDs, List<List<GhostData>> _datas)
        {
            // _datas is matched to _IDs by position, so it needs at least as many lists as there
            // are IDs.
            l_IDs = new List<string>(_IDs);
            for (int i=0; i<_IDs.Count; i++)
            {
                CreateGhostEntry(_IDs[i]);
                // Replaces the empty list made by CreateGhostEntry with the given list itself, not
                // a copy; its index stays 0, so the whole timeline replays as game time passes.
                d_datas[_IDs[i]] = _datas[i];
            }
        }

        public bool HasGhostEntry(string _ID) { return  d_players.ContainsKey(_ID); }
        public void CreateGhostEntry(string _ID)
        {
            GhostPlayer player = new GhostPlayer();
            player.s_ID = _ID;
            // Sizes the ghost board from the s_cID of the player that gc_multiplayer returns for
            // this ID.
            m_gc.gc_tileMap.SetSize(player.tileMap, m_gc.gc_multiplayer.GetPlayerByID(_ID).s_cID);

            // Calling this again for an existing ID replaces the player and throws away that
            // player's queued data and replay position.
            d_players[_ID] = player;

            d_datas[_ID] = new List<GhostData>();
            d_dataIndex[_ID] = 0;

            // Without this check, a repeated ID would make Update replay that player's queue twice
            // per frame.
            if (!l_IDs.Contains(_ID))
                l_IDs.Add(_ID);
        }

        /// <summary>
        /// Dictionary and List Remove calls do nothing for an unknown ID.
        /// </summary>
        public void RemoveGhostEntry(string _ID)
        {
            d_players.Remove(_ID);
            d_datas.Remove(_ID);
            d_dataIndex.Remove(_ID);
            l_IDs.Remove(_ID);
        }

        /// <summary>
        /// Queues the datum for timed replay by Update, creating the player entry first if needed.
        /// </summary>
        public void ReceiveGhostData(string _ID, GhostData _data)
        {
            if (!HasGhostEntry(_ID))
                CreateGhostEntry(_ID);

            d_datas[_ID].Add(_data);
        }

        /// <summary>
        /// Applies the datum straight away, without touching the queue or its index.
        /// </summary>
        public void SyncGhostData(string _ID, GhostData _data)
        {
            if (!HasGhostEntry(_ID))
                CreateGhostEntry(_ID);

            ProcessData(d_players[_ID], _data);
        }

        public override void Update ()
        {
            for (int i=0; i<l_IDs.Count; i++)
            {
                string ID = l_IDs[i];
                // Skips IDs that have no player entry.
                if (!d_players.ContainsKey(ID)) continue;
                GhostPlayer player = d_players[ID];

                int index         = d_dataIndex[ID];

                List<GhostData> l = d_datas[ID];
                for (int k = index; k < l.Count; k++)
                {
                    // Example: game time 10.0 with queued t values 9.5, 10.0 and 10.2 from index 0
                    // replays the first two (10.0 is not less than 10.0) and leaves the index at
                    // 2.
                    if (m_gc.gc_time.f_time < l[k].t) break;
                    ProcessData(player, l[k]);
                    // The index is written after each processed entry, so the next frame resumes
                    // at the first entry that was not replayed.
                    d_dataIndex[ID] = k+1;
                }
            }
        }

        public void ProcessData(GhostPlayer _player, GhostData _data)
        {
            string pID = _player.s_ID;
            // A player with an empty ID is skipped with no callbacks at all.
            if (pID == string.Empty)
                return;

            // Authoritative players are left alone; OnProcessData is not raised for them either.
            if (m_gc.gc_multiplayer.IsAuthoritative(pID)) return;


            // Process sync
            if (_data.sync != null)
            {
                // The snapshot is applied before the event, so the event acts on the synced board.
                _player.i_score = _data.sync.score;
                _player.tileMap.Sync(_data.sync.lvls, _data.sync.ids, _data.sync.bids, _player.d_tileInstances);
                if (OnSync != null) OnSync(_player.s_ID);
            }
            // Only the first non-null event field in this chain is handled; with no event, only
            // the sync above takes effect.
            if (_data.ev == null) { }
            else if (_data.ev.mv != null) // move
            {
                // Move tiles
                MoveArg mvArg = _player.pool_mvArg[_player.pool_mvArg_index].Init();
                // Move arguments come from a ring of pooled objects. The index wraps with modulo,
                // so with 4 pooled args index 3 goes back to 0, and an arg is reused after Count
                // more moves.
                _player.pool_mvArg_index = (_player.pool_mvArg_index + 1) % _player.pool_mvArg.Count;
                // MoveTiles receives mvArg's move and moved-row/column lists; the same mvArg then
                // goes to the merge updates below.
                m_gc.gc_tileMap.MoveTiles(_player, _player.tileMap, _player.d_tileInstances, _data.ev.mv.dir, mvArg._moves, mvArg._movedCol, mvArg._movedRow);
                
                // Create tiles
                mvArg._creates.Clear();
                // The move branch reads ev.cr without a null check, so move data carries the tiles
                // spawned after the move in cr.
                for (int i=0; i<_data.ev.cr.l_creates.Count; i++)
                {
                    CreateEventInfo c = _data.ev.cr.l_creates[i];
                    m_gc.gc_tileMap.AddTile(_player.tileMap, _player.d_tileInstances, c.x, c.y, c.level, mvArg._creates, c.type);
                }

                // These merge updates run before the move event and undo entry are built from
                // mvArg.
                m_gc.gc_surv.UpdateStoneFromMerges(_player.tileMap, _player.d_tileInstances, mvArg, _player.s_ID);
                m_gc.gc_char.UpdateMerges(_player.tileMap, _player.d_tileInstances, mvArg, _player.s_ID);


                // Write event
                MoveEvent mv = _player.pool_mv[_player.pool_mv_index].Init(_data.ev.mv.dir, mvArg._moves, mvArg._movedCol, mvArg._movedRow, mvArg._creates, mvArg._levels, mvArg._removes);
                // The MoveEvent comes from its own pool and advances round-robin the same way as
                // the move args.
                _player.pool_mv_index = (_player.pool_mv_index + 1) % _player.pool_mv.Count;

                if (OnMove != null) OnMove(_player.s_ID, mv);

                EventStack stk = _player.pool_stack[_player.pool_stack_index].Init();
                // The pooled undo entry goes onto the player's l_stack so that a later reverse
                // event can undo this move.
                _player.pool_stack_index = (_player.pool_stack_index + 1) % _player.pool_stack.Count;
                stk.mov = mv;
                m_gc.gc_stack.Add(_player.l_stack, stk);

                // Add bomb ids to multiplayer manager from lvl 2048.3 bombs
                for (int x = 0; x < _player.tileMap.size_x; x++)
                {
                    // Each move adds one charge to every bomb tile on the board and keeps its
                    // timer. Example: bomb bID 7 with charge 2 goes to 3, and a bID the manager
                    // does not know yet is registered with timer 0 and charge 1.
                    for (int y = 0; y < _player.tileMap.size_y; y++)
                        if (!_player.tileMap.ll_tiles[x][y].b_empty && _player.tileMap.ll_tiles[x][y].level == GameUtils.TileTypeSpToLvl(TileType.Bomb))
                        {
                            int bID   = _player.tileMap.ll_tiles[x][y].bID;
                            float f_timer = m_gc.gc_multiplayer.HasBombByID(bID) ?  m_gc.gc_multiplayer.GetBombByID(bID).f_timer  : 0;
                            int   charge  = m_gc.gc_multiplayer.HasBombByID(bID) ?  m_gc.gc_multiplayer.GetBombByID(bID).i_charge : 0;
                            m_gc.gc_multiplayer.AddOrUpdateBomb(bID, f_timer, charge+1);
                        }
                }

                // These after-merge steps run only once the bomb scan above has finished.
                m_gc.gc_char.UpdateMergesAfter(_player.tileMap, _player.d_tileInstances, mvArg, _player.s_ID); // Remove lastlock


                m_gc.gc_surv.UpdateStoneFromMergesAfter(_player.tileMap, _player.d_tileInstances, mvArg, _player.s_ID);
                m_gc.gc_skill.UpdateMergesFlash(mvArg, _player.s_ID);
            }
            else if (_data.ev.cr != null) // create
            {
                // createLvls collects what AddBomb and AddTile record, and it becomes the
                // broadcast CreateEvent.
                List<CreateEventInfo> creates = _data.ev.cr.l_creates;
                List<CreateEventInfo> createLvls = new List<CreateEventInfo>();

                for (int i=0; i<creates.Count; i++)
                {
                    CreateEventInfo c = creates[i];
                    // Bomb tiles keep their bID and create type. All other tiles are added with
                    // CreateType.Normal, whatever c.type holds.
                    if (GameUtils.GetTileType(c.level) == TileType.Bomb)
                    {
                        m_gc.gc_tileMap.AddBomb(_player.tileMap, _player.d_tileInstances, c.x, c.y, c.level, createLvls, c.bID, c.type);
                    }
                    else
                        m_gc.gc_tileMap.AddTile(_player.tileMap, _player.d_tileInstances, c.x, c.y, c.level, createLvls, CreateType.Normal);

                    // A bID of -1 means no bomb. Otherwise the bomb is registered with its current
                    // timer and charge unchanged (0 and 0 for a new ID), unlike the move branch,
                    // which adds one charge.
                    if (creates[i].bID != -1)
                    {
                        int bID = creates[i].bID;
                        float f_timer = m_gc.gc_multiplayer.HasBombByID(bID) ?  m_gc.gc_multiplayer.GetBombByID(bID).f_timer  : 0;
                        int   charge  = m_gc.gc_multiplayer.HasBombByID(bID) ?  m_gc.gc_multiplayer.GetBombByID(bID).i_charge : 0;
                        m_gc.gc_multiplayer.AddOrUpdateBomb(creates[i].bID, f_timer, charge);
                    }
                }

                CreateEvent crea = new CreateEvent { l_creates = createLvls };
                if (OnCreate != null) OnCreate(_player.s_ID, crea);

                EventStack stk = _player.pool_stack[_player.pool_stack_index].Init();
                _player.pool_stack_index = (_player.pool_stack_index + 1) % _player.pool_stack.Count;
                stk.cre = crea;

                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.rw != null) // reverse
            {
                // Undoes exactly one stacked event and passes the first returned entry to
                // OnReverse; with an empty stack OnReverse gets null.
                if (_player.l_stack.Count > 0)
                {
                    List<EventStack> rstk = null;
                    rstk = m_gc.gc_stack.Reverse(_player.tileMap, _player.d_tileInstances, _player.l_stack, 1);
                    if (OnReverse != null) OnReverse(_player.s_ID, rstk[0]);
                }
                else
                {
                    if (OnReverse != null) OnReverse(_player.s_ID, null);
                }
            }
            else if (_data.ev.rm != null) // remove
            {
                List<RemoveEventInfo> removes = new List<RemoveEventInfo>();
                // Removes the single cell at the event's coordinates; RemoveTiles records what it
                // removed in removes.
                m_gc.gc_tileMap.RemoveTiles(_player.tileMap, _player.d_tileInstances, new List<Vector2>{new Vector2(_data.ev.rm.x, _data.ev.rm.y)}, removes);

                RemoveEvent rmv = new RemoveEvent { l_removes = removes };
                if (OnRemove != null) OnRemove(_player.s_ID, rmv);

                // Unlike the move and create branches, the remove, upgrade and shuffle branches
                // allocate a new EventStack instead of taking one from the pool.
                EventStack stk = new EventStack { rmv = rmv };
                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.rs != null) // remove special item
            {
                List<RemoveEventInfo> removes = new List<RemoveEventInfo>();
                // Handled the same way as an ordinary remove, using the rs coordinates.
                m_gc.gc_tileMap.RemoveTiles(_player.tileMap, _player.d_tileInstances, new List<Vector2>{new Vector2(_data.ev.rs.x, _data.ev.rs.y)}, removes);

                RemoveEvent rmv = new RemoveEvent { l_removes = removes };
                if (OnRemove != null) OnRemove(_player.s_ID, rmv);

                EventStack stk = new EventStack { rmv = rmv };
                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.rn != null) // remove numbers
            {
                // Removes every non-empty tile whose level is 2 or lower in one call. Example:
                // tiles at levels 1, 2 and 3 lose the first two.
                List<Vector2> iremoves = new List<Vector2>();
                for (int x=0; x<_player.tileMap.size_x; x++)    
                    for (int y=0; y<_player.tileMap.size_y; y++)
                        if (!_player.tileMap.ll_tiles[x][y].b_empty && _player.tileMap.ll_tiles[x][y].level <= 2)
                            iremoves.Add(new Vector2(x, y));

                List<RemoveEventInfo> removes = new List<RemoveEventInfo>();
                m_gc.gc_tileMap.RemoveTiles(_player.tileMap, _player.d_tileInstances, iremoves, removes);

                RemoveEvent rmv = new RemoveEvent { l_removes = removes };
                if (OnRemove != null) OnRemove(_player.s_ID, rmv);

                EventStack stk = new EventStack { rmv = rmv };
                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.ug != null) // upgrade removed to bomb
            {
                List<UpgradeEventInfo> upgrades = new List<UpgradeEventInfo>();
                // Upgrades the tile at the event's coordinates, passing 0 as the final argument.
                m_gc.gc_tileMap.UpgradeTile(_player.tileMap, _player.d_tileInstances, _data.ev.ug.x, _data.ev.ug.y, upgrades, 0);

                UpgradeEvent upg = new UpgradeEvent { l_upgrades = upgrades };
                if (OnUpgrade != null) OnUpgrade(_player.s_ID, upg);

                EventStack stk = new EventStack { upg = upg };
                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.sf != null) // shuffle
            {
                // Keeps both the before and after snapshots, so the stacked entry can restore the
                // earlier board, and applies only the after state now.
                ShuffleEvent shf = new ShuffleEvent{ sync_from = _data.ev.sf.f, sync_to = _data.ev.sf.t };
                _player.tileMap.Sync(_data.ev.sf.t.lvls, _data.ev.sf.t.ids, _data.ev.sf.t.bids, _player.d_tileInstances);
                if (OnShuffle != null) OnShuffle(_player.s_ID, shf);

                EventStack stk = new EventStack { shf = shf };
                m_gc.gc_stack.Add(_player.l_stack, stk);
            }
            else if (_data.ev.retry)
            {
                // Clears the undo history only; the board itself is left as it is here.
                _player.l_stack.Clear();
                if (OnRetry != null) OnRetry(_player.s_ID, _data.ev.cr);
            }
            else if (_data.ev.finish)
            {
                if (OnFinish != null) OnFinish(_player.s_ID);
            }
            else // create
                if (OnStart != null) OnStart(_player.s_ID, _data.ev.cr);

            if (OnProcessData != null)
                OnProcessData(_player.s_ID, _data);
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public GhostPlayer GetPlayer(string _ID)
        {
            if (!d_players.ContainsKey(_ID)) return null;
            return d_players[_ID];
        }
    }
    // -------------------------------------------------------------
    // -------------------------------------------------------------
    // -------------------------------------------------------------




    // -------------------------------------------------------------
    // ------------------------ Ghost Writer -----------------------
    // -------------------------------------------------------------
    [Serializable]
    public class GC_GhostWriter : _Abs
    {
        /// <summary>
        /// A class rather than a struct, so Update and FinishWrite can change a timer in place
        /// through the dictionary indexer.
        /// </summary>
        public class Timer
        {
            public float timer;
            public Timer() : base() {}
        }
        public bool                   b_active;

        /// <summary>
        /// Staging for each player ID until FinishWrite; both maps hold null for an ID after its
        /// data is sent.
        /// </summary>
        public Dictionary<string, GhostSync> temp_sync = new Dictionary<string, GhostSync>();
        public Dictionary<string, GhostEvent> temp_ev = new Dictionary<string, GhostEvent>();

        /// <summary>
        /// Seconds since each player's last sent snapshot. l_syncTimerKeys lists the same keys so
        /// Update can walk them with an index.
        /// </summary>
        public Dictionary<string, Timer> f_syncTimer = new Dictionary<string, Timer>();
        public List<string> l_syncTimerKeys = new List<string>();
        /// <summary>
        /// Snapshots go out at most once per this many seconds per player unless FinishWrite is
        /// asked for a total sync.
        /// </summary>
        public float                  f_syncInterval = 5f;


        /// <summary>
        /// Reusable snapshot objects that Init fills with 32 entries; GetSyncFromPool needs Init to
        /// have run first.
        /// </summary>
        List<GhostSync> pool_sync = new List<GhostSync>(32);
        int i_pool_sync;

        private GhostSync GetSyncFromPool()
        {
            GhostSync ret = pool_sync[i_pool_sync];
            // Wraps from 31 back to 0, so a snapshot object is refilled after 32 more WriteToSync
            // calls and anything still referencing it sees the new contents.
            i_pool_sync = (i_pool_sync+1)%pool_sync.Count;
            return ret;
        }

        /// <summary>
        /// A null ID means the local player: the own multiplayer ID in Survival mode, and the
        /// empty-string key in other modes.
        /// </summary>
        public void WriteToSync(string _pID = null)
        {
            string pID = _pID;
            if (_pID == null && m_gc.m_mode == GameMode.Survival) // Survival local player
            {
                pID = m_gc.gc_multiplayer.s_selfID;
            }
            else if (_pID == null)
            {
                pID = string.Empty;
            }

            temp_sync[pID] = GetSyncFromPool();
            // The score always comes from the local score manager, whatever pID is.
            temp_sync[pID].score = m_gc.gc_score.score;
            


            // ToData fills the snapshot's level, id and bomb-id arrays through ref.
            m_gc.gc_tileMap.TileMapOf(pID).ToData(ref temp_sync[pID].lvls, ref temp_sync[pID].ids, ref temp_sync[pID].bids);
        }

        /// <summary>
        /// Only one event is kept per player; a second call before FinishWrite replaces the first.
        /// </summary>
        public void WriteToEvent(GhostEvent _event, string _pID = null)
        {
            string pID = _pID;
            if (_pID == null && m_gc.m_mode == GameMode.Survival) // Survival local player
            {
                pID = m_gc.gc_multiplayer.s_selfID;
            }
            else if (_pID == null)
            {
                pID = string.Empty;
            }

            temp_ev[pID] = _event;
        }

        public void FinishWrite(bool _totalSync = false, string _pID = null)
        {
            // Mode classify
            string pID = _pID;
            if (_pID == null && m_gc.m_mode == GameMode.Survival) // Survival local player
            {
                pID = m_gc.gc_multiplayer.s_selfID;
            }
            else if (_pID == null)
            {
                pID = string.Empty;
            }



            // Check sync timer
            if (!f_syncTimer.ContainsKey(pID))
            {
                // A new timer starts at the full interval, so the first FinishWrite for a player
                // includes a snapshot.
                f_syncTimer[pID] = new Timer{ timer = f_syncInterval };
                l_syncTimerKeys.Add(pID);
            }

            bool sync_on = false;
            // Example: with an interval of 5 and a timer at 5.3, a snapshot is sent and the timer
            // resets to 0; at 2.0 without _totalSync, no snapshot is sent even if one was staged.
            if (_totalSync || f_syncTimer[pID].timer >= f_syncInterval)
            {
                sync_on = true;
                f_syncTimer[pID].timer = 0;
            }

            // The game-time stamp t is what the receiver's Update compares against to decide when
            // to replay the datum.
            GhostData ghostdata = new GhostData { sync = temp_sync.ContainsKey(pID) && sync_on ? temp_sync[pID] : null,
                                                  ev   = temp_ev.ContainsKey(pID)             ? temp_ev[pID]   : null,
                                                  t    = m_gc.gc_time.f_time };

            // The player's index is filled in only when the multiplayer manager knows this ID.
            if (pID != null && m_gc.gc_multiplayer.HasPlayerByID(pID))
                ghostdata.index = m_gc.gc_multiplayer.GetPlayerByID(pID).i_index;



            m_gc.gc_multiplayer.SendGhostData(new PUNMessage_SYNC { ghostData = ghostdata });

            // Staged data is dropped after sending, including a snapshot held back by the timer,
            // so the next call sends only what is written again.
            temp_sync[pID] = null;
            temp_ev[pID]   = null;
        }

        public void Save()
        {
        }
        public void Load()
        {
        }
        public void TransferSave()
        {
        }

        public void Clear()
        {
        }

        public override void Update ()
        {
            base.Update();

            for (int i=0; i<l_syncTimerKeys.Count; i++)
            {
                // Advances every player's timer by the frame time, in seconds.
                f_syncTimer[l_syncTimerKeys[i]].timer += Time.deltaTime;
            }
        }

        public override void Init()
        {
            base.Init();

            // Rebuilds the pool with exactly 32 fresh snapshots; the pool index is not reset,
            // which still stays in range because the count is unchanged.
            pool_sync.Clear();
            for (int i=0; i<32; i++)
                pool_sync.Add(new GhostSync());
        }


        public static byte[] _sBuffer = new byte[10000];
    }
    // -------------------------------------------------------------
    // -------------------------------------------------------------
}
