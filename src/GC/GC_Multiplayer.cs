/*
 * Tracks the roster, bombs and finish order of a networked match and routes its messages. Outgoing
 * actions leave through the instance OnSend delegates. Incoming ones are applied to the survival,
 * ghost, skill and tile-map controllers reached through m_gc, then re-raised on static events.
 * Player and bomb lookups go through dictionaries filled lazily from l_players and room.l_bombs,
 * so the code that edits those lists also clears, trims or rebuilds the matching cache. A
 * finishing player gets a place equal to the number still unfinished; each finish re-checks for a
 * lone authoritative survivor, and once nobody is unfinished the result data is filled and
 * OnAllFinish fires.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace GC{
	[Serializable]
	public class GC_Multiplayer : _Abs{
		/// <summary>
		/// Raised after roster or player metadata changes (add, remove, update, start, character
		/// change) so listeners can refresh.
		/// </summary>
		public static Action OnSyncMetaData;

		public RoomState room;
		public string s_selfID;

		public bool b_started;
		public bool b_private;
		public bool b_finished;
		public bool b_inProgress;
		public string s_inProgressRoom;

		public ResultData resultData;

		/// <summary>
		/// Instance delegates carry outgoing messages to the network layer; the static OnReceive
		/// events are raised only after an incoming message has been applied locally.
		/// </summary>
		public Action<PUNMessage_SYNC> OnSendGhostData;
		public Action<PUNMessage_SKILL> OnSendSkill;
		public static Action<string, PUNMessage_SKILL> OnReceiveSkill;
		public Action<PUNMessage_SRV_PASS_STONE> OnSendPassStone;
		public static Action<PUNMessage_SRV_PASS_STONE> OnReceivePassStone;
		public Action<PUNMessage_SRV_PASS_BOMB> OnSendPassBomb;
		public static Action<PUNMessage_SRV_PASS_BOMB> OnReceivePassBomb;
		public Action<PUNMessage_SRV_FINISH> OnSendFinish;
        public static Action<PUNMessage_SRV_FINISH> OnReceiveFinish;

        public static Action<int, List<PlayerState>> OnFinish_old;
        public static Action OnSelfFinish;
        public static Action OnAllFinish;
        public static Action<string> OnFinish;

        public Action<PUNMessage_SRV_CHAR> OnSendChar;
        public Action<string> OnSetName;

        /// <summary>
        /// Lookup caches over l_players and room.l_bombs; they hold the same object references as
        /// the lists, so entries go stale if a list is edited without updating them.
        /// </summary>
        public Dictionary<int, PlayerState> cache_playerIndice = new Dictionary<int, PlayerState>();
        public Dictionary<int, BombState> cache_bombs          = new Dictionary<int, BombState>();
        public Dictionary<string, PlayerState> cache_players   = new Dictionary<string, PlayerState>();

        public List<PlayerState> l_players = new List<PlayerState>();
		private List<string> _removePlayer = new List<string>();

		/// <summary>
		/// Reused result buffers for the authoritative-ID queries; each call clears and refills
		/// them, so a list returned earlier changes on the next call.
		/// </summary>
		private List<string> _a_pIDs = new List<string>();
		private List<string> _a_aIDs = new List<string>();

		/// <summary>
		/// Serves from the index cache, else scans l_players for the first match and caches it;
		/// misses are not cached, so an absent index rescans each time.
		/// </summary>
		public PlayerState GetPlayerByIndex(int _index){
        	if(this.cache_playerIndice.ContainsKey(_index)){
        		return this.cache_playerIndice[_index];
        	}

        	PlayerState _pl = null;

			for(int i = 0; i < this.l_players.Count; i++){
				if(this.l_players[i].i_index == _index){
					_pl = this.l_players[i];
					
					this.cache_playerIndice[_index] = _pl;

					return _pl;
				}
			}

			return null;
		}

		public bool HasPlayerByIndex(int _i){
			return (this.GetPlayerByIndex(_i) != null);
		}

        /// <summary>
        /// Same cache-then-scan pattern as the player lookups, but over room.l_bombs keyed by
        /// i_bID.
        /// </summary>
        public BombState GetBombByID(int _index){
            if(this.cache_bombs.ContainsKey(_index)){
                return this.cache_bombs[_index];
            }

            BombState _bomb = null;

            for(int i = 0; i < this.room.l_bombs.Count; i++){
                if(this.room.l_bombs[i].i_bID == _index){
                    _bomb = this.room.l_bombs[i];

                    this.cache_bombs[_index] = _bomb;

                    return _bomb;
                }
            }

            return null;
        }

        public bool HasBombByID(int _i){
            return (this.GetBombByID(_i) != null);
        }

		/// <summary>
		/// Null when s_selfID is null or no roster entry has that ID, so callers that dereference
		/// it assume the local player is in l_players.
		/// </summary>
		public PlayerState selfPlayer{
			get{
				return (this.s_selfID == null || !this.HasPlayerByID(this.s_selfID)) ? null : this.GetPlayerByID(this.s_selfID);
			}
		}

		/// <summary>
		/// Cache hit first, otherwise the first player with a matching s_uID is cached and
		/// returned; unknown IDs return null.
		/// </summary>
		public PlayerState GetPlayerByID(string _ID){
            if(this.cache_players.ContainsKey(_ID)){
                return this.cache_players[_ID];
            }

			PlayerState _player = null;

			for(int i = 0; i < this.l_players.Count; i++){
				if(this.l_players[i].s_uID == _ID){
					_player = this.l_players[i];

                    this.cache_players[_ID] = _player;

					return _player;
				}
			}

			return null;
		}

		public bool HasPlayerByID(string _sID){
			return (this.GetPlayerByID(_sID) != null);
		}

		/// <summary>
		/// Yields -1 when there is no self player.
		/// </summary>
		public int i_selfIndex{
			get{
				return this.selfPlayer == null ? -1 : this.selfPlayer.i_index;
			}
		}

		/// <summary>
		/// Clears roster, bombs, passes and all three caches and replaces resultData; with
		/// _resetProgress false, b_inProgress survives, and s_inProgressRoom is kept in either
		/// case.
		/// </summary>
		public void Reset(bool _resetProgress = true){
			this.l_players.Clear();
            this.cache_players.Clear();
            this.cache_playerIndice.Clear();
			this.s_selfID = string.Empty;
			this.b_started = false;
			this.b_finished = false;
			this.room.l_bombs.Clear();
			this.room.l_pass.Clear();
			this.room.f_startTime = 0f;

			this.cache_bombs.Clear();

			if(_resetProgress){
				this.b_inProgress = false;
			}

			this.resultData = new ResultData();
		}

		/// <summary>
		/// Resets per-round fields on every existing player but keeps the roster, indices and
		/// b_started, then reinitialises each player's tile map and the survival and ghost
		/// controllers.
		/// </summary>
		public void Restart(){
			for(int i = 0; i < this.l_players.Count; i++){
				this.l_players[i].b_finished = false;
				this.l_players[i].i_catwoman_charge = 0;
				this.l_players[i].i_bombs = 0;
				this.l_players[i].l_passes.Clear();
				this.l_players[i].b_votedRestart = false;
				this.l_players[i].b_votedRestartNo = false;
                this.l_players[i].f_idleTimer = 0f;
				this.l_players[i].b_win = false;
				this.l_players[i].f_finish = 0f;
			}

			this.room.l_bombs.Clear();
			this.room.l_pass.Clear();
			this.cache_bombs.Clear();

			for(int i = 0; i < this.l_players.Count; i++){
				this.m_gc.gc_tileMap.TileMapOf(this.l_players[i].s_uID).Init();
				this.m_gc.gc_tileMap.TileInstanceOf(this.l_players[i].s_uID).Clear();
			}

			this.m_gc.gc_surv.Restart();
			this.m_gc.gc_ghost.Restart();

			this.b_finished = false;
		}

		public void SendGhostData(PUNMessage_SYNC _data){
			if(this.OnSendGhostData != null){
				this.OnSendGhostData(_data);
			}
		}

        /// <summary>
        /// While a match runs, each frame checks whether any player this client simulates is the
        /// only one left unfinished and, if so, finishes them as the winner.
        /// </summary>
        public override void Update(){
            if(this.b_started){               
                this.GetAuthoritativePlayerIDs();

                for(int k = 0; k < this._a_pIDs.Count; k++){
                    string _pID = this._a_pIDs[k];

                    if(this.LastManSurvived(_pID)){
                        this.SendFinish(_pID, true);
                    }
                }
            }
        }

		/// <summary>
		/// Data for players this client simulates is dropped so remote copies never overwrite local
		/// simulation; the sender is resolved from its index, and GetID yields an empty string for
		/// an unknown index.
		/// </summary>
		public void ReceiveGhostData(GhostData _data){
			if(this.IsAuthoritative(this.m_gc.gc_multiplayer.GetID(_data.index))){
				return;
			}

			this.m_gc.gc_ghost.ReceiveGhostData(this.m_gc.gc_multiplayer.GetID(_data.index), _data);
		}

	    public void ReceiveGhostData(string _ID, GhostData _data){
	    	if(this.IsAuthoritative(_ID)){
				return;
			}

	    	this.m_gc.gc_ghost.ReceiveGhostData(_ID, _data);
	    }

		/// <summary>
		/// Snapshots every player's tile map (levels, ids and bids) into serialized per-player sync
		/// entries, used for rejoin messages.
		/// </summary>
		public List<GhostIDSync_Serialized> GetCurrentGhostSyncs(){
			var _list = new List<GhostIDSync_Serialized>();
            var _players_count = this.m_gc.gc_multiplayer.l_players.Count;

			for(int i = 0; i < _players_count; i++){
				string _id = this.m_gc.gc_multiplayer.l_players[i].s_uID;
				GhostSync _sync = new GhostSync();
				this.m_gc.gc_tileMap.TileMapOf(_id).ToData(ref _sync.lvls, ref _sync.ids, ref _sync.bids);

				GhostIDSync _idsync = new GhostIDSync();

				_idsync.ID = _id;
				_idsync.sync = _sync;

				_list.Add(_idsync.Serialize());
			}

			return _list;
		}

		public void SyncGhosts(List<GhostIDSync_Serialized> _syncs){
			var _syncs_count = _syncs.Count;
            
			for(int i = 0; i < _syncs_count; i++){
				GhostIDSync _idsync = _syncs[i].ToData();
				string _id = _idsync.ID;

				// Players this client simulates keep their local state instead of taking the
				// snapshot.
				if(this.IsAuthoritative(_id)){
					continue;
				}

				GhostData _ghost = new GhostData();
				_ghost.sync = _idsync.sync;

				this.m_gc.gc_ghost.SyncGhostData(_id, _ghost);
			}
		}

		// UPDATE //
		public void AddPlayer(PlayerState _player, int _index){
			var _l_players_count = this.l_players.Count;

			// Walks downward because RemovePlayer shrinks l_players; any other player already
			// holding this index is evicted so each index maps to one player.
			for(int i = _l_players_count; i-- > 0;){
				if(this.l_players[i].i_index == _index && this.l_players[i].s_uID != _player.s_uID){
					this.RemovePlayer(this.l_players[i].s_uID);
				}
			}

			// The index is written onto the incoming object before it is copied, so the stored
			// player ends up with _index.
			_player.i_index = _index;

			if(this.HasPlayerByID(_player.s_uID)){
				this.UpdatePlayer(_player);

				return;
			}

			// A fresh PlayerState is stored and filled by UpdateByProperty, so the list never
			// holds the caller's object.
			this.l_players.Add(new PlayerState(){s_uID = _player.s_uID});
			this.GetPlayerByID(_player.s_uID).UpdateByProperty(_player, false);

			// Only remote players get a ghost entry; the local player is not rendered as a ghost.
			if(_player.s_uID != this.s_selfID && !this.m_gc.gc_ghost.HasGhostEntry(_player.s_uID)){
				this.m_gc.gc_ghost.CreateGhostEntry(_player.s_uID);
			}

			this.RefreshPlayerIndiceMap();

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}

			Debug.Log("Add Player: " + _index);
		}

		/// <summary>
		/// Removes only the last matching entry, drops its ID cache entry and ghost, then rebuilds
		/// the index map so the removed player cannot be found by index.
		/// </summary>
		public void RemovePlayer(string _uID){
			for(int i = this.l_players.Count - 1; i >= 0; i--){
				if(this.l_players[i].s_uID == _uID){
					this.l_players.RemoveAt(i);

					break;
				}
			}

			this.cache_players.Remove(_uID);

			this.m_gc.gc_ghost.RemoveGhostEntry(_uID);

			this.RefreshPlayerIndiceMap();

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}

			Debug.Log("Remove Player: " + this.l_players.Count);
		}

		/// <summary>
		/// Ignores unknown players; the index map is rebuilt because the copied properties may
		/// include a new index.
		/// </summary>
		public void UpdatePlayer(PlayerState _player){
			if(!this.HasPlayerByID(_player.s_uID)){
				return;
			}

			this.GetPlayerByID(_player.s_uID).UpdateByProperty(_player, false);

			this.RefreshPlayerIndiceMap();

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}

			Debug.Log("Update Player: " + this.l_players.Count);
		}

		/// <summary>
		/// The whole list is ignored unless it contains the local player. Known players are updated
		/// in place, new ones are added with a ghost entry, and anyone absent from the list is
		/// removed.
		/// </summary>
		public void UpdatePlayerList(List<PlayerState> _players, bool _fullUpdate = false){
			if(_players.Find(delegate(PlayerState __x) { 
				return __x.s_uID == this.s_selfID; 
			}) == null){
				return;
			}

			var _players_count = _players.Count;

			for(int i = 0; i < _players_count; i++){
				PlayerState _player = _players[i];

				if(!this.HasPlayerByID(_player.s_uID)){
					this.l_players.Add(new PlayerState(){s_uID = _player.s_uID});

					if(_player.s_uID != this.s_selfID && !this.m_gc.gc_ghost.HasGhostEntry(_player.s_uID)){
						this.m_gc.gc_ghost.CreateGhostEntry(_player.s_uID);
					}
				}

				// Without _fullUpdate the local player's own state is left alone, so local
				// progress is not overwritten by the incoming copy.
				if(_fullUpdate || _player.s_uID != this.s_selfID){
					this.GetPlayerByID(_player.s_uID).UpdateByProperty(_player, _fullUpdate);
				}
			}

			this._removePlayer.Clear();

			var _l_players_count = this.l_players.Count;

			// Drops players missing from the incoming list, along with their cache_players entry.
			for(int i = _l_players_count; i-- > 0;){
				if(_players.Find(delegate(PlayerState __x) { 
					return __x.s_uID == this.l_players[i].s_uID; 
				}) == null){
					Debug.Log("Remove player: " + this.l_players[i].s_uID);

					this.m_gc.gc_ghost.RemoveGhostEntry(this.l_players[i].s_uID);
					this.cache_players.Remove(this.l_players[i].s_uID);
					this.l_players.RemoveAt(i);
				}
			}

			this.RefreshPlayerIndiceMap();

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}

			Debug.Log("Update Player List: " + this.l_players.Count);
		}

		/// <summary>
		/// Rebuilds the index cache from scratch; if two players share an index, the later one in
		/// l_players wins.
		/// </summary>
		public void RefreshPlayerIndiceMap(){
			this.cache_playerIndice.Clear();

			for(int i = 0; i < this.l_players.Count; i++){
				PlayerState _pl = this.l_players[i];
				this.cache_playerIndice[_pl.i_index] = _pl;
			}
		}

		/// <summary>
		/// Updates timer and charge of an existing bomb in place; otherwise appends a new one and
		/// caches it under _bID.
		/// </summary>
		public void AddOrUpdateBomb(int _bID, float _timer, int _charge){
			for(int i = 0; i < this.room.l_bombs.Count; i++){
                if(this.room.l_bombs[i].i_bID == _bID){
					this.room.l_bombs[i].f_timer = _timer;
					this.room.l_bombs[i].i_charge = _charge;

					return;
				}
			}

			BombState _bomb = new BombState();

			_bomb.f_timer = _timer;
			_bomb.i_bID = _bID;
			_bomb.i_charge = _charge;

			this.room.l_bombs.Add(_bomb);

			this.cache_bombs[_bID] = _bomb;
		}

		/// <summary>
		/// Removes every bomb with this ID, walking downward so removals do not skip entries.
		/// </summary>
		public void RemoveBomb(int _bID){
			for(int i = this.room.l_bombs.Count; i-- > 0;){
                if(this.room.l_bombs[i].i_bID == _bID){
					this.room.l_bombs.RemoveAt(i);
				}
			}

			this.cache_bombs.Remove(_bID);
		}

		/// <summary>
		/// Adds the sent players by their indices, applies the remote ghost snapshots, then
		/// restores the local tile map from the entry whose ID equals s_selfID, which the sync list
		/// is expected to contain.
		/// </summary>
		public void Rejoin(PUNMessage_SRV_REJOIN _msg){
			int _count = _msg.l_players.Count;

			for(int i = 0; i < _count; i++){
				this.AddPlayer(_msg.l_players[i], _msg.l_players[i].i_index);
			}
			
			this.SyncGhosts(_msg.l_sync);

			GhostIDSync_Serialized _syncs = _msg.l_sync.Find(delegate(GhostIDSync_Serialized __x) { 
				return __x.ID == this.s_selfID; 
			});

			this.m_gc.gc_tileMap.SyncSelf(_syncs.ToData());

			// The room object is replaced wholesale, so the bomb cache is rebuilt afterwards to
			// point at the new room's BombState objects rather than the old ones.
			this.room = _msg.room;

			this.cache_bombs.Clear();

			for(int i = 0; i < this.room.l_bombs.Count; i++){
				this.cache_bombs[this.room.l_bombs[i].i_bID] = this.room.l_bombs[i];
			}
		}

		/// <summary>
		/// Starts the match clock from the given timestamp and records the room so the match counts
		/// as in progress until SelfFinish clears it.
		/// </summary>
		public void Start(double _timestamp, string _roomID){
			this.m_gc.gc_time.Start(_timestamp);

			this.b_started = true;

			this.b_inProgress = true;

			this.s_inProgressRoom = _roomID;

			this.b_finished = false;

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}
		}
		
		/// <summary>
		/// Only builds and sends the message; the skill takes effect locally when it comes back
		/// through ReceiveSkill.
		/// </summary>
		public void SendSkill(string _uID, string _ID, int _lvl, List<int> _receive_players){
			PUNMessage_SKILL _skill = new PUNMessage_SKILL();
			
			_skill.uID = _uID;
			_skill.ID = _ID;
			_skill.lvl = _lvl;
			_skill.players = _receive_players;
			
			if(this.OnSendSkill != null){
				this.OnSendSkill(_skill);
			}
		}

		/// <summary>
		/// Applies the skill through the skill controller first, then notifies listeners with the
		/// caster's uID.
		/// </summary>
		public void ReceiveSkill(PUNMessage_SKILL _skill){
			this.m_gc.gc_skill.ReceiveSkill(_skill.uID, _skill.ID,_skill.lvl,_skill.players);
			
			if(GC_Multiplayer.OnReceiveSkill != null){
				GC_Multiplayer.OnReceiveSkill(_skill.uID, _skill);
			}
		}

		public void SendPassStone(PUNMessage_SRV_PASS_STONE _pass){
			if(this.OnSendPassStone != null){
				this.OnSendPassStone(_pass);
			}
		}

		/// <summary>
		/// The pass is applied by the survival controller before listeners hear of it;
		/// ReceivePassBomb follows the same order.
		/// </summary>
		public void ReceivePassStone(PUNMessage_SRV_PASS_STONE _pass){
			this.m_gc.gc_surv.ReceivePassStone(_pass);
			
			if(GC_Multiplayer.OnReceivePassStone != null){
				GC_Multiplayer.OnReceivePassStone(_pass);
			}
		}

		public void SendPassBomb(PUNMessage_SRV_PASS_BOMB _pass){
			if(this.OnSendPassBomb != null){
				this.OnSendPassBomb(_pass);
			}
		}

		public void ReceivePassBomb(PUNMessage_SRV_PASS_BOMB _pass){
			this.m_gc.gc_surv.ReceivePassBomb(_pass);

			if(GC_Multiplayer.OnReceivePassBomb != null){
				GC_Multiplayer.OnReceivePassBomb(_pass);
			}
		}

		/// <summary>
		/// Marks the player finished with a place but leaves f_finish and b_win untouched,
		/// broadcasts a losing finish, and then checks for a lone authoritative survivor. It does
		/// not run the self-finish or all-finished steps.
		/// </summary>
		public void SendForfeit(string _uID){
			if(!this.HasPlayerByID(_uID)){
				return;
			}

			PlayerState _player = this.GetPlayerByID(_uID);

			// Counted before b_finished is set, so the forfeiting player counts itself; of four
			// players, the first to leave gets place 4.
			_player.i_place = this.GetUnfinishedPlayers();
			_player.b_finished = true;

			if(this.OnSendFinish != null){
				this.OnSendFinish(new PUNMessage_SRV_FINISH(){ID = _uID, f_time = this.m_gc.gc_time.f_time, b_win = false});
			}
			
			if(GC_Multiplayer.OnFinish != null){
				GC_Multiplayer.OnFinish(_uID);
			}

            this.GetAuthoritativePlayerIDs();

            for(int k = 0; k < this._a_pIDs.Count; k++){
                string _pID = this._a_pIDs[k];

                if(this.LastManSurvived(_pID)){
                    this.SendFinish(_pID, true);
                }
            }
		}

		/// <summary>
		/// Ends the local in-progress flag before handing control to the main controller's
		/// multiplayer finish.
		/// </summary>
		public void SelfFinish(){
			this.b_inProgress = false;

			this.m_gc.FinishMultiplayer();

			if(GC_Multiplayer.OnSelfFinish != null){
				GC_Multiplayer.OnSelfFinish();
			}
		}

		/// <summary>
		/// Records place, finish time and win flag, broadcasts the finish, and runs SelfFinish when
		/// the player is the local one. When nobody remains unfinished it fills resultData; it then
		/// re-checks for a lone authoritative survivor.
		/// </summary>
		public void SendFinish(string _uID, bool _win){
			if(!this.HasPlayerByID(_uID)){
				return;
			}

			PlayerState _player = this.GetPlayerByID(_uID);

			// Places count down as players drop out: with 3 players the first finisher gets 3, the
			// next 2, and the survivor, finished as a win, gets 1.
			_player.i_place = this.GetUnfinishedPlayers();
			_player.b_finished = true;
			_player.f_finish = this.m_gc.gc_time.f_time;
			_player.b_win = _win;

			Debug.Log(_uID + " " + _win + " " + _player.i_place);

			if(this.OnSendFinish != null){
				this.OnSendFinish(new PUNMessage_SRV_FINISH(){ID = _uID, f_time = this.m_gc.gc_time.f_time, b_win = _win});
			}

			if(GC_Multiplayer.OnFinish != null){
				GC_Multiplayer.OnFinish(_uID);
			}

			if(this.IsSelf(_uID)){
				this.SelfFinish();
			}

			// Builds result slots for places 1..N; a place with no finished holder gets an empty
			// ID and a null player, and these entries are appended to resultData's lists.
			if(this.GetUnfinishedPlayers() == 0){
				ResultData _result = this.resultData;
				CharData _char = PlayerData.Instance.GetCharData(this.selfPlayer.s_cID);

				_result.i_selfPlace = this.selfPlayer.i_place;

				for(int i = 0; i < this.l_players.Count; i++){
				    int _place = i + 1;
				    PlayerState _state = this.l_players.Find(delegate(PlayerState __x) { 
				        return __x.i_place == _place && __x.b_finished; 
				    });
				    
				    _result.l_IDs.Add(_state == null ? string.Empty : _state.s_uID);
				    _result.l_players.Add(_state == null ? null : _state);
				}

				_result.s_cID = this.selfPlayer.s_cID;
				_result.s_sID = this.selfPlayer.s_sID;

				this.b_finished = true;

				Ixnonia.Utils.Callback(GC_Multiplayer.OnAllFinish);
			}

            // The recursive SendFinish call ends because the survivor is then marked finished, so
            // LastManSurvived returns false for them on the next pass.
            this.GetAuthoritativePlayerIDs();

            for(int k = 0; k < this._a_pIDs.Count; k++){
                string _pID = this._a_pIDs[k];

                if(this.LastManSurvived(_pID)){
                    this.SendFinish(_pID, true);
                }
            }
		}

		/// <summary>
		/// Mirrors SendFinish for a remote player but takes the time from the message.
		/// OnReceiveFinish fires even when the ID is unknown, and the result is built only if the
		/// local player is present.
		/// </summary>
		public void ReceiveFinish(PUNMessage_SRV_FINISH _finish){
			if(this.HasPlayerByID(_finish.ID)){
				PlayerState _player = this.GetPlayerByID(_finish.ID);

				_player.i_place = this.GetUnfinishedPlayers();
				_player.b_finished = true;
				_player.f_finish = _finish.f_time;
				_player.b_win = _finish.b_win;

				if(GC_Multiplayer.OnFinish != null){
					GC_Multiplayer.OnFinish(_finish.ID);
				}
			}

			if(GC_Multiplayer.OnReceiveFinish != null){
				GC_Multiplayer.OnReceiveFinish(_finish);
			}

			if(this.GetUnfinishedPlayers() == 0 && this.selfPlayer != null){
				ResultData _result = this.resultData;
				CharData _char = PlayerData.Instance.GetCharData(this.selfPlayer.s_cID);

				_result.i_selfPlace = this.selfPlayer.i_place;

				for(int i = 0; i < this.l_players.Count; i++){
				    int _place = i + 1;
				    PlayerState _state = this.l_players.Find(delegate(PlayerState __x) { 
				        return __x.i_place == _place && __x.b_finished; 
				    });
				    
				    _result.l_IDs.Add(_state == null ? string.Empty : _state.s_uID);
				    _result.l_players.Add(_state == null ? null : _state);
				}

				_result.s_cID = this.selfPlayer.s_cID;
				_result.s_sID = this.selfPlayer.s_sID;

				this.b_finished = true;

				Ixnonia.Utils.Callback(GC_Multiplayer.OnAllFinish);
			}

            this.GetAuthoritativePlayerIDs();

            for(int k = 0; k < this._a_pIDs.Count; k++){
                string _pID = this._a_pIDs[k];

                if(this.LastManSurvived(_pID)){
                    this.SendFinish(_pID, true);
                }
            }
		}

        /// <summary>
        /// Re-ranks players, then, in public matches only, grants account exp (one level-up at
        /// most), character exp and coins by the local player's place. Each reward's parts go into
        /// resultData. Data is saved in every case.
        /// </summary>
        public void CalculateResult(){
            ResultData _result = this.resultData;
            string _uID = this.selfPlayer.s_uID;
            var _list_copy = new List<PlayerState>(this.l_players);

            this.UpdateResultDataRanking();

            _result.s_cID = this.selfPlayer.s_cID;
            _result.s_sID = this.selfPlayer.s_sID;

            CharData _char = PlayerData.Instance.GetCharData(this.selfPlayer.s_cID);

            if(!this.b_private){
                // The first-win bonus applies only to a first place while the daily first-win flag
                // is cached as available.
                var _daily_win = this.selfPlayer.i_place == 1 && DailyRewardController.Instance.b_cachedFirstWin;

                if(_daily_win && ClientServerController.Instance.b_dryRun){
                    PlayerData.Instance.d_firstWin = DailyRewardController.Instance.GetNextFirstWinTime();
                    DailyRewardController.Instance.RefreshFirstWin();
                }

                _result.i_orgLvl = PlayerData.Instance.i_mpLv;
                _result.f_orgExp = PlayerData.Instance.f_mpExp;

                _result.f_exp_gain_org = GameSettings.Instance.GetRewardExp(this.selfPlayer.i_place);
                PlayerData.Instance.AddExp(_result.f_exp_gain_org);

                if(PlayerData.Instance.CanLvlUp()){
                    PlayerData.Instance.LvlUp();
                }

                _result.i_curLvl = PlayerData.Instance.i_mpLv;
                _result.f_curExp = PlayerData.Instance.f_mpExp;

                _result.i_orgCharLvl = _char.i_lvl;
                _result.f_orgCharExp = _char.f_exp;

                _result.f_charExp_gain_org = GameSettings.Instance.GetRewardCharExp(this.selfPlayer.i_place);
                // The multiplied part is an extra amount on top of the base, using the level after
                // any level-up: base 100 with multiplier 0.5 gives 50, so 150 is granted before
                // any first-win bonus.
                _result.f_charExp_gain_mul = _result.f_charExp_gain_org * GameSettings.Instance.GetMPCharExpMultiplier(PlayerData.Instance.i_mpLv);
                
                if(_daily_win){
                    _result.f_charExp_gain_fw = GameSettings.Instance.GetMPCharExp_FW(PlayerData.Instance.i_mpLv);
                }
                else{
                    _result.f_charExp_gain_fw = 0f;
                }

                var _f_charExp_gained = _result.f_charExp_gain_org + _result.f_charExp_gain_mul + _result.f_charExp_gain_fw;
                PlayerData.Instance.AddCharExp(_char.ID, _f_charExp_gained);

                _result.i_curCharLvl = _char.i_lvl;
                _result.f_curCharExp = _char.f_exp;

                _result.f_charExp_gain_ad = _f_charExp_gained;

                _result.i_orgCoin = PlayerData.Instance.i_mpCoins;
                _result.i_coin_gain_org = GameSettings.Instance.GetRewardMPCoins(this.selfPlayer.i_place);
                // Coins follow the same base plus multiplied extra plus first-win pattern, with
                // the multiplied part rounded to an int.
                _result.i_coin_gain_mul = Ixnonia.Utils.RoundToInt(_result.i_coin_gain_org * GameSettings.Instance.GetMPCoinMultiplier(PlayerData.Instance.i_mpLv));
                
                if(_daily_win){
                    _result.i_coin_gain_fw = GameSettings.Instance.GetMPCoin_FW(PlayerData.Instance.i_mpLv);
                }
                else{
                    _result.i_coin_gain_fw = 0;
                }

                var _i_coin_gained = _result.i_coin_gain_org + _result.i_coin_gain_mul + _result.i_coin_gain_fw;
                PlayerData.Instance.i_mpCoins += _i_coin_gained;

                _result.i_coin_gain_ad = _i_coin_gained;

                _result.i_curCoin = PlayerData.Instance.i_mpCoins;
            }

            PlayerData.SaveAndWrite();
        }

        /// <summary>
        /// Sorts a copy of the roster and rewrites i_place on the shared player objects, then
        /// rebuilds resultData with one slot per player and nulls for unfinished ones.
        /// </summary>
        public void UpdateResultDataRanking(){
            var _list_copy = new List<PlayerState>(this.l_players);

            // Order: winners first, then unfinished before finished, then later f_finish first,
            // with equal times ordered by existing place; for example, a winner at 30s, B at 20s
            // and C at 10s rank 1, 2, 3.
            _list_copy.Sort(delegate(PlayerState __a, PlayerState __b) { 
                if(__a.b_win && !__b.b_win){
                    return -1;
                }
                else if(!__a.b_win && __b.b_win){
                    return 1;
                }

                if(!__a.b_finished && __b.b_finished){
                    return -1;
                }
                else if(__a.b_finished && !__b.b_finished){
                    return 1;
                }

                if(__a.f_finish == __b.f_finish){
                    return __a.i_place.CompareTo(__b.i_place);
                }
                return __b.f_finish.CompareTo(__a.f_finish);
            });

            var _list_copy_count = _list_copy.Count;

            for(int i = 0; i < _list_copy_count; i++){
                Debug.Log(_list_copy[i].s_uID + " " + _list_copy[i].b_win + " " + _list_copy[i].i_place);

                // Unfinished players keep their old place but still take up a position, so
                // finished players below them are pushed down.
                if(_list_copy[i].b_finished){
                    _list_copy[i].i_place = i + 1;
                }
            }

            this.resultData.i_selfPlace = this.selfPlayer.i_place;

            this.resultData.l_IDs.Clear();
            this.resultData.l_players.Clear();

            var _count = _list_copy.Count;

            for(int i = 0; i < _count; i++){
                if(_list_copy[i].b_finished){
                    this.resultData.l_IDs.Add(_list_copy[i].s_uID);
                    this.resultData.l_players.Add(_list_copy[i]);
                }
                else{
                    this.resultData.l_IDs.Add(null);
                    this.resultData.l_players.Add(null);
                }
            }
        }


        /// <summary>
        /// Clears the given result and refills it by looking up the finished holder of each place
        /// 1..N, leaving empty and null slots where none exists.
        /// </summary>
        public void UpdateResultDataPlaces(ResultData _result){
            CharData _char = PlayerData.Instance.GetCharData(this.selfPlayer.s_cID);

            _result.i_selfPlace = this.selfPlayer.i_place;

            _result.l_IDs.Clear();
            _result.l_players.Clear();

            for(int i = 0; i < this.l_players.Count; i++){
                int _place = i + 1;
                PlayerState _state = this.l_players.Find(delegate(PlayerState __x) { 
                    return __x.i_place == _place && __x.b_finished; 
                });
                
                _result.l_IDs.Add(_state == null ? string.Empty : _state.s_uID);
                _result.l_players.Add(_state == null ? null : _state);
            }
        }

		public void ReceiveDisconnect(string _uID){
			if(this.b_started && this.b_private){
				
			}
		}

		/// <summary>
		/// Sets the character ID locally before broadcasting it and raising the metadata event.
		/// </summary>
		public void SendChar(string _pID, string _id){
			if(!this.HasPlayerByID(_pID)){
				return;
			}

			this.GetPlayerByID(_pID).s_cID = _id;

			if(this.OnSendChar != null){
				this.OnSendChar(new PUNMessage_SRV_CHAR(){uID = _pID, cID = _id});
			}

			if(GC_Multiplayer.OnSyncMetaData != null){
				GC_Multiplayer.OnSyncMetaData();
			}
		}

		/// <summary>
		/// Requires the local player to be in the roster; the name is set locally, then sent.
		/// </summary>
		public void SendName(string _s){
			this.selfPlayer.s_name = _s;

			if(this.OnSetName != null){
				this.OnSetName(_s);
			}
		}

		/// <summary>
		/// The room and player list are passed by reference, not copied; only the ghost sync list
		/// is built fresh.
		/// </summary>
		public PUNMessage_SRV_REJOIN GetRejoinMsg(){
			PUNMessage_SRV_REJOIN _msg = new PUNMessage_SRV_REJOIN();

			_msg.room = this.room;
			_msg.l_players = this.l_players;
			_msg.l_sync = this.GetCurrentGhostSyncs();

			return _msg;
		}

		public Action OnVoteRestart;

		/// <summary>
		/// Votes at most once per round, since only Restart clears b_votedRestart.
		/// </summary>
		public void SendVoteRestart(){
			if(!this.selfPlayer.b_votedRestart){
				this.selfPlayer.b_votedRestart = true;

				if(this.OnVoteRestart != null){
					this.OnVoteRestart();
				}
			}
		}

		/// <summary>
		/// Steps forward through 1-based indices with wraparound and returns the first unfinished
		/// player found, or null, never the player itself.
		/// </summary>
		public PlayerState GetLastPlayer(PlayerState _player){
			PlayerState _temp_last = null;

			for(int i = 1; i < this.l_players.Count; i++){
				// With 4 players and index 4: i=1 gives 4%4+1=1, i=2 gives 2, i=3 gives 3.
				int _j = (_player.i_index + i - 1) % this.l_players.Count + 1;

				if(!this.HasPlayerByIndex(_j)){
					continue;
				}

				PlayerState _p = this.GetPlayerByIndex(_j);
				
				if(!_p.b_finished){
					_temp_last = _p;

					break;
				}
			}

			return _temp_last;
		}

		/// <summary>
		/// Steps backward through indices with wraparound and returns the first unfinished player,
		/// or null, never the player itself.
		/// </summary>
		public PlayerState GetNextPlayer(PlayerState _player){
			PlayerState _temp_next = null;

			for(int i = 1; i < this.l_players.Count; i++){
				// With 4 players and index 1: i=1 gives 0, wrapped to 4; i=2 gives -1, wrapped to
				// 3.
				int _j = _player.i_index - i;

				if(_j <= 0){
					_j += this.l_players.Count;
				}

				if(!this.HasPlayerByIndex(_j)){
					continue;
				}

				PlayerState _p = this.GetPlayerByIndex(_j);

				if(!_p.b_finished){
					_temp_next = _p;

					break;
				}
			}

			return _temp_next;
		}

		public int GetUnfinishedPlayers(){
			int _finished = 0;

			for(int i = 0; i < this.l_players.Count; i++){
				if(this.l_players[i].b_finished){
					_finished++;
				}
			}

			return this.l_players.Count - _finished;
		}

		/// <summary>
		/// True only when no unfinished player other than _uID exists and _uID itself is not
		/// finished; an ID absent from the roster also passes if everyone else is finished.
		/// </summary>
		public bool LastManSurvived(string _uID){
			for(int i = 0; i < this.l_players.Count; i++){
				if(this.l_players[i].b_finished){
					if(this.l_players[i].s_uID == _uID){
						return false;
					}
				}
				else{
					if(this.l_players[i].s_uID != _uID){
						return false;
					}
				}
			}

			return true;
		}

		public bool IsAuthoritative(string _uID){
			return (this.GetAuthoritativePlayerIDs().Contains(_uID));
		}
		
		public bool IsSelf(string _uID){
			return (_uID == this.s_selfID);
		}

		/// <summary>
		/// The local ID always comes first; on the host, AI and disconnected players are added,
		/// since the host simulates them.
		/// </summary>
		public List<string> GetAuthoritativePlayerIDs(){            
			this._a_pIDs.Clear();

			this._a_pIDs.Add(this.s_selfID);

			if(PUNRoomHandler.Instance.b_isHost){
				var _l_players_count = this.l_players.Count;

				for(int i = 0; i < _l_players_count; i++){
					if(this.l_players[i].b_AI || this.l_players[i].b_disconnected){
						this._a_pIDs.Add(this.l_players[i].s_uID);
					}
				}
			}

			return this._a_pIDs;
		}

		/// <summary>
		/// Like the list above but without the local player, so it is empty on non-host clients.
		/// </summary>
		public List<string> GetAuthoritativeAIIDs(){
			this._a_aIDs.Clear();

			if(PUNRoomHandler.Instance.b_isHost){
				var _l_players_count = this.l_players.Count;

				for(int i = 0; i < _l_players_count; i++){
					if(this.l_players[i].b_AI || this.l_players[i].b_disconnected){
						this._a_aIDs.Add(this.l_players[i].s_uID);
					}
				}
			}

			return this._a_aIDs;
		}

		/// <summary>
		/// Linear scan for the first player with this index; an unknown index is logged as an error
		/// and gives an empty string.
		/// </summary>
		public string GetID(int _index){
			for(int i = 0; i < this.l_players.Count; i++){
				if(this.l_players[i].i_index == _index){
					return this.l_players[i].s_uID;
				}
			}

            Debug.LogError(_index);

			return string.Empty;
		}
	}
}
