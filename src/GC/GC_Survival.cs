/*
 * Runs the survival-mode rules each frame. After a configured start time it drops stones on a
 * timer onto the boards of active authoritative players. It also counts down pending passes and
 * lands them as stones or bombs, ticks bomb timers until they explode, and fills idle boards with
 * new tiles, finishing a player when too few empty tiles remain. Merges from moves wear stones
 * down, and moves charge bombs, which are passed to a neighbouring player after enough swipes.
 * Every pass is sent over the network and also applied locally through the same receive method
 * used for incoming messages, so it sits in the room's pass list until it lands. Placement
 * branches on whether the target board is authoritative here: those boards change through the tile
 * map and the ghost writer's recording, while other boards change through the ghost player state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GC {
    [System.Serializable]
    public class GC_Survival : _Abs {

        /// <summary>
        /// Position of the next pooled entry to hand out; advanced and wrapped by get_lvl_info and
        /// get_rm_info.
        /// </summary>
        private int _pool_lvl_info_index;
        private int _pool_rm_info_index;

        /// <summary>
        /// Raised for every pass added to the room pass list, for stones and bombs alike.
        /// </summary>
        public static System.Action<PassState> OnReceivePass;
        /// <summary>
        /// Arguments are the target player ID, that player's index relative to the local player,
        /// and the packed tile position of the exploded bomb.
        /// </summary>
        public static System.Action<string, int, int> OnExplodeBomb;

        /// <summary>
        /// Seconds until the next timed stone drop. It stays at MaxValue until Init sets it to
        /// zero, so the first drop happens on the first frame after the drop start time.
        /// </summary>
        public float f_timer_dropStone = float.MaxValue;
        /// <summary>
        /// Full length of the current drop interval, written together with the countdown each time
        /// it is restarted.
        /// </summary>
        public float f_timer_dropStone_total = 1f;

        private List<LevelEventInfo> _pool_lvl_info = new List<LevelEventInfo> ();
        private List<RemoveEventInfo> _pool_rm_info = new List<RemoveEventInfo> ();

        /// <summary>
        /// Rounds elapsed time divided by the direction duration and returns true on even values.
        /// Example with a duration of 30: time 40 gives 1.33, rounds to 1, false; time 50 gives
        /// 1.67, rounds to 2, true. When true, passes go to GetLastPlayer, otherwise to
        /// GetNextPlayer.
        /// </summary>
        public bool b_clockwise { get { return Ixnonia.Utils.RoundToInt (m_gc.gc_time.f_time / DebugSettings.Instance.f_surv_direction_duration) % 2 == 0 ? true : false; }}

        #region utils
        /// <summary>
        /// Hands out pooled entries round-robin, so the same object comes back after 128 calls and
        /// a caller must not hold one longer than that. Init must have filled the pool first,
        /// because an empty pool makes the indexing and the modulo fail.
        /// </summary>
        public LevelEventInfo get_lvl_info () {
            var lvl = _pool_lvl_info [_pool_lvl_info_index];
            _pool_lvl_info_index = (_pool_lvl_info_index + 1) % (_pool_lvl_info.Count);
            return lvl;
        }
        /// <summary>
        /// Same round-robin scheme as get_lvl_info over the 64-entry remove pool.
        /// </summary>
        public RemoveEventInfo get_rm_info () {
            var rm = _pool_rm_info[_pool_rm_info_index];
            _pool_rm_info_index = (_pool_rm_info_index + 1) % (_pool_rm_info.Count);
            return rm;
        }
        /// <summary>
        /// True when the cell lies inside the map's size_x by size_y range. Negative or too-large
        /// coordinates make the callers return without changing anything.
        /// </summary>
        private static bool IsOnBoard (TileMap _tileMap, int _x, int _y) {
            return _x >= 0 && _y >= 0 && _x < _tileMap.size_x && _y < _tileMap.size_y;
        }
        #endregion

        /// <summary>
        /// Only wraps the given time into a start message. Nothing in this class's state changes.
        /// </summary>
        public PUNMessage_SRV_START StartAsHost (float _time) {
            var msg = new PUNMessage_SRV_START {
                time = _time
            };
            return msg;
        }

        /// <summary>
        /// Reusable buffer that GetEmpties refills during each idle check, so it holds only the
        /// latest player's empty cells.
        /// </summary>
        public List<Vector2> _l_emptyTiles = new List<Vector2> ();
        /// <summary>
        /// Position chosen in advance for the local player's next timed stone, so an indicator can
        /// show where it will fall before it lands.
        /// </summary>
        public int _addStone_self_x;
        public int _addStone_self_y;

        /// <summary>
        /// Guards the one-time indicator shown shortly before the first timed drop.
        /// </summary>
        public bool b_calledFirstStoneIndicator = false;

        /// <summary>
        /// Resets timers, pools and the pre-chosen stone spot for a new round. Restart calls this
        /// too.
        /// </summary>
        public override void Init () {
            f_timer_dropStone = 0f;

            // prep pools
            _pool_lvl_info.Clear ();
            // Fixed pool sizes bound how many pooled infos can be in use at once before entries
            // are reused.
            for (var i = 0; i < 128; ++i) {
                _pool_lvl_info.Add (new LevelEventInfo ());
            }
            _pool_lvl_info_index = 0;
            _pool_rm_info.Clear ();
            for (var i = 0; i < 64; ++i) {
                _pool_rm_info.Add (new RemoveEventInfo ());
            }
            _pool_rm_info_index = 0;

            _l_emptyTiles.Clear ();

            // Integer Random.Range excludes its upper bound, so the first local stone spot is in
            // 0..3 on each axis. Later spots use the actual size of the local map.
            _addStone_self_x = Random.Range (0, 4);
            _addStone_self_y = Random.Range (0, 4);

            b_calledFirstStoneIndicator = false;
        }

        public void Restart () {
            Init ();
        }

        /// <summary>
        /// Per-frame driver. Each phase runs only in Survival mode and stops entirely once the
        /// multiplayer session reports it has finished.
        /// </summary>
        public override void Update () {
            if (m_gc.m_mode == GameMode.Survival) {
                if (m_gc.gc_multiplayer.b_finished) {
                    return;
                }

                // Fires once, when the clock comes within 10 seconds of the drop start. Example:
                // with a drop start of 30, at time 20.01 the indicator is added with about 9.99
                // seconds left.
                if (!b_calledFirstStoneIndicator && m_gc.gc_time.f_time + 10f > DebugSettings.Instance.f_surv_drop_start) {
                    b_calledFirstStoneIndicator = true;
                    if (GameController.OnAddIndicator_Pass != null) {
                        // The level is negated because stone levels are stored as negative
                        // numbers. Belong is 0 and the bomb ID is -1 for this stone indicator.
                        var _passState = new PassStateSmall (DebugSettings.Instance.f_surv_drop_start - m_gc.gc_time.f_time,
                                                             GameUtils.Tile2Int (_addStone_self_x, _addStone_self_y),
                                                             -DebugSettings.Instance.i_surv_stone_init_lvl,
                                                             0,
                                                             -1,
                                                             IndicatorType.Stone);
                        GameController.OnAddIndicator_Pass (_passState);
                    }
                }

                // update timers

                if (m_gc.gc_time.f_time > DebugSettings.Instance.f_surv_drop_start) {
                    // The countdown restarts only after reaching zero or below, and the drops for
                    // this round happen in the same frame.
                    if (f_timer_dropStone <= 0f) {
                        // Interval is 60 divided by the drops per minute, where the rate grows
                        // with the elapsed time since the drop start. The int cast makes the rate
                        // rise in whole steps. Example: base 6, increase 2, 90 s elapsed gives
                        // (int)(2*1.5)=3, so 60/9 is about 6.67 s.
                        f_timer_dropStone_total = f_timer_dropStone = 60f / (
                            DebugSettings.Instance.f_surv_drop_freq_per_min + 
                            (int) (DebugSettings.Instance.f_surv_drop_freq_inc_per_min * (m_gc.gc_time.f_time - DebugSettings.Instance.f_surv_drop_start) / 60f));

                        // Only players this client is authoritative for get timed drops here.
                        // Finished players are skipped.
                        var players = m_gc.gc_multiplayer.GetAuthoritativePlayerIDs ();
                        for (var i = 0; i < players.Count; ++i) {
                            var player = m_gc.gc_multiplayer.GetPlayerByID (players[i]);
                            if (player.b_finished) {continue;}
                            
                            // The local player receives the stone at the pre-chosen spot. The next
                            // spot is then picked and shown with an indicator that lasts the new
                            // interval.
                            if (m_gc.gc_multiplayer.IsSelf(players[i])) {
                                AddStone (
                                    players[i],
                                    _addStone_self_x,
                                    _addStone_self_y,
                                    DebugSettings.Instance.i_surv_stone_init_lvl, player.i_index,
                                    CreateType.Normal);
                                _addStone_self_x = Random.Range (0, m_gc.gc_tileMap.self_tileMap.size_x);
                                _addStone_self_y = Random.Range (0, m_gc.gc_tileMap.self_tileMap.size_y);
                                
                                if (GameController.OnAddIndicator_Pass != null) {
                                    var _passState = new PassStateSmall (f_timer_dropStone,
                                                                         GameUtils.Tile2Int (_addStone_self_x, _addStone_self_y),
                                                                         -DebugSettings.Instance.i_surv_stone_init_lvl,
                                                                         0,
                                                                         -1,
                                                                         IndicatorType.Stone);
                                    GameController.OnAddIndicator_Pass (_passState);
                                }
                            } else {
                                AddStone (
                                    players[i], 
                                    Random.Range (0, m_gc.gc_tileMap.TileMapOf(player.s_uID).size_x),
                                    Random.Range (0, m_gc.gc_tileMap.TileMapOf(player.s_uID).size_y),
                                    DebugSettings.Instance.i_surv_stone_init_lvl, player.i_index,
                                    CreateType.Normal);
                            }
                        }
                    }
                    // Counts down only after the drop start, so the timer stays at zero until
                    // then.
                    f_timer_dropStone -= Time.deltaTime;
                }

                // Walks the pass list backwards so that RemoveAt does not skip the next entry.
                for (var i = m_gc.gc_multiplayer.room.l_pass.Count - 1; i >= 0; --i) {
                    var pass = m_gc.gc_multiplayer.room.l_pass[i];
                    // Passes created by the receive methods start with the time already elapsed
                    // since sending. A late message therefore lands sooner.
                    pass.timer += Time.deltaTime;
                    if (pass.timer >= DebugSettings.Instance.f_surv_pass_duration) {
                        // A pass carrying a bomb ID still tracked by the session lands as that
                        // bomb, with its current timer. Otherwise it lands through AddStone with
                        // its stored level and belong.
                        if (pass.s_bID != -1 && m_gc.gc_multiplayer.HasBombByID (pass.s_bID)) {
                            AddBomb (pass.s_to, pass.x_to, pass.y_to, pass.s_bID, m_gc.gc_multiplayer.GetBombByID (pass.s_bID).f_timer, CreateType.Pass);
                        } else {
                            AddStone (pass.s_to, pass.x_to, pass.y_to, pass.level, pass.belong, CreateType.Pass);
                        }
                        m_gc.gc_multiplayer.room.l_pass.RemoveAt (i);
                    }
                }

                // Bomb ticking and idle building wait until the game clock is positive.
                if (m_gc.gc_time.f_time > 0f) {
                    // update bombs
                    for (var i = 0; i < m_gc.gc_multiplayer.l_players.Count; ++i) {
                        var player_id = m_gc.gc_multiplayer.l_players [i].s_uID;
                        if (m_gc.gc_multiplayer.GetPlayerByID (player_id).b_finished) {continue;}
                        for (var x = 0; x < m_gc.gc_tileMap.TileMapOf (player_id).size_x; ++x) {
                            for (var y = 0; y < m_gc.gc_tileMap.TileMapOf (player_id).size_y; ++y) {
                                var tile = m_gc.gc_tileMap.TileMapOf (player_id).ll_tiles [x][y];
                                if (!tile.b_empty && GameUtils.GetTileType (tile.level) == TileType.Bomb) {
                                    UpdateBomb (player_id, tile, m_gc.gc_tileMap.TileMapOf (player_id), m_gc.gc_tileMap.TileInstanceOf (player_id));
                                }
                            }
                        }
                    }

                    // build timer
                    if (m_gc.gc_time.AllowInput ()) {
                        var players = m_gc.gc_multiplayer.GetAuthoritativePlayerIDs ();
                        for (var i = 0; i < players.Count; ++i) {
                            var player = m_gc.gc_multiplayer.GetPlayerByID (players[i]);
                            if (player.b_finished) {continue;}
                            // Idle time builds up every frame. UpdateStoneFromMerges sets it back
                            // to zero when the player moves.
                            player.f_idleTimer += Time.deltaTime;
                            if (player.f_idleTimer >= DebugSettings.Instance.f_surv_idle2building) {
                                player.f_idleTimer = 0f;
                                m_gc.gc_tileMap.TileMapOf (player.s_uID).GetEmpties (ref _l_emptyTiles);
                                // If the board has fewer empty cells than tiles to add, the player
                                // is sent as finished. The return also ends this Update, so the
                                // remaining players are checked on a later frame.
                                if (_l_emptyTiles.Count < DebugSettings.Instance.i_surv_idle2building_count) {
                                    m_gc.gc_multiplayer.SendFinish (player.s_uID, false);
                                    return;
                                }
                                
                                // Opens a recording with WriteToSync, then writes the create event
                                // and closes it with FinishWrite. The three calls go together in
                                // this order.
                                m_gc.gc_ghostWriter.WriteToSync (null);
                                var l_creates = new List<CreateEventInfo>();
                                var l_picked = new List<Vector2> ();
                                // Picks up to the configured count of empty cells at random into
                                // l_picked.
                                Ixnonia.Utils.PickFromList (_l_emptyTiles, DebugSettings.Instance.i_surv_idle2building_count, ref l_picked);
                                for (var j = 0; j < l_picked.Count; ++j) {
                                    m_gc.gc_tileMap.AddTile (
                                        m_gc.gc_tileMap.TileMapOf(player.s_uID),
                                        m_gc.gc_tileMap.TileInstanceOf(player.s_uID),
                                        (int) l_picked[j].x,
                                        (int) l_picked[j].y,
                                        Random.value < GameSettings.Instance.f_genLvl2Chance ? 2 : 1,
                                        l_creates,
                                        CreateType.Normal,
                                        -1
                                    );
                                }
                                var ev = new CreateEvent {
                                    l_creates = l_creates
                                };
                                // The local player's board reports to GameController. Other boards
                                // report to the ghost view with the player ID.
                                if (m_gc.gc_multiplayer.IsSelf (player.s_uID)) {
                                    if (GameController.OnCreate != null) {
                                        GameController.OnCreate (ev);
                                    }
                                } else {
                                    if (GC_Ghost.OnCreate != null) {
                                        GC_Ghost.OnCreate (player.s_uID, ev);
                                    }
                                }
                                m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent {
                                    cr = ev
                                }, player.s_uID);
                                m_gc.gc_ghostWriter.FinishWrite (false, null);
                            }
                        }
                    }
                }
            }
        }

        // call before move tiles
        public void UpdateStoneFromMerges (TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, MoveArg _mvArg, string _playerID) {
            // Does nothing outside Survival mode, so other modes can call it unconditionally.
            if (m_gc.m_mode != GameMode.Survival) {
                return;
            }
            // Any move counts as activity and clears the idle-building timer.
            if (m_gc.gc_multiplayer.HasPlayerByID (_playerID)) {
                m_gc.gc_multiplayer.GetPlayerByID (_playerID).f_idleTimer = 0f;
            }
            
            var counter = 0;
            var counter_reduce = 0;
            for (var i = 0; i < _mvArg._moves.Count; ++i) {
                // Only merges into a positive level count, which leaves out stone levels because
                // those are negative. A merge can also count toward the reduce count once its
                // level reaches the reduce threshold.
                if (_mvArg._moves[i].b_merged && _mvArg._moves[i].toLevel > 0) {
                    ++counter;
                    if (_mvArg._moves[i].toLevel >= DebugSettings.Instance.i_surv_building2stone_reduce_lvl) {
                        ++counter_reduce;
                    }
                    // A merge that lands exactly on the building-to-stone level consumes the
                    // merged tile. A Consume remove is queued in the move arg and the tile
                    // instance is removed.
                    if (_mvArg._moves[i].toLevel == DebugSettings.Instance.i_surv_building2stone_lvl) {
                        _mvArg._removes.Add (get_rm_info().Init (_mvArg._moves[i].ID, _mvArg._moves[i].toX, _mvArg._moves[i].toY, _mvArg._moves[i].toLevel, RemoveType.Consume));
                        m_gc.gc_tileMap.RemoveTileInstance (_tileMap, _d_tileInstances, _mvArg._moves[i].ID);
                    }
                }
            }
            // Every stone on the board loses one HP per qualifying merge. Example: a stone at -3
            // with two such merges becomes -1, and with three merges it reaches 0 and is removed.
            if (counter_reduce > 0) {
                for (var x = 0; x < _tileMap.size_x; ++x) {
                    for (var y = 0; y < _tileMap.size_y; ++y) {
                        var tile = _tileMap.ll_tiles[x][y];
                        if (!tile.b_empty && GameUtils.GetTileType(tile.level) == TileType.Stone) {
                            var absHP = - tile.level;
                            var new_absHP = absHP - counter_reduce;
                            if (new_absHP <= 0) {
                                _mvArg._removes.Add (get_rm_info().Init (tile.ID, tile.x, tile.y, tile.level, RemoveType.Normal));
                                m_gc.gc_tileMap.RemoveTileInstance (_tileMap, _d_tileInstances, tile.ID);
                            } else {
                                var old = tile.level;
                                tile.level = -new_absHP;
                                // Each level change is recorded through a pooled level info, so it
                                // is only valid until the pool wraps.
                                _mvArg._levels.Add (get_lvl_info().Init(tile.ID, old, tile.level));
                            }
                        }
                    }
                }
            }
            // Bomb charging applies only to authoritative players after time 0, and only when the
            // map holds at least one bomb-level tile.
            if (m_gc.gc_multiplayer.IsAuthoritative (_playerID) && m_gc.gc_time.f_time > 0 && _tileMap.HasLevel (GameUtils.TileTypeSpToLvl (TileType.Bomb))) {
                // each time a player makes a move, bomb charge increases
                for (var x = 0; x < _tileMap.size_x; ++x) {
                    for (var y = 0; y < _tileMap.size_y; ++y) {
                        var tile = _tileMap.ll_tiles[x][y];
                        if (!tile.b_empty && GameUtils.GetTileType (tile.level) == TileType.Bomb && m_gc.gc_multiplayer.HasBombByID (tile.bID)) {
                            var bomb = m_gc.gc_multiplayer.GetBombByID (tile.bID);
                            // Every tracked bomb on the board gains one charge per move, whether
                            // or not anything merged. At the swipe threshold the charge resets and
                            // the bomb is passed on.
                            ++bomb.i_charge;
                            if (bomb.i_charge >= DebugSettings.Instance.i_surv_bomb_pass_swipes) {
                                bomb.i_charge = 0;
                                PassBomb (_playerID, tile.bID, tile.x, tile.y);
                            }
                        }
                    }
                }        
            }
        }

        // call after move tiles
        public void UpdateStoneFromMergesAfter (TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, MoveArg _mvArg, string _playerID) {
        }

        /// <summary>
        /// Sends a stone to the neighbour picked by b_clockwise, at a random cell of that
        /// neighbour's map. It returns quietly if the sender is unknown or has no distinct
        /// neighbour.
        /// </summary>
        public void PassStone (string _from, int _x_from, int _y_from, int _level, int _belong) {
            if (!m_gc.gc_multiplayer.HasPlayerByID (_from)) {return;}
            var myPlayerState = m_gc.gc_multiplayer.GetPlayerByID (_from);
            var playerState = b_clockwise ? m_gc.gc_multiplayer.GetLastPlayer (myPlayerState): m_gc.gc_multiplayer.GetNextPlayer (myPlayerState);
            if (playerState == myPlayerState || playerState == null) {return;}
            var msg = new PUNMessage_SRV_PASS_STONE {
                time = m_gc.gc_time.f_time,
                i_from = myPlayerState.i_index,
                i_to = playerState.i_index,
                x_from = _x_from,
                y_from = _y_from,
                x_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_x),
                y_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_y),
                level = _level,
                belong = _belong
            };
            m_gc.gc_multiplayer.SendPassStone (msg);
            // Applying the message locally puts the pass in the room list right away, with a timer
            // of zero because the time equals the current clock.
            ReceivePassStone (msg);
        }

        /// <summary>
        /// Sends one stone message to every other player that has not finished. Each message
        /// carries the sender's index as belong, and its type is set to Blackhole.
        /// </summary>
        public void PassStoneToAll (string _from, int _x_from, int _y_from, int _stoneHP, IndicatorType _type = IndicatorType.Blackhole) {
            if (!m_gc.gc_multiplayer.HasPlayerByID (_from)) {return;}
            var myPlayerState = m_gc.gc_multiplayer.GetPlayerByID (_from);
            for (var i = 0; i < m_gc.gc_multiplayer.l_players.Count; ++i) {
                var playerState = m_gc.gc_multiplayer.l_players[i];
                if (playerState.b_finished) {continue;}
                if (playerState == myPlayerState) {continue;}

                var msg = new PUNMessage_SRV_PASS_STONE {
                    time = m_gc.gc_time.f_time,
                    i_from = myPlayerState.i_index,
                    i_to = playerState.i_index,
                    x_from = _x_from,
                    y_from = _y_from,
                    x_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_x),
                    y_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_y),
                    level = _stoneHP,
                    belong = myPlayerState.i_index,
                    type = IndicatorType.Blackhole
                };
                m_gc.gc_multiplayer.SendPassStone (msg);
                ReceivePassStone (msg);
            }
        }

        /// <summary>
        /// Places or merges a stone. Off-board cells are ignored and diamonds absorb the stone. A
        /// stone on an existing stone adds the two HPs, and a stone on a bomb makes the bomb
        /// explode instead of placing anything.
        /// </summary>
        public void AddStone (string _to, int _x, int _y, int _stoneLevel, int _stoneBelong, CreateType _type, MoveArg _arg = null) {
            var tileMap = m_gc.gc_tileMap.TileMapOf (_to);
            var d_tileInstances = m_gc.gc_tileMap.TileInstanceOf (_to);
            if (!IsOnBoard (tileMap, _x, _y)) {return;}
            // Authoritative boards change through the tile map and can be recorded. A non-null
            // _arg makes the created tiles go into the move arg instead of being announced as an
            // event.
            if (m_gc.gc_multiplayer.IsAuthoritative (_to)) {
                var existingLevel = tileMap.ll_tiles [_x] [_y].level;
                var adding = false;
                var becomeDiamond = false;
                if (GameUtils.GetTileType (existingLevel) == TileType.Diamond) {
                    return;
                }

                if (GameUtils.GetTileType (existingLevel) == TileType.Stone) {
                    // Example: adding 2 onto a stone at -3 gives 5. If the stone-to-diamond level
                    // is 5 or less, the cell becomes a diamond, otherwise a stone at -5.
                    _stoneLevel += Mathf.Abs (tileMap.ll_tiles [_x] [_y].level);
                    if (Mathf.Abs (_stoneLevel) >= DebugSettings.Instance.i_surv_stone2dia_lvl) {
                        becomeDiamond = true;
                    } else {
                        adding = true;
                    }
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Bomb) {
                    // Exploding places stones on the neighbours through AddStone again, so
                    // adjacent bombs can set off a chain.
                    ExplodeBomb (_to, tileMap, d_tileInstances, _x, _y);
                } else {
                    adding = true;
                }
                if (adding || becomeDiamond) {
                    // Recording is opened only when the stone is announced here rather than
                    // batched into a move.
                    if (_arg == null && m_gc.gc_ghostWriter.b_active) {
                        m_gc.gc_ghostWriter.WriteToSync (_to);
                    }
                    var l_creates = new List<CreateEventInfo> ();
                    if (adding) {
                        m_gc.gc_tileMap.AddTile (
                            tileMap,
                            d_tileInstances,
                            _x,
                            _y,
                            -_stoneLevel, // stone's levels are always negative
                            l_creates,
                            _type,
                            _stoneBelong
                        );
                    } else if (becomeDiamond) {
                        m_gc.gc_tileMap.AddTile (
                            tileMap,
                            d_tileInstances,
                            _x,
                            _y,
                            GameUtils.TileTypeSpToLvl (TileType.Diamond),
                            l_creates,
                            _type,
                            -1
                        );
                    }

                    if (_arg == null) {
                        var ev = new CreateEvent {
                            l_creates = l_creates
                        };
                        

                        // The local board reports to GameController and every other board to the
                        // ghost view.
                        if (m_gc.gc_multiplayer.IsSelf (_to) && _arg == null) {
                            if (GameController.OnCreate != null) {
                                GameController.OnCreate (ev);
                            }
                        } else {
                            if (GC_Ghost.OnCreate != null) {
                                GC_Ghost.OnCreate (_to, ev);
                            }
                        }

                        // Writes the create event and closes the recording that WriteToSync opened
                        // above.
                        if (m_gc.gc_ghostWriter.b_active) {
                            m_gc.gc_ghostWriter.WriteToEvent (new GhostEvent {
                                    cr = ev
                                }, null);
                            m_gc.gc_ghostWriter.FinishWrite (false, _to);                            
                        }
                    } else {
                        // Batched creates are left for the caller to handle with the rest of the
                        // move.
                        _arg._creates.AddRange (l_creates);
                    }
                }
            } else {
                // Non-authoritative boards read the current level from the tile map, but the tile
                // is written into the ghost player's own map. The create type is always Pass on
                // this path.
                var existingLevel = tileMap.ll_tiles [_x] [_y].level;
                var adding = false;
                var becomeDiamond = false;
                if (GameUtils.GetTileType (existingLevel) == TileType.Diamond) {
                    return;
                }

                if (GameUtils.GetTileType (existingLevel) == TileType.Stone) {
                    _stoneLevel += Mathf.Abs (tileMap.ll_tiles [_x] [_y].level);
                    if (Mathf.Abs (_stoneLevel) >= DebugSettings.Instance.i_surv_stone2dia_lvl) {
                        becomeDiamond = true;
                    } else {
                        adding = true;
                    }
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Bomb) {
                    ExplodeBomb (_to, tileMap, d_tileInstances, _x, _y);
                } else {
                    adding = true;
                }

                if (adding || becomeDiamond) {
                    var l_creates = new List<CreateEventInfo> ();
                    

                    var playerState = m_gc.gc_ghost.GetPlayer (_to);
                    // Without a ghost player state the method returns before resetting the AI
                    // timer.
                    if (playerState == null) {return;}
                    if (adding) {
                        m_gc.gc_tileMap.AddTile (
                            playerState.tileMap,
                            playerState.d_tileInstances,
                            _x,
                            _y,
                            -_stoneLevel, // stone's levels are always negative
                            l_creates,
                            CreateType.Pass,
                            _stoneBelong
                        );
                    } else if (becomeDiamond) {
                        m_gc.gc_tileMap.AddTile (
                            playerState.tileMap,
                            playerState.d_tileInstances,
                            _x,
                            _y,
                            GameUtils.TileTypeSpToLvl (TileType.Diamond),
                            l_creates,
                            CreateType.Pass,
                            -1
                        );
                    }

                    if (_arg == null) {
                        var ev = new CreateEvent {
                            l_creates = l_creates
                        };

                        if (GC_Ghost.OnCreate != null) {
                            GC_Ghost.OnCreate (_to, ev);
                        }
                    } else {
                        _arg._creates.AddRange (l_creates);
                    }
                }
            }
            // Any placement attempt that reaches here resets the AI timer of the target player.
            m_gc.gc_ai.ResetTimer (_to, false);
        }

        /// <summary>
        /// Lands a bomb. It first registers the bomb with charge 0. If the bomb belongs to the
        /// receiving player, the charge is set to that player's cLvl plus 2 instead, for example
        /// cLvl 1 gives 3.
        /// </summary>
        public void AddBomb (string _to, int _x, int _y, int _bID, float _timer, CreateType _type) {
            if (!m_gc.gc_multiplayer.HasPlayerByID (_to)) {return;}
            if (!IsOnBoard (m_gc.gc_tileMap.TileMapOf (_to), _x, _y)) {return;}
            m_gc.gc_multiplayer.AddOrUpdateBomb (_bID, _timer, 0);
            if (GameUtils.BombBelongsTo (_bID, m_gc.gc_multiplayer.GetPlayerByID (_to).i_index)) {
                var cLvl = m_gc.gc_multiplayer.GetPlayerByID (_to).i_cLvl;
                var charge = cLvl + 2;
                m_gc.gc_multiplayer.AddOrUpdateBomb (_bID, _timer, charge);
            }
            var to_tm = m_gc.gc_tileMap.TileMapOf (_to);
            var to_d_tileInstances = m_gc.gc_tileMap.TileInstanceOf (_to);
            if (m_gc.gc_multiplayer.IsAuthoritative (_to)) {
                var existingLevel = to_tm.ll_tiles [_x] [_y].level;
                
                var adding = false;
                // A diamond at the landing cell triggers an explosion there and no bomb is placed.
                // Stone, bomb and any other content all lead to placing the bomb.
                if (GameUtils.GetTileType (existingLevel) == TileType.Diamond) {
                    ExplodeBomb (_to, to_tm, to_d_tileInstances, _x, _y);
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Stone) {
                    adding = true;
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Bomb) {
                    adding = true;
                } else {
                    adding = true;
                }
                if (adding) {
                    // Placement is wrapped in a sync, event and finish recording when the ghost
                    // writer is active.
                    if (m_gc.gc_ghostWriter.b_active) {
                        m_gc.gc_ghostWriter.WriteToSync (_to);
                    }
                    var l_creates = new List<CreateEventInfo> ();
                    m_gc.gc_tileMap.AddBomb (
                        m_gc.gc_tileMap.TileMapOf (_to),
                        m_gc.gc_tileMap.TileInstanceOf (_to),
                        _x,
                        _y,
                        GameUtils.TileTypeSpToLvl (TileType.Bomb),
                        l_creates,
                        _bID,
                        _type
                    );
                    var ev = new CreateEvent {
                        l_creates = l_creates
                    };
                    if (m_gc.gc_multiplayer.IsSelf (_to)) {
                        if (GameController.OnCreate != null) {
                            GameController.OnCreate (ev);
                        }
                    } else {
                        if (GC_Ghost.OnCreate != null) {
                            GC_Ghost.OnCreate (_to, ev);
                        }
                    }

                    if (m_gc.gc_ghostWriter.b_active) {
                        m_gc.gc_ghostWriter.WriteToEvent (new GhostEvent {
                            cr = ev
                        }, _to);
                        m_gc.gc_ghostWriter.FinishWrite (false, _to);
                    }
                }
            
            } else {
                // Non-authoritative path: same branching, but the bomb is written into the ghost
                // player's map and no recording is made.
                var existingLevel = to_tm.ll_tiles [_x] [_y].level;
                var adding = false;
                if (GameUtils.GetTileType (existingLevel) == TileType.Diamond) {
                    ExplodeBomb (_to, to_tm, to_d_tileInstances, _x, _y);
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Stone) {
                    adding = true;
                } else if (GameUtils.GetTileType (existingLevel) == TileType.Bomb) {
                    adding = true;
                } else {
                    adding = true;
                }

                if (adding) {
                    var l_creates = new List<CreateEventInfo> ();
                    var playerState = m_gc.gc_ghost.GetPlayer (_to);
                    if (playerState == null) {return;}
                    m_gc.gc_tileMap.AddBomb (
                        playerState.tileMap,
                        playerState.d_tileInstances,
                        _x,
                        _y,
                        GameUtils.TileTypeSpToLvl (TileType.Bomb),
                        l_creates,
                        _bID,
                        _type
                    );
                    var ev = new CreateEvent {
                        l_creates = l_creates
                    };
                    if (GC_Ghost.OnCreate != null) {
                        GC_Ghost.OnCreate (_to, ev);
                    }
                }
            }
            m_gc.gc_ai.ResetTimer (_to, false);
        }

        /// <summary>
        /// Registers a fresh bomb with zero timer and charge, then passes it flagged as new.
        /// </summary>
        public void PassNewBomb (string _from, int _bID, int _x_from, int _y_from) {
            m_gc.gc_multiplayer.AddOrUpdateBomb (_bID, 0f, 0);
            PassBomb (_from, _bID, _x_from, _y_from, true);
        }

        /// <summary>
        /// Passes an existing bomb to the neighbour chosen by b_clockwise. Its charge resets to 0,
        /// its timer is kept and carried in the message. Unknown senders, a missing neighbour or an
        /// untracked bomb end the call early.
        /// </summary>
        public void PassBomb (string _from, int _bID, int _x_from, int _y_from, bool _new = false) {
            if (!m_gc.gc_multiplayer.HasPlayerByID (_from)) {return;}
            var myPlayerState = m_gc.gc_multiplayer.GetPlayerByID (_from);
            var playerState = b_clockwise ? m_gc.gc_multiplayer.GetLastPlayer (myPlayerState): m_gc.gc_multiplayer.GetNextPlayer (myPlayerState);
            if (playerState == myPlayerState || playerState == null) {return;}
            if (!m_gc.gc_multiplayer.HasBombByID (_bID)) {return;}
            var bombState = m_gc.gc_multiplayer.GetBombByID (_bID);
            m_gc.gc_multiplayer.AddOrUpdateBomb (_bID, bombState.f_timer, 0);
            var msg = new PUNMessage_SRV_PASS_BOMB {
                time = m_gc.gc_time.f_time,
                i_from = myPlayerState.i_index,
                i_to = playerState.i_index,
                x_from = _x_from,
                y_from = _y_from,
                x_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_x),
                y_to = Random.Range (0, m_gc.gc_tileMap.TileMapOf (playerState.s_uID).size_x),
                bomb_timer = bombState.f_timer,
                i_bID = _bID,
                b_new = _new
            };
            m_gc.gc_multiplayer.SendPassBomb (msg);
            // Local receive adds the pass and removes the bomb tile from the sender's board.
            ReceivePassBomb (msg);
        }

        public void ExplodeBomb (string _to, TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances, int _x, int _y) {
            if (!m_gc.gc_multiplayer.HasPlayerByID (_to)) {return;}
            // The owner index is read from the bomb tile before it is removed, and the surrounding
            // stones are tagged with it.
            var belong = GameUtils.Bomb2Index (_tileMap.ll_tiles [_x][_y].bID);
            var removes = new List<RemoveEventInfo> ();
            // The centre cell is cleared first and the removal announced, then stones are added
            // around it.
            m_gc.gc_tileMap.RemoveTiles (_tileMap, _d_tileInstances, new List<Vector2> () { new Vector2 (_x, _y) }, removes, RemoveType.Normal);
            var ev = new RemoveEvent {
                    l_removes = removes
                };
            if (_to == m_gc.gc_multiplayer.s_selfID) {
                if (GameController.OnRemove != null) {
                    GameController.OnRemove (ev);
                }
            } else {
                if (GC_Ghost.OnRemove != null) {
                    GC_Ghost.OnRemove (_to, ev);
                }
            }
            // Stones go to the up to four orthogonal neighbours, bounded by 0 below and by 3 above
            // on each axis. AddStone also discards cells outside the map.
            if (_x > 0) {
                AddStone (_to, _x - 1, _y, DebugSettings.Instance.i_surv_stone_init_lvl, belong, CreateType.Normal);
            } 
            if (_x < 3) {
                AddStone (_to, _x + 1, _y, DebugSettings.Instance.i_surv_stone_init_lvl, belong, CreateType.Normal);
            } 
            if (_y > 0) {
                AddStone (_to, _x, _y - 1, DebugSettings.Instance.i_surv_stone_init_lvl, belong, CreateType.Normal);
            } 
            if (_y < 3) {
                AddStone (_to, _x, _y + 1, DebugSettings.Instance.i_surv_stone_init_lvl, belong, CreateType.Normal);
            }
            // Listeners receive the target, its index relative to the local player and the packed
            // centre cell.
            if (OnExplodeBomb != null) {
                OnExplodeBomb (_to, GameUtils.GetRelativeIndex (m_gc.gc_multiplayer.selfPlayer.i_index, 
                                                                m_gc.gc_multiplayer.GetPlayerByID (_to).i_index), 
                                                                GameUtils.Tile2Int (_x, _y));
            }
        }

        public void UpdateBomb (string _to, Tile _tile, TileMap _tileMap, Dictionary<string, Tile> _d_tileInstances) {
            // A bomb in transit is skipped, so its timer pauses while it is in the pass list.
            if (m_gc.gc_multiplayer.HasBombByID (_tile.bID) && !IsPassingBomb (_tile.bID)) {
                var bombState = m_gc.gc_multiplayer.GetBombByID (_tile.bID);
                m_gc.gc_multiplayer.AddOrUpdateBomb (_tile.bID, bombState.f_timer + Time.deltaTime, bombState.i_charge);
                var interval = GetBombInterval (bombState.i_bID);
                // When the timer reaches the owner's interval, the bomb is dropped from the
                // registry before exploding.
                if (bombState.f_timer >= interval) {
                    m_gc.gc_multiplayer.RemoveBomb (_tile.bID);
                    ExplodeBomb (_to, _tileMap, _d_tileInstances, _tile.x, _tile.y);
                }
            }
        }

        /// <summary>
        /// Default fuse is 30 s when the owner index is unknown. Otherwise it is 35 minus 5 per
        /// cLvl, so cLvl 2 gives 25 s and cLvl 7 gives 0.
        /// </summary>
        public float GetBombInterval (int _bID) {
            var timer = 30f;
            if (m_gc.gc_multiplayer.HasPlayerByIndex (GameUtils.Bomb2Index (_bID))) {
                var playerState = m_gc.gc_multiplayer.GetPlayerByIndex (GameUtils.Bomb2Index (_bID));
                timer = 35f - playerState.i_cLvl * 5f;
            }
            return timer;
        }

        public bool IsPassingBomb (int _bID) {
            // Linear search of the pending pass list for an entry carrying this bomb ID.
            return m_gc.gc_multiplayer.room.l_pass.Find (__x => __x.s_bID == _bID) != null;
        }

        /// <summary>
        /// Turns a stone message into a pending pass. Indices become player IDs and the timer
        /// starts at the time elapsed since sending. Blackhole messages are marked with b_hole.
        /// </summary>
        public void ReceivePassStone (PUNMessage_SRV_PASS_STONE _pass) {
            var pass = new PassState {
                s_from = m_gc.gc_multiplayer.GetID (_pass.i_from),
                s_to = m_gc.gc_multiplayer.GetID (_pass.i_to),
                x_from = _pass.x_from,
                y_from = _pass.y_from,
                x_to = _pass.x_to,
                y_to = _pass.y_to,
                level = _pass.level,
                timer = m_gc.gc_time.f_time - _pass.time,
                belong = _pass.belong,
                b_hole =  _pass.type == IndicatorType.Blackhole
            };
            m_gc.gc_multiplayer.room.l_pass.Add (pass);
            if (OnReceivePass != null) {
                OnReceivePass (pass);
            }
            // Only passes aimed at the local player add an indicator, lasting the remaining pass
            // duration.
            if (pass.s_to == m_gc.gc_multiplayer.s_selfID) {
                if (GameController.OnAddIndicator_Pass != null) {
                    var _passState = new PassStateSmall (DebugSettings.Instance.f_surv_pass_duration - pass.timer,
                                                         GameUtils.Tile2Int (_pass.x_to, _pass.y_to),
                                                         - pass.level,
                                                         _pass.belong,
                                                         -1,
                                                         _pass.type);
                    GameController.OnAddIndicator_Pass (_passState);
                }
            }
        }

        /// <summary>
        /// Turns a bomb message into a pending pass with the bomb level and ID, keeps any existing
        /// charge, and removes the bomb from the sender's board.
        /// </summary>
        public void ReceivePassBomb (PUNMessage_SRV_PASS_BOMB _pass) {
            var pass = new PassState {
                s_from = m_gc.gc_multiplayer.GetID (_pass.i_from),
                s_to = m_gc.gc_multiplayer.GetID (_pass.i_to),
                x_from = _pass.x_from,
                y_from = _pass.y_from,
                x_to = _pass.x_to,
                y_to = _pass.y_to,
                level = GameUtils.TileTypeSpToLvl (TileType.Bomb),
                timer = m_gc.gc_time.f_time - _pass.time,
                s_bID = _pass.i_bID,
                b_new = _pass.b_new
            };
            var s_from = pass.s_from;
            var s_to = pass.s_to;

            var prev_charge = m_gc.gc_multiplayer.HasBombByID (_pass.i_bID) ? m_gc.gc_multiplayer.GetBombByID (_pass.i_bID).i_charge : 0;
            // A bomb going back to its owner keeps the sent timer. A bomb passed to anyone else
            // also gets the time elapsed since sending added to its timer.
            if (GameUtils.BombBelongsTo (_pass.i_bID, _pass.i_to)) {
                m_gc.gc_multiplayer.AddOrUpdateBomb (_pass.i_bID, _pass.bomb_timer, prev_charge);
            } else {
                // update the timer-calculation formula if passing someone else's bomb
                m_gc.gc_multiplayer.AddOrUpdateBomb (_pass.i_bID, _pass.bomb_timer + m_gc.gc_time.f_time - _pass.time, prev_charge);
            }

            m_gc.gc_multiplayer.room.l_pass.Add (pass);
            if (OnReceivePass != null) {
                OnReceivePass (pass);
            }
            if (s_to == m_gc.gc_multiplayer.s_selfID) {
                if (GameController.OnAddIndicator_Pass != null) {
                    var _passState = new PassStateSmall (DebugSettings.Instance.f_surv_pass_duration - pass.timer,
                                                         GameUtils.Tile2Int (_pass.x_to, _pass.y_to),
                                                         - pass.level,
                                                         GameUtils.Bomb2Index (_pass.i_bID),
                                                         _pass.i_bID,
                                                         IndicatorType.Bomb);
                    GameController.OnAddIndicator_Pass (_passState);
                }
            }
            // The sender's copy of the bomb is removed with a Pass remove only if it is still on
            // that board, so a repeated receive does not remove anything twice.
            var pp = m_gc.gc_tileMap.TileMapOf (s_from).GetBomb (_pass.i_bID);
            if (pp != null) {
                // Recording happens only for a sender this client is authoritative for, using
                // sync, a rm event with the cell, and finish.
                if (m_gc.gc_multiplayer.IsAuthoritative (s_from)) {
                    m_gc.gc_ghostWriter.WriteToSync (s_from);
                }
                var removes = new List<RemoveEventInfo> ();
                m_gc.gc_tileMap.RemoveTiles (m_gc.gc_tileMap.TileMapOf (s_from), m_gc.gc_tileMap.TileInstanceOf (s_from), new List<Vector2> () { new Vector2 (pp.x, pp.y) }, removes, RemoveType.Pass);
                var ev = new RemoveEvent {
                    l_removes = removes
                };
                if (m_gc.gc_multiplayer.IsSelf (s_from)) {
                    if (GameController.OnRemove != null) {
                        GameController.OnRemove (ev);
                    }
                } else {
                    if (GC_Ghost.OnRemove != null) {
                        GC_Ghost.OnRemove (s_from, ev);
                    }
                }
                if (m_gc.gc_multiplayer.IsAuthoritative (s_from)) {
                    m_gc.gc_ghostWriter.WriteToEvent (new GhostEvent {
                        rm = new GhostEvent._rm {
                            x = pp.x,
                            y = pp.y
                        }
                    }, s_from);
                    m_gc.gc_ghostWriter.FinishWrite (false, null);
                }
            }
        }



        /// <summary>
        /// Returns the pass target using the same direction rule as PassStone and PassBomb.
        /// </summary>
        public PlayerState GetNextPlayer (PlayerState _state) {
            return b_clockwise ? m_gc.gc_multiplayer.GetLastPlayer (_state): m_gc.gc_multiplayer.GetNextPlayer (_state);
        }
    }
}
