/*
 * Drives a Photon multiplayer session from a debug page and relays gameplay traffic between the
 * game controller and the network. The public, private-host and private-join entry methods record
 * the request in connectionParam, tear down any earlier session and start multiplayer. On a
 * successful join they register the local player with the room handler and route outgoing game
 * events to the PUN_Send* methods through AddCallbacks. Incoming events reach PUN_Receive, which
 * branches on the same event codes the senders use; custom payload types are registered with
 * Photon in Start before PUNConnection is initialised. The nested RoomHandler tracks lobby and
 * round state every frame: it mirrors player states into room properties as JSON, fills empty
 * seats with AIs and runs short timers that start, restart or abandon a rejoin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using Ixnonia;
using Newtonsoft.Json;
using ExitGames.Client.Photon;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Singleton assigned in Awake; the nested classes and UI callbacks reach the tester through
/// Instance rather than holding a reference.
/// </summary>
public class PUNConnectionTester : MonoBehaviour {
	public static PUNConnectionTester Instance { get; private set; }
	/// <summary>
	/// Looks up GameController.Instance on every access, so it always reflects the current
	/// controller singleton.
	/// </summary>
	public GameController m_gc { get { return GameController.Instance; } }

	/// <summary>
	/// Debug panel whose widgets are assigned in the Inspector. Open binds every button to the
	/// tester, and the tester's Update ticks this page only while b_open is set.
	/// </summary>
	[System.Serializable] public class Page_PUN {	
		[Space(20f)] public GameObject go_parent;
		public GameObject go_hide;
		[Space(20f)] public UIButtonColors btn_hide;
		public UIButtonColors btn_public;
		public UIButtonColors btn_list;
		public UIButtonColors btn_host_private;
		public UIButtonColors btn_join_private;
		public UIButtonColors btn_start;
		public UIButtonColors btn_dc;
		public UIButtonColors btn_send;
		public UIButtonColors btn_name;
		[Space(20f)] public UIInput input_join;
		public UIInput input_send;
		public UIInput input_name;
		[Space(20f)] public UIButtonColors btn_log;
		public UIButtonColors btn_info;
		public UIButtonColors btn_clear;
		[Space(20f)] public UIButtonColors btn_rehost;
		public UIButtonColors btn_rejoin;
		public UIButtonColors btn_leave;
		public UIButtonColors btn_reconnect;
		public UIButtonColors btn_lost;
		[Space(20f)] public GameObject go_log;
		public UILabel lbl_log;
		public UILabel lbl_name;
		[Space(20f)] public UIGrid grid_name;
		public GameObject prefab_name;
		[Space(20f)] public GameObject go_info;
		public UILabel lbl_info;
		[Space(20f)] public UIButtonColors btn_char;
		public UILabel lbl_char;
		[Space(20f)] public bool b_open;
		[HideInInspector] public string s_log = string.Empty;
		/// <summary>
		/// Holds only the most recent log lines, already wrapped in NGUI color markup by Log.
		/// </summary>
		public List<string> l_logs = new List<string>();

		public PUNConnectionTester tester;

		/// <summary>
		/// Resolves the PUNConnection singleton on each access; s_info reads host and room flags
		/// from it.
		/// </summary>
		public PUNConnection connection { get { return PUNConnection.Instance; } }
		
		/// <summary>
		/// Stores the tester, shows the panel and binds all buttons. Lambdas read input_join,
		/// input_send and input_name when clicked, so they use whatever text is typed at that
		/// moment.
		/// </summary>
		public void Open (PUNConnectionTester _tester) {
			tester = _tester;
			b_open = true;
			go_parent.SetActive(true);
			btn_public.SetCallback(()=>_tester.PUN_Public());
			btn_list.SetCallback(_tester.PUN_List);
			btn_host_private.SetCallback(()=>_tester.PUN_PrivateHost());
			btn_join_private.SetCallback(()=>_tester.PUN_PrivateJoin(input_join.value));
			// The leave and reconnect buttons reuse OnApplicationPause to simulate the app going
			// to the background and coming back.
			btn_leave.SetCallback(()=>PUNConnectionTester.Instance.OnApplicationPause(true));
			btn_reconnect.SetCallback(()=>PUNConnectionTester.Instance.OnApplicationPause(false));
			btn_lost.SetCallback(()=>PUNConnection.Instance.EmulateLostConnection());
			btn_start.SetCallback(_tester.PUN_Start);
			btn_dc.SetCallback(_tester.PUN_Disconnect);
			btn_send.SetCallback(()=>_tester.PUN_Chat(input_send.value));
			btn_log.SetCallback(()=> { go_log.SetActive(true); go_info.SetActive(false); });
			btn_info.SetCallback(()=> { go_info.SetActive(true); go_log.SetActive(false); });

			go_log.SetActive(true); 
			go_info.SetActive(false);

			btn_clear.SetCallback(()=> { s_log = string.Empty; l_logs.Clear(); });
			btn_name.SetCallback(()=>_tester.PUN_SetName(input_name.value));

			// Pre-fills the name field with the device model, so a name is present before the user
			// types one.
			input_name.value = SystemInfo.deviceModel;
			input_join.value = string.Empty;
			go_hide.SetActive(false);
			// Passing the current active state makes the button a toggle: a visible go_hide gives
			// true and is hidden, a hidden one gives false and is shown.
			btn_hide.SetCallback(()=>Hide(go_hide.activeSelf));
			// Rejoin targets the room ID cached by PUNConnection from the last join.
			btn_rejoin.SetCallback(()=>PUNConnectionTester.Instance.PUN_DisconnectAndRejoin(PUNConnection.Instance.s_cachedRoomID));
		}
		public void Close () {
			b_open = false;
			go_parent.SetActive(false);
		}

		/// <summary>
		/// Uses the default color tag. Both overloads return early when DebugOptions.b_mpLog is
		/// off, so nothing reaches the list or the Unity console.
		/// </summary>
		public void Log (string _s) { 
			if (!DebugOptions.b_mpLog) return;
			Log (_s, "aaaaaa"); 
		}
		public void Log (string _s, string _colorCode) { 
			if (!DebugOptions.b_mpLog) return;
			// Caps the list at ten entries; adding an eleventh first drops the oldest at index 0.
			if (l_logs.Count >= 10) l_logs.RemoveAt(0); 
			// NGUI markup "[rrggbb]text[-]" colors the line and then restores the previous color.
			l_logs.Add(string.Format("[{0}]{1}[-]", _colorCode, _s));	
			Debug.Log (_s);
		}
		/// <summary>
		/// Rebuilds only the panels that are visible. Log lines are walked from the end, so the
		/// newest entry is shown first.
		/// </summary>
		public void Update () {
			if (go_info.activeInHierarchy) lbl_info.text = s_info;
			if (go_log.activeInHierarchy) {
				StringBuilder sb = new StringBuilder();
				for (int i = l_logs.Count-1; i >= 0; i--) {
					sb.Append(l_logs[i]);
					sb.Append("\n");
				}
				lbl_log.text = sb.ToString();
				if (GameController.Instance.gc_multiplayer.selfPlayer != null) lbl_name.text = GameController.Instance.gc_multiplayer.selfPlayer.s_name;
				else lbl_name.text = "(Offline)";
			}
			// Linear search over Chars.ids for the local player's character. If nothing matches,
			// the label keeps its previous text.
			if (GameController.Instance.gc_multiplayer.selfPlayer != null) {
				for (int i = 0; i < Chars.ids.Length; i++) {
					if (Chars.ids[i] == GameController.Instance.gc_multiplayer.selfPlayer.s_cID) {
						lbl_char.text = Chars.names[i];
						break;
					}
				}
			} else lbl_char.text = "(Offline)";
			// The hide button is hidden while a multiplayer round is being played and available in
			// every other mode or state.
			btn_hide.gameObject.SetActive(!(GameController.Instance.m_mode == GameMode.Multiplayer && GameController.Instance.m_state == GameState.Playing));
		}
		/// <summary>
		/// Builds a fresh multi-line status report on each read. It shows role and room state, the
		/// region when connected, the Photon user IDs with the local one tagged, and each game
		/// player with their character ID.
		/// </summary>
		public string s_info {
			get {
				string s = string.Empty;

				s += (connection.b_isHost) ? "Host" : "Client";
				s += ": " + ((connection.b_joinedRoom) ? "Playing" : "Standby");
				s += "\n";

				s += "Hosting: " + connection.b_isHost;
				s += "\n\n";

				if (PhotonNetwork.connected) s += "Region: " + PhotonNetwork.CloudRegion;
				s += "\n";

				if (PhotonNetwork.playerList.Length > 0) {
					s += "Connections:";
					for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
						// Players without a user ID are skipped rather than printed as blank
						// lines.
						if (string.IsNullOrEmpty(PhotonNetwork.playerList[i].UserId)) continue;
						s += "\n" + PhotonNetwork.playerList[i].UserId;
						if (PhotonNetwork.playerList[i].UserId == PhotonNetwork.player.UserId) s += " (you)";
					}
				} else s += "Connections: N/A";
				s += "\n\n";

				if (GameController.Instance.gc_multiplayer.l_players.Count > 0) {
					s += "Players: ";
					for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; i++) {
						PlayerState player = GameController.Instance.gc_multiplayer.l_players[i];
						s += "\n" + player.s_uID + ": " + player.s_name;
						// Only the local entry shows PUNConnection's own seat index, found by
						// matching the player's uID against the Photon user ID.
						if (player.s_uID == PhotonNetwork.player.UserId) s += " (you), " + PUNConnection.Instance.i_selfID;
						s += ", " + player.s_cID;
					}
				} else s += "Players: N/A";
				
				return s;
			}
		}

		/// <summary>
		/// Rebuilds the name grid from scratch: old children are destroyed, one prefab copy is made
		/// per player and tinted by seat index, and repositionNow asks the grid to lay them out
		/// again.
		/// </summary>
		public void UpdateNames () {
			NGUITools.DestroyChildren(grid_name.transform);
			for (int i = 0; i < GameController.Instance.gc_multiplayer.l_players.Count; i++) {
				PlayerState state = GameController.Instance.gc_multiplayer.l_players[i];
				var obj = Utils.InstantiateTo<Transform>(grid_name.transform, prefab_name.transform, true);
				obj.GetComponentInChildren<UILabel>().text = state.s_name;
				obj.GetComponentInChildren<UISprite>().color = GameUtils.PlayerIndexToColor(state.i_index);
			}
			grid_name.repositionNow = true;
		}

		public void Hide (bool _b) {
			go_hide.SetActive(!_b);
		}
	}
	public Page_PUN p_pun;

	public Color[] color_players = new Color[]{Color.red, Color.blue, Color.yellow, Color.green};

	private bool b_sync;
	/// <summary>
	/// Set only by the public entry. Lost-connection, start and resume logic read it to decide
	/// whether a public game may continue offline.
	/// </summary>
	private bool b_isPublic = false;
	private bool b_isPrivateHost = false;
	private bool b_isPrivateJoin = false;
	private string s_privateJoinName = string.Empty;
	private bool b_readyReconnect;

	/// <summary>
	/// Remembers the last connection request so PUN_Left can replay it once the master server is
	/// reached again. The type field selects which entry method is called again.
	/// </summary>
	[System.Serializable] public class ConnectionParam {
		public string ID;
		public string cID;
		public string sID;
		public Action a_fail;
		public Action a_notfound;
		public MPType type;
		
	}
	/// <summary>
	/// Replaced on every connect request. It is set to null once a round starts, on a deliberate
	/// disconnect and on lost connection, which turns off the automatic replay.
	/// </summary>
	public ConnectionParam connectionParam = new ConnectionParam();

	#region PUN
	
	/// <summary>
	/// Connects to the master server first when neither connected nor connecting, then calls itself
	/// again only if that connection succeeds.
	/// </summary>
	public void PUN_List () {
		if (!PhotonNetwork.connectedAndReady && !PhotonNetwork.connecting) {
			PUNConnection.Instance.ConnectToMaster(_b=>{
				if (_b) PUN_List();
			});
			return;
		}
		// While a connection attempt is still in progress, the call returns without logging
		// anything.
		if (!PhotonNetwork.connectedAndReady) return;
		p_pun.Log(string.Format("No. of live rooms: {0} \nNo. of players: {1}", PhotonNetwork.countOfRooms, PhotonNetwork.countOfPlayers));
	}

	/// <summary>
	/// Empty cID and sID defaults are passed through unchanged to GetCharData and the room handler.
	/// </summary>
	public void PUN_Public (string _cID = "", string _sID = "", Action _fail = null) {
		connectionParam = new ConnectionParam();
		connectionParam.cID = _cID;
		connectionParam.sID = _sID;
		connectionParam.a_fail = _fail;
		connectionParam.type = MPType.Public;

		// Leaving comes first because PUN_Leave ends with LeaveMultiplayer and clears the send
		// callbacks. StartMultiplayer must run after it, or the new session would be torn down
		// straight away.
		PUN_Leave();
		m_gc.StartMultiplayer();

		b_isPublic = true;
		b_isPrivateHost = false;
		b_isPrivateJoin = false;

		// The name and character data are captured now and read later inside the asynchronous join
		// callback.
		var name = PlayerData.Instance.s_name;
		var _char = PlayerData.Instance.GetCharData(_cID);
		PUNConnection.Instance.FindPublicAndJoin(_b => {
			if (_b) {
				p_pun.Log("Tester: Joined public room: " + PUNConnection.Instance.s_cachedRoomID);
				// PUNConnection decides whether this client created the room. A host registers at
				// seat 1, while a client registers at its assigned i_selfID.
				if (PUNConnection.Instance.b_isHost) PUNRoomHandler.Instance.JoinedAsHost(PUNConnection.Instance.s_cachedRoomID, PhotonNetwork.player.UserId, name, PUNConnection.Instance.i_selfID, _cID, _sID, _char.i_lvl, false);
				else {
					var ht = PhotonNetwork.room.CustomProperties;
					PUNRoomHandler.Instance.JoinedAsClient(PUNConnection.Instance.s_cachedRoomID, PhotonNetwork.player.UserId, name, PUNConnection.Instance.i_selfID, _cID, _sID, _char.i_lvl, false);
				}
				p_pun.UpdateNames();

				// Outgoing gameplay events are routed to the network only after the join succeeds,
				// so nothing is sent while the client is not in a room.
				AddCallbacks();
			} else {
				p_pun.Log("Tester: Failed to find or create public room");
				// On failure no callbacks are attached and the caller is told through _fail.
				Utils.Callback(_fail);
			}
		});
	}
	/// <summary>
	/// Same sequence as PUN_Public, but always as host of a private room, with the private flag
	/// passed to the room handler.
	/// </summary>
	public void PUN_PrivateHost (string _cID = "", string _sID = "", Action _fail = null) {
		connectionParam = new ConnectionParam();
		connectionParam.cID = _cID;
		connectionParam.sID = _sID;
		connectionParam.a_fail = _fail;
		connectionParam.type = MPType.Host;

		PUN_Leave();
		m_gc.StartMultiplayer();

		b_isPublic = false;
		b_isPrivateHost = true;
		b_isPrivateJoin = false;

		var name = PlayerData.Instance.s_name;
		var _char = PlayerData.Instance.GetCharData(_cID);
		PUNConnection.Instance.HostPrivate((_success, _s) => {
			if (_success) {
				p_pun.Log("Tester: Hosted private room: " + PUNConnection.Instance.s_cachedRoomID);
				PUNRoomHandler.Instance.JoinedAsHost(PUNConnection.Instance.s_cachedRoomID, PhotonNetwork.player.UserId, name, PUNConnection.Instance.i_selfID, _cID, _sID, _char.i_lvl, true);
				// Puts the new room ID into the join field so it can be read off the panel and
				// shared.
				p_pun.input_join.value = PUNConnection.Instance.s_cachedRoomID;
				p_pun.UpdateNames();
				AddCallbacks();
			} else {
				p_pun.Log("Tester: Failed to create private server");
				Utils.Callback(_fail);
			}
		});
	}
	/// <summary>
	/// Besides the success and failure callback, JoinPrivate takes a separate room-not-found
	/// callback, which is forwarded to _notFound.
	/// </summary>
	public void PUN_PrivateJoin (string _ID, string _cID = "", string _sID = "", Action _fail = null, Action _notFound = null) {
		connectionParam = new ConnectionParam();
		connectionParam.ID = _ID;
		connectionParam.cID = _cID;
		connectionParam.sID = _sID;
		connectionParam.a_fail = _fail;
		connectionParam.a_notfound = _notFound;
		connectionParam.type = MPType.Join;

		PUN_Leave();
		m_gc.StartMultiplayer();

		b_isPublic = false;
		b_isPrivateHost = false;
		b_isPrivateJoin = true;
		s_privateJoinName = _ID;
		
		var name = PlayerData.Instance.s_name;
		var _char = PlayerData.Instance.GetCharData(_cID);
		PUNConnection.Instance.JoinPrivate(_ID, _b => {
			if (_b) {
				p_pun.Log("Tester: Joined private room: " + PUNConnection.Instance.s_cachedRoomID);
				PUNRoomHandler.Instance.JoinedAsClient(PUNConnection.Instance.s_cachedRoomID, PhotonNetwork.player.UserId, name, PUNConnection.Instance.i_selfID, _cID, _sID, _char.i_lvl, true);
				p_pun.UpdateNames();
				AddCallbacks();
			} else {
				p_pun.Log("Tester: Failed to join private server");
				Utils.Callback(_fail);
			}
		}, ()=>{
			p_pun.Log("Tester: room not found");
			Utils.Callback(_notFound);
		});
	}

	/// <summary>
	/// Clears room state and send callbacks and leaves multiplayer before disconnecting. The rejoin
	/// itself is started only from the disconnect completion callback.
	/// </summary>
	public void PUN_DisconnectAndRejoin (string _ID, Action _success = null, Action _failure = null, Action _room_not_found = null) {
		PUNRoomHandler.Instance.Reset();
		p_pun.UpdateNames();

		RemoveCallbacks();
		// Passes false where PUN_Leave and PUN_Disconnect pass true.
		m_gc.gc_multiplayer.Reset(false);
		m_gc.LeaveMultiplayer();

		p_pun.Log("Disconnect and rejoin: " + PhotonNetwork.connectionStateDetailed);
		PUNConnection.Instance.Disconnect(false, ()=>{
			PUN_ReJoin(_ID, _success, _failure, _room_not_found);
		});
	}

	/// <summary>
	/// A successful Rejoin does not yet report success to the caller. It only arms a five-second
	/// rejoin timeout and stores the callbacks. Success is fired from Update once a cached rejoin
	/// message is present, and the room handler's timeout fires failure instead if that takes too
	/// long.
	/// </summary>
	public void PUN_ReJoin (string _ID, Action _success = null, Action _lost_connection = null, Action _room_not_found = null) {
		p_pun.Log("Rejoin");
		PUNConnection.Instance.Rejoin(_ID, ()=>{
			p_pun.Log("Tester: Rejoined room: " + PUNConnection.Instance.s_cachedRoomID);
			p_pun.UpdateNames();

			PUNRoomHandler.Instance.RejoinTimeout(5f);
			AddCallbacks();

			_a_rejoin_success = _success;
			_a_rejoin_failure = _lost_connection;
		}, ()=>{
			// Both failure branches reset multiplayer and clear any stored rejoin callbacks, so a
			// later timeout cannot fire them again.
			m_gc.ResetMultiplayer();
			p_pun.Log("Tester: Failed to rejoin server");
			Utils.Callback(_lost_connection);

			_a_rejoin_success = null;
			_a_rejoin_failure = null;
		}, ()=>{
			m_gc.ResetMultiplayer();
			p_pun.Log("Tester: Failed to rejoin server");
			Utils.Callback(_room_not_found);

			_a_rejoin_success = null;
			_a_rejoin_failure = null;
		});
	}

	/// <summary>
	/// Full teardown that keeps connectionParam, so a PUN_Left notification after this can still
	/// replay the last request.
	/// </summary>
	public void PUN_Leave () {
		PUNConnection.Instance.Leave();
		PUNRoomHandler.Instance.Reset();
		p_pun.UpdateNames();

		RemoveCallbacks();
		m_gc.gc_multiplayer.Reset(true);
		m_gc.LeaveMultiplayer();
	}

	/// <summary>
	/// Nulls connectionParam before disconnecting so the later left notification does not
	/// reconnect. It then resets room, callbacks and multiplayer state.
	/// </summary>
	public void PUN_Disconnect () {
		connectionParam = null;
		PUNConnection.Instance.Disconnect(false, ()=>{});
		PUNRoomHandler.Instance.Reset();
		p_pun.UpdateNames();

		RemoveCallbacks();
		m_gc.gc_multiplayer.Reset(true);
		m_gc.ResetMultiplayer();
	}

	/// <summary>
	/// Prefixes the local player's name, logs the line locally in black and sends the message
	/// serialized as JSON text. This requires selfPlayer to exist.
	/// </summary>
	public void PUN_Chat (string _s) {
		string dStr = string.Format("{0}: {1}", m_gc.gc_multiplayer.selfPlayer.s_name, _s);
		p_pun.Log(dStr, "000000");

		var msg = new PUNMessage_MSG();
		msg.chat = dStr;

		PUNConnection.Instance.Send(JsonConvert.SerializeObject(msg), _b=>{
			if (!_b) p_pun.Log("Tester: Failed to send chat message");
		});
	}

	/// <summary>
	/// Renames the local player in the game controller, then pushes the updated state to the room
	/// handler under the local ID.
	/// </summary>
	public void PUN_SetName (string _s) {
		m_gc.gc_multiplayer.selfPlayer.s_name = _s;
		PUNRoomHandler.Instance.UpdateUserEntry(m_gc.gc_multiplayer.s_selfID, m_gc.gc_multiplayer.selfPlayer);
	}

	#endregion

	#region PUN_Callback
	/// <summary>
	/// Stored by PUN_ReJoin and consumed either by Update when the rejoin message is applied or by
	/// the room handler's timeout; whichever runs first clears both.
	/// </summary>
	public System.Action _a_rejoin_success;
	public System.Action _a_rejoin_failure;
	/// <summary>
	/// Set by event 13 and cleared by Update once the rejoin has been applied.
	/// </summary>
	private PUNMessage_SRV_REJOIN _cached_rejoin;

	/// <summary>
	/// Dispatches a received event by its code (_b) with its payload (_o) and the sender's actor
	/// number (_i). Each code matches a Send or SendTo call elsewhere in this class, and unknown
	/// codes are ignored.
	/// </summary>
	public void PUN_Receive (byte _b, object _o, int _i) {
		if (_b == 0) {
			// Code 0 carries JSON text, which may hold a chat line, host ghost syncs or both.
			PUNMessage_MSG msg = JsonConvert.DeserializeObject<PUNMessage_MSG>(_o.ToString());
			PhotonPlayer player = PhotonPlayer.Find(_i);
			if (!string.IsNullOrEmpty(msg.chat)) p_pun.Log(msg.chat, "000000");
			if (msg.host_ghost_syncs != null) m_gc.gc_multiplayer.SyncGhosts(msg.host_ghost_syncs);
		}

		else if (_b == 1) {
			// Codes 1, 6 and 8 through 11 arrive as the custom types registered in Start, so a
			// direct cast is enough.
			PUNMessage_SYNC sync = (PUNMessage_SYNC)_o;
			GhostData ghostData = sync.ghostData;
			m_gc.gc_multiplayer.ReceiveGhostData(m_gc.gc_multiplayer.GetID(ghostData.index), ghostData);
		}

		else if (_b == 2) {
			// Code 2 carries the start time as a double.
			double _time = (double)_o;
			m_gc.gc_multiplayer.Start(_time, PUNConnection.Instance.s_cachedRoomID);
			p_pun.Log("Started at: " + _time);
		}

		else if (_b == 6) {
			PUNMessage_SKILL sync = (PUNMessage_SKILL)_o;
			PhotonPlayer player = PhotonPlayer.Find(_i);
			m_gc.gc_multiplayer.ReceiveSkill(sync);
			p_pun.Log("Skill: " + sync.ID);
		}

		else if (_b == 13) {
			// Code 13 is JSON text from PUN_SendRejoin. It is only cached here and applied in
			// Update once the rejoin timeout flag is set and the network time is valid.
			string _json = (string)_o;
			var _rejoin = JsonConvert.DeserializeObject<PUNMessage_SRV_REJOIN>(_json);
			_cached_rejoin = _rejoin;
			p_pun.Log("Rejoin Received");
		}

		else if (_b == 8) {
			// A client starting a round clears connectionParam so a later left notification does
			// not rejoin a lobby.
			PUNMessage_SRV_START sync = (PUNMessage_SRV_START)_o;
			PUNRoomHandler.Instance.StartAsClient(sync.time);
			connectionParam = null;
			m_gc.Start_Survival(sync.time, PUNConnection.Instance.s_cachedRoomID);
			p_pun.Log("Started at: " + sync.time);
		}

		else if (_b == 14) {
			// Code 14 reuses the start payload type for a restart.
			PUNMessage_SRV_START sync = (PUNMessage_SRV_START)_o;
			PUNRoomHandler.Instance.RestartAsClient(sync.time);
			m_gc.Restart_Survival(sync.time, PUNConnection.Instance.s_cachedRoomID);
			p_pun.Log("Restarted at: " + sync.time);
		}

		else if (_b == 9) {
			PUNMessage_SRV_PASS_STONE sync = (PUNMessage_SRV_PASS_STONE)_o;
			m_gc.gc_surv.ReceivePassStone(sync);
			p_pun.Log("Pass stone: " + sync.i_from + ", " + sync.i_to);
		}

		else if (_b == 10) {
			PUNMessage_SRV_PASS_BOMB sync = (PUNMessage_SRV_PASS_BOMB)_o;
			m_gc.gc_surv.ReceivePassBomb(sync);
			p_pun.Log("Pass bomb: " + sync.i_from + ", " + sync.i_to);
		}

		else if (_b == 11) {
			PUNMessage_SRV_FINISH sync = (PUNMessage_SRV_FINISH)_o;
			m_gc.gc_multiplayer.ReceiveFinish(sync);
			p_pun.Log("Finish: " + sync.ID);
		}

		else if (_b == 15) {
			// Code 15 carries the voter's user ID. Unknown IDs are ignored, but the restart check
			// runs either way.
			string s = _o.ToString();
			if (m_gc.gc_multiplayer.HasPlayerByID(s)) {
				m_gc.gc_multiplayer.GetPlayerByID(s).b_votedRestart = true;
			}
			PUNRoomHandler.Instance.CheckRestart();
		}
	}

	/// <summary>
	/// Forwards the join to the room handler first so the name grid is rebuilt from the updated
	/// player list.
	/// </summary>
	public void PUN_ClientConnected (PhotonPlayer _player) {
		p_pun.Log(string.Format("Tester: Client connected: {0}", _player.UserId));
		PUNRoomHandler.Instance.ClientConnected(_player);
		p_pun.UpdateNames();
	}

	/// <summary>
	/// Lets the room handler remove or mark the player before the name grid is rebuilt.
	/// </summary>
	public void PUN_ClientDisconnected (PhotonPlayer _player) {
		p_pun.Log(string.Format("Tester: Client disconnected: {0}", _player.UserId));
		PUNRoomHandler.Instance.ClientDisconnected(_player);
		p_pun.UpdateNames();
	}

	public void PUN_ClientActivityChanged (PhotonPlayer _player) {

	}
	#endregion

	#region Survival
	/// <summary>
	/// Ghost movement sync is sent as code 1. It is skipped entirely once the game runs locally.
	/// </summary>
	private void PUN_Send (PUNMessage_SYNC _data) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(1, _data, _b=>{
			if (!_b) p_pun.Log("Failed to send move");
		});
	}

	/// <summary>
	/// Clears connectionParam so no automatic reconnect follows. It then picks a response based on
	/// whether the round has started and whether the local player has finished.
	/// </summary>
	private void PUN_LostConnection () {
		connectionParam = null;
		p_pun.Log("Lost Connection");
		if (!PUNRoomHandler.Instance.b_started) {
			UIController_MP.Instance.Lobby_Fail();
		} else {
			// A public game where the authoritative player ID count equals the full player count
			// keeps running offline by switching the room handler to local.
			if (b_isPublic && GameController.Instance.gc_multiplayer.GetAuthoritativePlayerIDs().Count == GameController.Instance.gc_multiplayer.l_players.Count) {
				PUNRoomHandler.Instance.b_isLocal = true;
			} else {
				// An unfinished player gets the lost-connection screen, and a finished private
				// player gets the disconnect screen. A finished public player gets nothing.
				if (!GameController.Instance.gc_multiplayer.selfPlayer.b_finished) UIController_MP.Instance.Game_Lost_Connection();
				else if (!b_isPublic && GameController.Instance.gc_multiplayer.selfPlayer.b_finished) UIController_MP.Instance.Game_Disconnect();
				else return;	//public room, game has finished
			}

		}
	}

	/// <summary>
	/// Host-only lobby helper that fills empty seats with AIs before the round starts.
	/// </summary>
	public void PUN_PsuedoStart () {
		if (PUNConnection.Instance.b_isHost && !m_gc.gc_multiplayer.b_started) {
			// Seats are capped at four. With one player and a debug maximum of 2 AIs, min(2, 3)
			// adds two AIs.
			PUNRoomHandler.Instance.AddAIs(Mathf.Min(DebugSettings.Instance.i_maxAI, 4-m_gc.gc_multiplayer.l_players.Count), true);
		}
	}

	/// <summary>
	/// Host only, and only once per round.
	/// </summary>
	public void PUN_Start () {
		if (PUNConnection.Instance.b_isHost && !m_gc.gc_multiplayer.b_started) {
			// A public room meeting the authoritative-count condition drops the network connection
			// and runs locally. Any other room is closed to new players before the start.
			if (b_isPublic && GameController.Instance.gc_multiplayer.GetAuthoritativePlayerIDs().Count == GameController.Instance.gc_multiplayer.l_players.Count) {
				if (PhotonNetwork.connectionState == ConnectionState.Connected) PUNConnection.Instance.Disconnect(false, ()=>{});
				PUNRoomHandler.Instance.b_isLocal = true;
			} else {
				PUNConnection.Instance.SetOpen(false);
			}

			// The start time is Photon's shared network clock cast to float, and the same value
			// drives the room handler, the survival sync and the local start.
			float t = (float)PhotonNetwork.time;
			PUNRoomHandler.Instance.StartAsHost(t);
			var sync = m_gc.gc_surv.StartAsHost(t);
			if (!PUNRoomHandler.Instance.b_isLocal) {
				for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) {
					// Only other players with a room-handler entry, where GetPlayerEntry returns
					// something other than -1, are sent the start message as code 8.
					if (PUNRoomHandler.Instance.GetPlayerEntry(PhotonNetwork.otherPlayers[i].userId) != -1) {
						PUNConnection.Instance.SendTo(8, sync, PhotonNetwork.otherPlayers[i], _b => { 
							p_pun.Log("Started game at: " + PhotonNetwork.time);
						});
					}
				}
			}
			connectionParam = null;
			m_gc.Start_Survival(t, PUNConnection.Instance.s_cachedRoomID);
		}
	}

	public void PUN_Restart () {
		if (PUNConnection.Instance.b_isHost && m_gc.gc_multiplayer.b_started) {
			float t = (float)PhotonNetwork.time;
			PUNRoomHandler.Instance.RestartAsHost(t);
			// Disconnected players are turned into AIs before the restart sync is built, so the
			// restarted round has no empty human seats.
			PUNRoomHandler.Instance.ReplaceDisconnectedWithAIs();
			var sync = m_gc.gc_surv.StartAsHost(t);
			// Restart is broadcast as code 14 with the same survival sync type used for starting.
			PUNConnection.Instance.Send(14, sync, _b => { 
				p_pun.Log("restarted game at: " + PhotonNetwork.time);
			});
			m_gc.Restart_Survival(t, PUNConnection.Instance.s_cachedRoomID);
		}
	}

	/// <summary>
	/// Skill, pass-stone, pass-bomb and finish messages go out as codes 6, 9, 10 and 11. Each is
	/// dropped while the game runs locally, and a failed send is only logged.
	/// </summary>
	public void PUN_SendSkill (PUNMessage_SKILL _skill) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(6, _skill, _b=>{
			if (!_b) p_pun.Log("Failed to send skill");
		});
	}

	public void PUN_SendPassStone (PUNMessage_SRV_PASS_STONE _pass) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(9, _pass, _b=>{
			if (!_b) p_pun.Log("Failed to send pass stone");
		});
	}
	public void PUN_SendPassBomb (PUNMessage_SRV_PASS_BOMB _pass) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(10, _pass, _b=>{
			if (!_b) p_pun.Log("Failed to send pass stone");
		});
	}
	public void PUN_SendFinish (PUNMessage_SRV_FINISH _finish) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(11, _finish, _b=>{
			if (!_b) p_pun.Log("Failed to send finish");
		});
		// After sending a finish, the local player's state is pushed to the room handler so its
		// entry reflects the change.
		PUNRoomHandler.Instance.UpdateUserEntry(m_gc.gc_multiplayer.s_selfID, m_gc.gc_multiplayer.selfPlayer);
	}

	/// <summary>
	/// Character changes are sent as code 12, which has no branch in PUN_Receive here.
	/// </summary>
	public void PUN_SendChar (PUNMessage_SRV_CHAR _char) {
		if (PUNRoomHandler.Instance.b_isLocal) return;
		PUNConnection.Instance.Send(12, _char, _b=>{
			if (!_b) p_pun.Log("Failed to send finish");
		});
		PUNRoomHandler.Instance.UpdateUserEntry(m_gc.gc_multiplayer.s_selfID, m_gc.gc_multiplayer.selfPlayer);
	}

	/// <summary>
	/// Looks up the Photon player by user ID. If no player matches, nothing is sent.
	/// </summary>
	public void PUN_SendRejoin (string _uID, PUNMessage_SRV_REJOIN _rejoin) {
		PhotonPlayer targetPlayer = null;
		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			if (PhotonNetwork.playerList[i].UserId == _uID) {
				targetPlayer = PhotonNetwork.playerList[i];
				break;
			}
		}
		// The rejoin payload is sent as JSON text under code 13, matching the string branch in
		// PUN_Receive.
		string json = JsonConvert.SerializeObject(_rejoin);
		if (targetPlayer != null) {
			PUNConnection.Instance.SendTo(13, json, targetPlayer, _b=>{
				if (!_b) p_pun.Log("Failed to send rejoin");
			});
		}
	}

	/// <summary>
	/// Sends the local ID as code 15, pushes the local state to the room handler and evaluates the
	/// restart vote locally as well.
	/// </summary>
	public void PUN_VoteRestart () {
		PUNConnection.Instance.Send(15, m_gc.gc_multiplayer.s_selfID, _b=>{
			if (!_b) p_pun.Log("Failed to send finish");
		});
		PUNRoomHandler.Instance.UpdateUserEntry(m_gc.gc_multiplayer.s_selfID, m_gc.gc_multiplayer.selfPlayer);
		PUNRoomHandler.Instance.CheckRestart();
	}
	#endregion

	/// <summary>
	/// Called when PUNConnection reports leaving. If a request is remembered, the next
	/// master-server connection replays it through the matching entry method with the same
	/// arguments.
	/// </summary>
	public void PUN_Left () {
		Debug.Log("PUN_LEFT " + (connectionParam != null));
		if (connectionParam != null) {
			// The lambda reads connectionParam when it runs rather than now. Each replayed entry
			// call builds a new connectionParam with the same values.
			PUNConnection.Instance._a_OnConnectedToMaster = ()=>{
				if (connectionParam.type == MPType.Public) {
					PUN_Public(connectionParam.cID, connectionParam.sID, connectionParam.a_fail);
				}
				else if (connectionParam.type == MPType.Host) {
					PUN_PrivateHost(connectionParam.cID, connectionParam.sID, connectionParam.a_fail);
				}
				else if (connectionParam.type == MPType.Join) {
					PUN_PrivateJoin(connectionParam.ID, connectionParam.cID, connectionParam.sID, connectionParam.a_fail, connectionParam.a_notfound);
				}
			};
		}
	}

	public void addListeners () {
	}

	public void removeListeners () {
	}

	/// <summary>
	/// true means going to the background: a lobby that has not started is cancelled. false means
	/// resuming: a game in progress either continues offline or asks the UI to reconnect.
	/// </summary>
	public void OnApplicationPause (bool _b) {
		if (_b) { //disconnect
			if (PUNConnection.Instance.b_joinedRoom && !PUNRoomHandler.Instance.b_started) {	//not started yet
				UIController_MP.Instance.Lobby_Cancel();
			}
		} else {
			if (GameController.Instance.gc_multiplayer.b_inProgress) {
				// Same offline fallback as PUN_Start and PUN_LostConnection: a public game whose
				// authoritative count equals the player count drops the connection and runs
				// locally.
				if (b_isPublic && GameController.Instance.gc_multiplayer.GetAuthoritativePlayerIDs().Count == GameController.Instance.gc_multiplayer.l_players.Count) {
					if (PhotonNetwork.connectionState == ConnectionState.Connected) PUNConnection.Instance.Disconnect(false, ()=>{});
					PUNRoomHandler.Instance.b_isLocal = true;
				} else {
					// Any other game in progress asks to reconnect to the room recorded as in
					// progress.
					UIController_MP.Instance.Game_Reconnect(GameController.Instance.gc_multiplayer.s_inProgressRoom);
				}

			}
		}
	}
	
	/// <summary>
	/// Instance is set in Awake so other components can use it from their own Start.
	/// </summary>
	private void Awake () {
		Instance = this;
	}

	private void Start () {
		addListeners();

		//pun
		PhotonPeer.RegisterType(typeof(PUNMessage_SYNC), 238, PUNMessage_SYNC.Serialize, PUNMessage_SYNC.Deserialize);
		// Each message type is registered with a distinct custom type code and its serializer
		// pair. Registration happens before Init so the payloads can be sent and decoded, and the
		// codes must match on every peer.
		PhotonPeer.RegisterType(typeof(PUNMessage_SKILL), 244, PUNMessage_SKILL.Serialize, PUNMessage_SKILL.Deserialize);
		PhotonPeer.RegisterType(typeof(PUNMessage_SRV_CHAR), 243, PUNMessage_SRV_CHAR.Serialize, PUNMessage_SRV_CHAR.Deserialize);
		PhotonPeer.RegisterType(typeof(PUNMessage_SRV_FINISH), 242, PUNMessage_SRV_FINISH.Serialize, PUNMessage_SRV_FINISH.Deserialize);
		PhotonPeer.RegisterType(typeof(PUNMessage_SRV_PASS_BOMB), 241, PUNMessage_SRV_PASS_BOMB.Serialize, PUNMessage_SRV_PASS_BOMB.Deserialize);
		PhotonPeer.RegisterType(typeof(PUNMessage_SRV_PASS_STONE), 240, PUNMessage_SRV_PASS_STONE.Serialize, PUNMessage_SRV_PASS_STONE.Deserialize);
		PhotonPeer.RegisterType(typeof(PUNMessage_SRV_START), 239, PUNMessage_SRV_START.Serialize, PUNMessage_SRV_START.Deserialize);

		// Connects PUNConnection's event, player, lost-connection, property-change and left
		// notifications to this class. Property changes go straight to the room handler.
		PUNConnection.Instance.Init(
			(_b, _o, _i) => PUN_Receive(_b, _o, _i),
			(_p) => PUN_ClientConnected(_p),
			(_p) => PUN_ClientDisconnected(_p),
			(_p) => PUN_ClientActivityChanged(_p),
			()=> PUN_LostConnection(),
			(ht)=>{ p_pun.Log("Tester: Syncing meta datas"); PUNRoomHandler.Instance.HandlePropertyChanges(ht); },
			()=>PUN_Left()
		);
		// Photon-side log messages flow into the same debug log with a prefix.
		PUNConnection.Instance._a_log = (s)=>{ p_pun.Log("Photon: " + s); };
		// The page opens last, after every delegate is in place.
		p_pun.Open(this);
	}

	private void OnDestroy () {
		removeListeners();
	}

	/// <summary>
	/// Routes the game controller's outgoing multiplayer hooks to the network send methods; called
	/// only after a successful join or rejoin.
	/// </summary>
	private void AddCallbacks () {
		m_gc.gc_multiplayer.OnSendGhostData = PUN_Send;
		m_gc.gc_multiplayer.OnSendSkill = PUN_SendSkill;
		m_gc.gc_multiplayer.OnSendPassStone = PUN_SendPassStone;
		m_gc.gc_multiplayer.OnSendPassBomb = PUN_SendPassBomb;
		m_gc.gc_multiplayer.OnSendFinish = PUN_SendFinish;
		m_gc.gc_multiplayer.OnSendChar = PUN_SendChar;
		m_gc.gc_multiplayer.OnSetName = PUN_SetName;
		m_gc.gc_multiplayer.OnVoteRestart = PUN_VoteRestart;
	}

	/// <summary>
	/// Nulls every hook set by AddCallbacks so nothing is sent after leaving or disconnecting.
	/// </summary>
	private void RemoveCallbacks () {
		m_gc.gc_multiplayer.OnSendGhostData = null;
		m_gc.gc_multiplayer.OnSendSkill = null;
		m_gc.gc_multiplayer.OnSendPassStone = null;
		m_gc.gc_multiplayer.OnSendPassBomb = null;
		m_gc.gc_multiplayer.OnSendFinish = null;
		m_gc.gc_multiplayer.OnSendChar = null;
		m_gc.gc_multiplayer.OnSetName = null;
		m_gc.gc_multiplayer.OnVoteRestart = null;
	}

	/// <summary>
	/// Ticks the debug page, counts down the pending timeouts and applies a cached rejoin once it
	/// is allowed.
	/// </summary>
	private void Update () {
		if (p_pun.b_open) p_pun.Update();

		// Iterates backwards so RemoveAt does not skip the next entry. With timers of 0.5 and 2.0
		// and a deltaTime of 0.6, the first fires and is removed, and the second drops to 1.4.
		for (int i = _l_timeout.Count-1; i >= 0; i--) {
			if (_l_timeout == null) {
				_l_timeout.RemoveAt(i);
				_f_timeout.RemoveAt(i);
			} else {
				_f_timeout[i] -= Time.deltaTime;
				if (_f_timeout[i] <= 0f) {
					_l_timeout[i]();
					_l_timeout.RemoveAt(i);
					_f_timeout.RemoveAt(i);
				}
			}
		}

		//rejoin
		if (_cached_rejoin != null && (PUNRoomHandler.Instance.b_rejoin_timeout && PhotonNetwork.time > 0)) {
			// A rejoin is applied only when the rejoin message has arrived, the room handler's
			// rejoin timeout flag is still set and the network time is positive. It then fires the
			// success callback once and clears everything.
			PUNRoomHandler.Instance.RejoinAsClient(PhotonNetwork.player.UserId);
			m_gc.Rejoin_Survival(PUNConnection.Instance.s_cachedRoomID, _cached_rejoin);

			Utils.Callback(_a_rejoin_success);
			_a_rejoin_success = null;
			_a_rejoin_failure = null;

			_cached_rejoin = null;
		}
	}

	/// <summary>
	/// Adds to both parallel lists together so indices in Update stay aligned.
	/// </summary>
	private void AddTimeout (float _t, System.Action _a) {
		_l_timeout.Add(_a);
		_f_timeout.Add(_t);
	}

	//DEBUG------------------
	[ContextMenu("Debug")] void d_debug () {
		var ps = m_gc.gc_save.LoadMP();
		if (ps == null) {
			Debug.LogError("No mp save");
			return;
		}
		
	}

	//ROOM HANDLER--------------------
	private static JsonSerializerSettings _jss = new JsonSerializerSettings() {
		NullValueHandling = NullValueHandling.Ignore
	};
	/// <summary>
	/// Per-session lobby and round state. Its Update counts down the rejoin, start and restart
	/// timers and fills public lobbies with AIs while hosting.
	/// </summary>
	[System.Serializable] public class RoomHandler {
		public bool b_isLocal;

		public bool b_started;
		public float f_readyStart;
		public float f_readyRestart;
		public bool b_private;

		public bool b_rejoin_timeout;
		/// <summary>
		/// Seconds left in the rejoin window. The initial value is replaced whenever RejoinTimeout
		/// arms the window.
		/// </summary>
		private float f_rejoin_timeout = 3f;

		/// <summary>
		/// Random delay before the next AI autofill, re-rolled from GameSettings on reset, whenever
		/// a client connects before the start, and after each AI is added.
		/// </summary>
		private float f_addAI_timer;
		/// <summary>
		/// Counts AIs added since the last Reset; it forms the "ai_N" user ID and picks the debug
		/// character slot.
		/// </summary>
		private int _i_AI;

		public GC.GC_Multiplayer gc_mp { get { return GameController.Instance.gc_multiplayer; } }

		/// <summary>
		/// Local mode counts as hosting, so an offline game keeps running host-side logic.
		/// </summary>
		public bool b_isHost { get { return PUNConnection.Instance.b_isHost || b_isLocal; } }
		
		public void Reset () {
			b_started = false;
			b_isLocal = false;
			f_addAI_timer = Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
			_i_AI = 0;
		}

		//from user
		public void JoinedAsHost (string _rID, string _uID, string _name, int _ID, string _cID, string _sID, int _cLvl, bool _private) {
			b_private = _private;
			gc_mp.b_private = _private;
			gc_mp.s_selfID = _uID;
			// The host always takes seat 1. Its state is published under its own user ID, followed
			// by the full player list.
			gc_mp.AddPlayer(new PlayerState{s_uID = _uID, s_name = _name, s_theme = GameSettings.Instance.GetThemeFromCharID(_cID), i_index = 1, s_cID = _cID, s_sID = _sID, i_cLvl = _cLvl}, 1);
			UpdatePlayerProperties(_uID);
			UpdatePlayerList();
		}

		public void JoinedAsClient (string _rID, string _uID, string _name, int _ID, string _cID, string _sID, int _cLvl, bool _private) {
			b_private = _private;
			gc_mp.b_private = _private;
			gc_mp.s_selfID = _uID;
			// A client takes the seat index it was given and publishes only its own entry. The
			// host owns the player list.
			gc_mp.AddPlayer(new PlayerState{s_uID = _uID, s_name = _name, s_theme = GameSettings.Instance.GetThemeFromCharID(_cID), i_index = _ID, s_cID = _cID, s_sID = _sID, i_cLvl = _cLvl}, _ID);
			UpdatePlayerProperties(_uID);
		}

		/// <summary>
		/// Arms the rejoin window; RoomHandler.Update counts it down and gives up when it expires.
		/// </summary>
		public void RejoinTimeout (float _t) {
			b_rejoin_timeout = true;
			f_rejoin_timeout = _t;
		}

		/// <summary>
		/// Closes the rejoin window and marks the round as started, so the client acts as an
		/// in-game player again.
		/// </summary>
		public void RejoinAsClient (string _uID) {
			gc_mp.s_selfID = _uID;
			b_rejoin_timeout = false;
			b_started = true;
		}

		/// <summary>
		/// Writes the player's state as JSON into a room property keyed by their user ID. An
		/// unknown ID is logged and nothing is written.
		/// </summary>
		public void UpdatePlayerProperties (string _uID) {
			if (!gc_mp.HasPlayerByID(_uID)) {
				Debug.LogError("uID not found: " + _uID);
				return;
			}

			var state = gc_mp.GetPlayerByID(_uID);
			PUNConnection.Instance.SetProperty(_uID, JsonConvert.SerializeObject(state));
		}

		/// <summary>
		/// Publishes the whole player list as JSON under the "playerList" room property, which
		/// clients read in HandlePropertyChanges.
		/// </summary>
		public void UpdatePlayerList () {
			var list = gc_mp.l_players;
			PUNConnection.Instance.SetProperty("playerList", JsonConvert.SerializeObject(list));
		}

		/// <summary>
		/// Recomputes each player's seat and writes back only players whose index changed. It does
		/// nothing until the local ID is known.
		/// </summary>
		public void CheckAndUpdatePlayerIndex () {
			if (string.IsNullOrEmpty(gc_mp.s_selfID)) return;
			var players = GameController.Instance.gc_multiplayer.GetAuthoritativePlayerIDs();
			for (int i = 0; i < players.Count; i++) {
				if (players[i].StartsWith("ai_")) {
					// An AI's seat index is the live Photon player count plus one plus the number after
					// "ai_". With three humans connected, "ai_0" becomes index 4. int.Parse throws
					// if anything other than digits follows the prefix.
					int index = PhotonNetwork.playerList.Length + 1 + int.Parse(players[i].Replace("ai_", string.Empty));
					if (gc_mp.GetPlayerByID(players[i]).i_index != index) {
						gc_mp.GetPlayerByID(players[i]).i_index = index;
						gc_mp.UpdatePlayer(gc_mp.GetPlayerByID(players[i]));
						UpdatePlayerProperties(players[i]);
					}
				} else if (gc_mp.GetPlayerByID(players[i]).i_index != PUNConnection.Instance.i_IDof(players[i])) {
					// A human's seat comes from PUNConnection.i_IDof for their user ID.
					gc_mp.GetPlayerByID(players[i]).i_index = PUNConnection.Instance.i_IDof(players[i]);
					gc_mp.UpdatePlayer(gc_mp.GetPlayerByID(players[i]));
					UpdatePlayerProperties(players[i]);
				}
			}
		}

	//from PUN
		public void ClientConnected (PhotonPlayer _player) {
			// Before the start, a newcomer delays AI autofill and triggers re-indexing. After the
			// start, only the host handles a known returning player.
			var uID = _player.UserId;
			if (!b_started) {
				f_addAI_timer = Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
				CheckAndUpdatePlayerIndex();
			} else if (b_isHost && gc_mp.HasPlayerByID(uID)) {
				//REJOINED
				gc_mp.GetPlayerByID(uID).b_disconnected = false;
				// The returning player is marked connected again, their entry is republished and
				// they are sent the current rejoin snapshot.
				UpdatePlayerProperties(uID);
				PUNConnectionTester.Instance.PUN_SendRejoin(uID, gc_mp.GetRejoinMsg());
			}
		}

		/// <summary>
		/// Before the start, a leaver is removed and seats are renumbered. After the start, they
		/// stay in the list marked disconnected so their seat and state survive.
		/// </summary>
		public void ClientDisconnected (PhotonPlayer _player) {
			var uID = _player.UserId;
			if (!b_started) {
				gc_mp.RemovePlayer(uID);
				CheckAndUpdatePlayerIndex();
			}
			else if (gc_mp.HasPlayerByID(uID)) {
				gc_mp.GetPlayerByID(uID).b_disconnected = true;
				if (b_isHost) UpdatePlayerProperties(uID);
				gc_mp.ReceiveDisconnect(uID);
			}

			// Leaving after the game has finished counts as a no vote on restarting, and the vote
			// is checked again.
			if (GameController.Instance.gc_multiplayer.b_finished && gc_mp.HasPlayerByID(uID)) {
				gc_mp.GetPlayerByID(uID).b_votedRestartNo = true;
				CheckRestart();
			}
		}

		/// <summary>
		/// Clients replace their player list from "playerList". The host reads the entry of each
		/// other connected Photon player, adding unknown players and republishing the list, or
		/// updating known ones.
		/// </summary>
		public void HandlePropertyChanges (ExitGames.Client.Photon.Hashtable _ht) {
			if (_ht.ContainsKey("playerList") && !b_isHost) gc_mp.UpdatePlayerList(GetPlayerList(_ht), false);

			if (b_isHost) {
				for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
					var uID = PhotonNetwork.playerList[i].UserId;
					if (uID == PhotonNetwork.player.UserId) continue;
					if (_ht.ContainsKey(uID)) {
						var state = GetPlayer(uID, _ht);
						if (!gc_mp.HasPlayerByID(uID)) {
							gc_mp.AddPlayer(state, state.i_index);
							UpdatePlayerList();
						} else {
							gc_mp.UpdatePlayer(state);
						}
					}
				}
			} else {
				// Clients only update players they already know, skipping themselves, so their own
				// local state is never overwritten from the room.
				for (int i = 0; i < gc_mp.l_players.Count; i++) {
					var uID = gc_mp.l_players[i].s_uID;
					if (uID == gc_mp.s_selfID) continue;
					if (_ht.ContainsKey(uID)) {
						var state = GetPlayer(uID, _ht);
						if (gc_mp.HasPlayerByID(uID)) {
							gc_mp.UpdatePlayer(state);
						}
					}
				}
			}
		}

		/// <summary>
		/// Start and StartAsClient store the same start time and mark the round started.
		/// </summary>
		public void StartAsHost (float _time) {
			gc_mp.room.f_startTime = _time;
			b_started = true;
		}
		public void StartAsClient (float _time) {
			gc_mp.room.f_startTime = _time;
			b_started = true;
		}

		/// <summary>
		/// Adds up to _count AIs, one per free seat. Each takes the lowest free index from 1 to 4,
		/// and the loop stops early once all four are taken.
		/// </summary>
		public void AddAIs (int _count) {
			for (int i = 0; i < _count; i++) {
				PlayerState ai = new PlayerState();
				ai.b_AI = true;

				var players = gc_mp.l_players;
				bool isFree = false;
				for (int j = 1; j <= 4; j++) {
					if (players.Find(__x=>__x.i_index == j) == null) {
						ai.i_index = j;
						isFree = true;
						break;
					}
				}

				if (!isFree) break;

				ai.s_cID = Chars.wolverine;
				// The first three AIs use their debug character slot, where -1 means a random
				// character. Later AIs keep the default character.
				if (_i_AI == 0) {
					ai.s_cID = Chars.ids[(DebugSettings.Instance.i_AI_0 == -1) ? Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_0];
				} else if (_i_AI == 1) {
					ai.s_cID = Chars.ids[(DebugSettings.Instance.i_AI_1 == -1) ? Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_1];
				}  else if (_i_AI == 2) {
					ai.s_cID = Chars.ids[(DebugSettings.Instance.i_AI_2 == -1) ? Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_2];
				}

				// The upper bound of the integer Random.Range is exclusive, so levels are 1 to 3.
				ai.i_cLvl = Random.Range(1, 4);
				ai.s_uID = "ai_" + _i_AI;
				ai.s_theme = "US";
				_i_AI++;

				// Every 'c' in the character ID becomes 's', with suffix "_1" three times in four
				// and "_2" otherwise.
				ai.s_sID = Random.value < 0.75f ? ai.s_cID.Replace('c', 's') + "_1" : ai.s_cID.Replace('c', 's') + "_2";
				// Private rooms name AIs after their character and skin. Public rooms use "Guest "
				// plus a number from 10000 to 99999.
				if (b_private) ai.s_name = ResourceController.Instance.GetCharName(ai.s_cID, ai.s_sID);
				else ai.s_name = "Guest " + Random.Range(10000, 100000);

				gc_mp.AddPlayer(ai, ai.i_index);
			}

			// The list is published once after the loop, even when no AI was added.
			UpdatePlayerList();
		}

		public void RestartAsHost (float _time) {
			gc_mp.room.f_startTime = _time;
			gc_mp.Restart();
		}
		public void RestartAsClient (float _time) {
			gc_mp.room.f_startTime = _time;
			gc_mp.Restart();
		}

		/// <summary>
		/// Turns each disconnected player into an unfinished AI named "AI 0", "AI 1" and so on in
		/// list order, then republishes the list.
		/// </summary>
		public void ReplaceDisconnectedWithAIs () {
			int AI = 0;
			for (int i = 0; i < gc_mp.l_players.Count; i++) {
				PlayerState player = gc_mp.l_players[i];
				if (player.b_disconnected) {
					player.s_name = "AI " + AI;
					player.b_disconnected = false;
					player.b_AI = true;
					player.b_finished = false;
					AI++;
				}
			}
			UpdatePlayerList();
		}

	//from PhotonNetwork.room
		public PlayerState GetPlayer (string _uID, ExitGames.Client.Photon.Hashtable _ht) {
			// A null table falls back to the current room's custom properties; the entry is JSON
			// written by UpdatePlayerProperties.
			if (_ht == null) _ht = PhotonNetwork.room.CustomProperties;
			return JsonConvert.DeserializeObject<PlayerState>(Convert.ToString(_ht[_uID]));
		}

		/// <summary>
		/// Reads the JSON list written by UpdatePlayerList, taking the room's properties when no
		/// table is passed.
		/// </summary>
		public List<PlayerState> GetPlayerList (ExitGames.Client.Photon.Hashtable _ht) {
			if (_ht == null) _ht = PhotonNetwork.room.CustomProperties;
			return JsonConvert.DeserializeObject<List<PlayerState>>(Convert.ToString (_ht["playerList"]));
		}

		/// <summary>
		/// Sends everyone home when at least one player voted no and every active human has voted.
		/// For example, three humans with one no and two yes go home.
		/// </summary>
		public void CheckRestart () {
			bool b_yes = false;
			for (int i = 0; i < gc_mp.l_players.Count; i++) {
				PlayerState player = gc_mp.l_players[i];
				if (player.b_votedRestartNo) b_yes = true;
			}
			if (b_yes) {
				for (int i = 0; i < gc_mp.l_players.Count; i++) {
					PlayerState player = gc_mp.l_players[i];
					// Any human who is connected and has not voted either way holds the decision
					// open.
					if (!player.b_votedRestart && !player.b_votedRestartNo && !player.b_AI && !player.b_disconnected) b_yes = false;
				}
			}

			if (b_yes) {
				UIController_MP.Instance.Result_Home();
				return;
			}

			//RESTART
			if (b_isHost) {
				// Otherwise the host restarts once every connected human has voted yes. The
				// one-second timer is armed only if it is not already running.
				bool restart = true;
				for (int i = 0; i < gc_mp.l_players.Count; i++) {
					PlayerState player = gc_mp.l_players[i];
					if (!player.b_AI && !player.b_disconnected && !player.b_votedRestart) restart = false;
				}
				if (restart && f_readyRestart <= 0f) {
					f_readyRestart = 1f;
				}
			}
		}

		/// <summary>
		/// Arms a one-second start timer when the hosting lobby reaches four players. Update checks
		/// the count again when the timer ends.
		/// </summary>
		public void CheckGameStart () {
			if (b_isHost && !b_started && f_readyStart <= 0f && gc_mp.l_players.Count == 4)
				f_readyStart = 1f;
		}

		public void Update () {
			// When the rejoin window runs out, the failure callback fires once, both stored
			// callbacks are cleared and the session disconnects.
			if (b_rejoin_timeout) {
				f_rejoin_timeout -= Time.deltaTime;
				if (f_rejoin_timeout < 0) {
					b_rejoin_timeout = false;
					Utils.Callback(PUNConnectionTester.Instance._a_rejoin_failure);
					PUNConnectionTester.Instance._a_rejoin_failure = null;
					PUNConnectionTester.Instance._a_rejoin_success = null;
					PUNConnectionTester.Instance.PUN_Disconnect();
				}
			}

			if (f_readyStart > 0f) {
				f_readyStart -= Time.deltaTime;
				// Start happens only if the lobby still has four players at the moment the timer
				// expires.
				if (f_readyStart <= 0f && gc_mp.l_players.Count == 4) PUNConnectionTester.Instance.PUN_Start();
			}

			if (f_readyRestart > 0f) {
				f_readyRestart -= Time.deltaTime;
				if (f_readyRestart <= 0f) PUNConnectionTester.Instance.PUN_Restart();
			}

			// AI autofill runs only for a host of a public lobby that has not started and has one
			// to three players.
			if (!b_started && GameController.Instance.gc_multiplayer.l_players.Count > 0 && GameController.Instance.gc_multiplayer.l_players.Count < 4 && !b_private && b_isHost) {
				f_addAI_timer -= Time.deltaTime;
				if (f_addAI_timer < 0f) {
					f_addAI_timer = Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
					AddAIs(1);
				}
			}

			// Runs every frame, so the start timer is armed as soon as the lobby is full.
			CheckGameStart();
		}
	}
	/// <summary>
	/// Serialized instance of the room handler.
	/// </summary>
	public RoomHandler roomHandler = new RoomHandler();

	//TIMEOUT
	private List<System.Action> _l_timeout = new List<System.Action>();
	/// <summary>
	/// Parallel to _l_timeout: the remaining seconds for the action at the same index.
	/// </summary>
	private List<float> _f_timeout = new List<float>();
}
