/*
 * Keeps a four-slot multiplayer room in step through Photon custom properties: each player's state
 * is stored as JSON under its user ID, and the slot-to-user map is stored under "player_entries".
 * Join callbacks and AI creation write entries through PUNConnection.SetProperty, and
 * HandlePropertyChanges reads them back from the room and reconciles GC_Multiplayer's player list
 * slot by slot. Update drives the host's lobby each frame. CheckGameStart seats users, a
 * two-second countdown in f_readyStart closes the room and then starts the match, and a timer adds
 * AIs while slots are free. The same loop also runs the restart countdown and the rejoin timeout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Ixnonia;

using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System;

/// <summary>
/// Singleton component, set in Awake and cleared in OnDestroy.
/// </summary>
public class PUNRoomHandler : MonoBehaviour {
    // Singleton class
    public static PUNRoomHandler Instance { get; private set; }

    /// <summary>
    /// Resolved through GameController.Instance on every access rather than cached.
    /// </summary>
    public GC.GC_Multiplayer gc_mp { get { return GameController.Instance.gc_multiplayer; } }

    // local
    public bool b_isLocal;
    public bool b_started;
    public float f_readyStart;
    public float f_readyRestart;
    public bool b_private;

    public bool b_isHost { get { return PUNConnection.Instance.b_isHost || b_isLocal; } }

    /// <summary>
    /// Default three seconds, overwritten by RejoinTimeout and counted down in Update only while
    /// b_rejoin_timeout is set.
    /// </summary>
    private float f_rejoin_timeout = 3f;
	public bool b_rejoin_timeout;

    /// <summary>
    /// Clears the AI list and both entry maps and rerolls the AI fill delay; f_readyStart,
    /// f_readyRestart and b_private are left as they are.
    /// </summary>
    public void Reset() {
        b_started = false;
        b_isLocal = false;
        f_addAI_timer = UnityEngine.Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
        l_AIs.Clear();
        d_playerEntries.Clear();
        d_userEntries.Clear();
    }

    /// <summary>
    /// The host's own state always gets slot index 1, whereas JoinedAsClient takes its index from
    /// _ID.
    /// </summary>
    public void JoinedAsHost(string _rID, string _uID, string _name, int _ID, string _cID, string _sID, int _cLvl, bool _private) {
        b_private = _private;
        gc_mp.b_private = _private;
        gc_mp.s_selfID = _uID;
        PlayerState _player = new PlayerState() {
            s_uID = _uID,
            s_name = _name,
            s_theme = GameSettings.Instance.GetThemeFromCharID(_cID),
            i_index = 1,
            s_cID = _cID,
            s_sID = _sID,
            i_cLvl = _cLvl,
        };
        UpdateUserEntry(_uID, _player);
    }

    public void JoinedAsClient(string _rID, string _uID, string _name, int _ID, string _cID, string _sID, int _cLvl, bool _private) {
        b_private = _private;
        gc_mp.b_private = _private;
        gc_mp.s_selfID = _uID;
        PlayerState _player = new PlayerState() {
            s_uID = _uID,
            s_name = _name,
            s_theme = GameSettings.Instance.GetThemeFromCharID(_cID),
            i_index = _ID,
            s_cID = _cID,
            s_sID = _sID,
            i_cLvl = _cLvl,
        };
        UpdateUserEntry(_uID, _player);
    }

    /// <summary>
    /// Slot number (1 to 4) to user ID; AIs are seated under IDs of the form "ai_N".
    /// </summary>
    public Dictionary<int, string> d_playerEntries = new Dictionary<int, string>();
    /// <summary>
    /// User ID, human or AI, to that user's latest state, kept in step with the matching room
    /// property.
    /// </summary>
    public Dictionary<string, PlayerState> d_userEntries = new Dictionary<string, PlayerState>();
    /// <summary>
    /// AIs in creation order; RemoveAIs takes from the end, so the newest AI goes first.
    /// </summary>
    public List<PlayerState> l_AIs = new List<PlayerState>();

    [System.Serializable]
    public class PlayerEntry {
        public int i_ID;
        public string s_uID;
    }

    /// <summary>
    /// Updates the local copy before publishing, so local lookups see the new state without waiting
    /// for the property echo.
    /// </summary>
    public void UpdateUserEntry(string _uID, PlayerState _player) {
        d_userEntries[_uID] = _player;
        PUNConnection.Instance.SetProperty(_uID, JsonConvert.SerializeObject(_player));
    }

    /// <summary>
    /// Republishes the whole slot map each time, so receivers replace their map instead of merging
    /// it.
    /// </summary>
    public void UpdatePlayerEntries() {
        PUNConnection.Instance.SetProperty("player_entries", JsonConvert.SerializeObject(
            d_playerEntries.DictionaryToList(( __k , __v) => { return new PlayerEntry() { i_ID = __k, s_uID = __v }; })));
    }

    /// <summary>
    /// Only keys belonging to currently connected Photon players and ai_0 to ai_3 are looked at.
    /// The slot map is handled last so that states changed in the same batch are already in
    /// d_userEntries when HandlePlayerEntry looks them up by ID.
    /// </summary>
    public void HandlePropertyChanges(ExitGames.Client.Photon.Hashtable _ht) {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
            string _uID = PhotonNetwork.playerList[i].UserId;
            if (_ht.ContainsKey(_uID)) {
                HandleUserEntry(_uID);
            }
        }

        // AI IDs come from l_AIs.Count, so only the first four AI IDs are picked up here.
        for (int i = 0; i < 4; i++) {
            if (_ht.ContainsKey("ai_" + i)) {
                HandleUserEntry("ai_" + i);
            }
        }

        if (_ht.ContainsKey("player_entries")) {
            HandlePlayerEntry();
        }
    }

    public void HandleUserEntry(string _uID) {
        // Entries for which gc_mp reports authority are skipped. Every other entry is re-read from
        // the room property and replaces the local copy.
        if (!gc_mp.IsAuthoritative(_uID)) {
            PlayerState _player = JsonConvert.DeserializeObject<PlayerState>(Convert.ToString(PhotonNetwork.room.CustomProperties[_uID]));
            d_userEntries[_uID] = _player;

            //playing a game and disconnect/reconnect or was ai
            if (gc_mp.HasPlayerByID(_uID)) {
                gc_mp.UpdatePlayer(d_userEntries[_uID]);
            }

            //is ai
            if (_player.b_AI && l_AIs.Find((__x => { return __x.s_uID == _player.s_uID; })) == null) {
                l_AIs.Add(_player);
            }

            // If the host is still in the lobby when an unseated human appears and all four slots
            // are taken, the newest AI is dropped and the start countdown is cancelled.
            // CheckGameStart can then seat the human. Example: three humans and one AI fill the
            // room, a fourth human arrives, the AI leaves, and slot 4 goes to the human.
            if (b_isHost && !b_started && GetPlayerEntry(_uID) == -1 && !_uID.StartsWith("ai_") && (d_playerEntries.Count >= 4)) {
                RemoveAIs(1);
                f_readyStart = 0f;
            }
        }
    }

    /// <summary>
    /// Rebuilds the slot map from the room and walks slots 1 to 4. A player is removed where the
    /// slot is now empty, added where it was missing, and swapped where the user ID differs. Every
    /// ID in the map must already be in d_userEntries, or the dictionary lookup throws.
    /// </summary>
    public void HandlePlayerEntry() {
        d_playerEntries = JsonConvert.DeserializeObject<List<PlayerEntry>>(Convert.ToString(PhotonNetwork.room.CustomProperties["player_entries"])).ListToNonStringDictionary(__x => __x.i_ID, __x => __x.s_uID );
        for (int i = 1; i <= 4; i++) {
            if (!d_playerEntries.ContainsKey(i)) {
                if (gc_mp.HasPlayerByIndex(i)) {
                    gc_mp.RemovePlayer(gc_mp.GetPlayerByIndex(i).s_uID);
                }
            }
            else if (!gc_mp.HasPlayerByIndex(i)) {
                gc_mp.AddPlayer(d_userEntries[d_playerEntries[i]], i);
            }
            else if (gc_mp.GetPlayerByIndex(i).s_uID != d_playerEntries[i]) {
                gc_mp.RemovePlayer(gc_mp.GetPlayerByIndex(i).s_uID);
                gc_mp.AddPlayer(d_userEntries[d_playerEntries[i]], i);
            }
        }
    }

    /// <summary>
    /// Checks connected Photon players only, so AI IDs never match.
    /// </summary>
    public bool HasPlayer(string _uID) {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
            if (PhotonNetwork.playerList[i].UserId == _uID) {
                return true;
            }
        }
        return false;
    }

    //player
    public void ClientConnected(PhotonPlayer _player) {
        string _uID = _player.UserId;
        if (!b_started) {
            f_addAI_timer = UnityEngine.Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
        }
        else if (b_isHost && gc_mp.HasPlayerByID(_uID)) {
            gc_mp.GetPlayerByID(_uID).b_disconnected = false;
            UpdateUserEntry(_uID, gc_mp.GetPlayerByID(_uID));
            PUNConnectionTester.Instance.PUN_SendRejoin(_uID, gc_mp.GetRejoinMsg());
        }
    }

    //player
    public void ClientDisconnected(PhotonPlayer _player) {
        string _uID = _player.UserId;
        if (!b_started) {
            if (b_isHost) {
                int _index = -1;
                foreach (var _ep in d_playerEntries) {
                    if (_ep.Value == _uID) {
                        _index = _ep.Key;
                        break;
                    }
                }
                if (_index != -1) {
                    d_playerEntries.Remove(_index);
                }
                d_userEntries.Remove(_uID);
                UpdatePlayerEntries();
            }
        }
        else if (gc_mp.HasPlayerByID(_uID)) {
            gc_mp.GetPlayerByID(_uID).b_disconnected = true;
            if (b_isHost) {
                UpdateUserEntry(_uID, gc_mp.GetPlayerByID(_uID));
            }
            gc_mp.ReceiveDisconnect(_uID);
        }
        if (GameController.Instance.gc_multiplayer.b_finished && gc_mp.HasPlayerByID(_uID)) {
            gc_mp.GetPlayerByID(_uID).b_votedRestartNo = true;
            CheckRestart();
        }
    }

    /// <summary>
    /// Lowest free slot from 1 to 4, or -1 when all four are taken.
    /// </summary>
    public int GetEmptyPlayerSlot() {
        for (int i = 1; i <= 4; i++) {
            if (!d_playerEntries.ContainsKey(i)) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Like GetEmptyPlayerSlot, but a slot held by an AI also counts. Example: slot 1 is human and
    /// slot 2 is AI, so the result is 2.
    /// </summary>
    public int GetNonPlayerSlot() {
        for (int i = 1; i <= 4; i++) {
            if (!d_playerEntries.ContainsKey(i)) {
                return i;
            }
            else if (d_userEntries[d_playerEntries[i]].b_AI) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Reverse lookup from user ID to slot; -1 means the user is not seated.
    /// </summary>
    public int GetPlayerEntry(string _uID) {
        foreach (var _ep in d_playerEntries) {
            if (_ep.Value == _uID) {
                return _ep.Key;
            }
        }
        return -1;
    }

    /// <summary>
    /// Disconnected players become AIs named "AI 0", "AI 1" and so on, in list order. They keep
    /// their user IDs, so the slot map itself is unchanged but is republished.
    /// </summary>
    public void ReplaceDisconnectedWithAIs() {
        int _i = 0;
        for (int i = 0; i < gc_mp.l_players.Count; i++) {
            PlayerState _player = gc_mp.l_players[i];
            if (_player.b_disconnected) {
                _player.s_name = "AI " + _i;
                _player.b_disconnected = false;
                _player.b_AI = true;
                _player.b_finished = false;
                _i++;
                UpdateUserEntry(_player.s_uID, _player);
            }
        }
        UpdatePlayerEntries();
    }

    //host
    public void StartAsHost(float _time) {
        gc_mp.room.f_startTime = _time;
        b_started = true;
    }

    //player
    public void StartAsClient(float _time) {
        gc_mp.room.f_startTime = _time;
        b_started = true;
    }

    //host
    public void RestartAsHost(float _time) {
        gc_mp.room.f_startTime = _time;
        gc_mp.Restart();
    }

    //player
    public void RestartAsClient(float _time) {
        gc_mp.room.f_startTime = _time;
        gc_mp.Restart();
    }

    /// <summary>
    /// Arms the rejoin watchdog; Update fails the rejoin once _t seconds pass without
    /// RejoinAsClient disarming it.
    /// </summary>
    public void RejoinTimeout(float _t) {
		b_rejoin_timeout = true;
		f_rejoin_timeout = _t;
    }

    public void RejoinAsClient(string _uID) {
        gc_mp.s_selfID = _uID;
        b_rejoin_timeout = false;
		b_started = true;
    }

    /// <summary>
    /// _p turns true if anyone voted no, then back to false if any connected human has not voted
    /// yet. The result screen therefore goes home only when every connected human has voted and at
    /// least one said no. Otherwise the host arms a one-second restart once every connected human
    /// has voted yes, unless a restart countdown is already running. AI and disconnected players
    /// are ignored in both checks. Example: two humans vote yes and no, so both go home.
    /// </summary>
    public void CheckRestart() {
        bool _p = false;
        for (int i = 0; i < gc_mp.l_players.Count; i++) {
            PlayerState _player = gc_mp.l_players[i];
            if (_player.b_votedRestartNo) {
                _p = true;
            }
        }
        if (_p) {
            for (int i = 0; i < gc_mp.l_players.Count; i++) {
                PlayerState _player = gc_mp.l_players[i];
                if (!_player.b_votedRestart && !_player.b_votedRestartNo && !_player.b_AI && !_player.b_disconnected) {
                    _p = false;
                }
            }
        }
        if (_p) {
            UIController_MP.Instance.Result_Home();
        }
        else {
            if (b_isHost) {
                bool _a = true;
                for (int i = 0; i < gc_mp.l_players.Count; i++) {
                    PlayerState _player = gc_mp.l_players[i];
                    if (!_player.b_AI && !_player.b_disconnected && !_player.b_votedRestart) {
                        _a = false;
                    }
                }
                if (_a && f_readyRestart <= 0f) {
                    f_readyRestart = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Any running countdown is dropped as soon as fewer than four slots are filled. With no
    /// countdown, the host starts one of two seconds if the room is full. Otherwise each free slot
    /// gets the first unseated user who is connected or is an AI. The countdown is then armed on a
    /// later frame, once all four slots are full.
    /// </summary>
    public void CheckGameStart() {
        if (!PhotonNetwork.connected || PhotonNetwork.room == null) {
            return;
        }
        if (f_readyStart > 0f && d_playerEntries.Count < 4) {
            f_readyStart = 0f;
        }
        if (b_isHost && !b_started && f_readyStart <= 0f) {
            if (d_playerEntries.Count == 4) {
                f_readyStart = 2f;
            }
            else {
                f_readyStart = 0f;
                for (int i = 1; i <= 4; i++) {
                    if (!d_playerEntries.ContainsKey(i)) {
                        foreach (var _ht in d_userEntries) {
                            if (HasPlayer(_ht.Key) || _ht.Value.b_AI) {
                                if (GetPlayerEntry(_ht.Key) == -1) {
                                    d_userEntries[_ht.Key].i_index = i;
                                    d_playerEntries[i] = _ht.Key;
                                    UpdatePlayerEntries();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Close room if ready
        if (!b_private) {
            // In public rooms the room stays open during the first second of the countdown and is
            // closed for the last second. Example: from 2, the room is (re)opened until 1 remains,
            // then closed.
            if (f_readyStart > 0f) {
                if (f_readyStart < 1f) {
                    if (PUNConnection.Instance.IsOpen()) {
                        PUNConnection.Instance.SetOpen(false);
                    }
                }
                else {
                    if (!PUNConnection.Instance.IsOpen()) {
                        PUNConnection.Instance.SetOpen(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each AI's ID is "ai_" plus the current AI count, so an ID freed by RemoveAIs is reused by
    /// the next AI.
    /// </summary>
    public void AddAIs(int _count, bool _char_name = false) {
        for (int i = 0; i < _count; i++) {
            PlayerState _player = new PlayerState();
            _player.b_AI = true;
            List<PlayerState> x = gc_mp.l_players;
            _player.s_cID = Chars.wolverine;
            if (l_AIs.Count == 0) {
                // The first three AIs take the debug override index for their position, or a
                // random character when it is -1. From the fourth AI on, the character stays at
                // the default set above.
                _player.s_cID = Chars.ids[DebugSettings.Instance.i_AI_0 == -1 ? UnityEngine.Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_0];
            } else if (l_AIs.Count == 1) {
                _player.s_cID = Chars.ids[DebugSettings.Instance.i_AI_1 == -1 ? UnityEngine.Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_1];
            } else if (l_AIs.Count == 2) {
                _player.s_cID = Chars.ids[DebugSettings.Instance.i_AI_2 == -1 ? UnityEngine.Random.Range(0, Chars.ids.Length) : DebugSettings.Instance.i_AI_2];
            }
            // Integer Random.Range excludes its upper bound, so the level is 1, 2 or 3.
            _player.i_cLvl = UnityEngine.Random.Range(1, 4);
            _player.s_uID = "ai_" + l_AIs.Count;
            _player.s_theme = "US";
            // The skin ID is the character ID with every 'c' replaced by 's', plus "_1" three
            // times in four and "_2" otherwise.
            _player.s_sID = UnityEngine.Random.value < 0.75f ? _player.s_cID.Replace('c', 's') + "_1" : _player.s_cID.Replace('c', 's') + "_2";
            if (_char_name) {
                _player.s_name = ResourceController.Instance.GetCharName(_player.s_cID, _player.s_sID);
            } else {
                _player.s_name = "Guest " + UnityEngine.Random.Range(10000, 100000);
            }
            l_AIs.Add(_player);
            UpdateUserEntry(_player.s_uID, _player);
        }
    }

    /// <summary>
    /// Stops after _count removals or when no AIs remain. Each removal frees the AI's slot and
    /// republishes the map, but the AI's own state property is not cleared.
    /// </summary>
    public void RemoveAIs(int _count) {
        for (int i = l_AIs.Count - 1; i >= 0 && _count > 0; i--, _count--) {
            d_userEntries.Remove(l_AIs[i].s_uID);
            int _index = -1;
            foreach (var _ep in d_playerEntries) {
                if (_ep.Value == l_AIs[i].s_uID) {
                    _index = _ep.Key;
                    break;
                }
            }
            if (_index != -1) {
                d_playerEntries.Remove(_index);
            }
            l_AIs.RemoveAt(i);
            UpdatePlayerEntries();
        }
    }

    /// <summary>
    /// Seconds until the next lobby AI, rerolled between the GameSettings bounds in Reset, on each
    /// lobby arrival and after each AI is added.
    /// </summary>
    private float f_addAI_timer;
    public void Update() {
        if (!PhotonNetwork.connected) {
            return;
        }
        // When the rejoin times out, the failure callback runs, both callbacks are cleared and the
        // connection is dropped.
        if (b_rejoin_timeout) {
            f_rejoin_timeout -= Time.deltaTime;
            if (f_rejoin_timeout < 0f) {
                b_rejoin_timeout = false;
                Utils.Callback(PUNConnectionTester.Instance._a_rejoin_failure);
                PUNConnectionTester.Instance._a_rejoin_failure = null;
                PUNConnectionTester.Instance._a_rejoin_success = null;
                PUNConnectionTester.Instance.PUN_Disconnect();
            }
        }
            // Runs on every client each connected frame, but only the host branch seats players or
            // arms the countdown.
            CheckGameStart();

            // When the countdown runs out with four players in gc_mp, every connected Photon
            // player who holds no slot loses that player's property and is disconnected before the
            // match starts. With fewer players nothing happens here, and CheckGameStart re-arms
            // the countdown once the room is full.
            if (f_readyStart > 0f) {
                f_readyStart -= Time.deltaTime;
                if (f_readyStart <= 0f && gc_mp.l_players.Count == 4) {
                    for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
                        if (GetPlayerEntry(PhotonNetwork.playerList[i].UserId) == -1) {
                            PhotonNetwork.RemovePlayerCustomProperties(new string[] { PhotonNetwork.playerList[i].UserId });
                            PhotonNetwork.CloseConnection(PhotonNetwork.playerList[i]);
                        }
                    }
                    this.b_started = true;
                    PUNConnectionTester.Instance.PUN_Start();
                }
            }

            if (f_readyRestart > 0f) {
                f_readyRestart -= Time.deltaTime;
                if (f_readyRestart <= 0f) {
                    PUNConnectionTester.Instance.PUN_Restart();
                }
            }
            // Autofill runs only for the host of a public room in the lobby while a slot is free,
            // adding one AI each time the timer expires.
            if (!this.b_started && d_playerEntries.Count < 4 && !b_private && this.b_isHost) {
                f_addAI_timer -= Time.deltaTime;
                if (f_addAI_timer < 0f) {
                    f_addAI_timer = UnityEngine.Random.Range(GameSettings.Instance.f_autofill_ai_min, GameSettings.Instance.f_autofill_ai_max);
                    AddAIs(1);
                }
            }
    }

    /*
     * INITIALIZATION
     */

    public void addListeners() { }
    public void removeListeners() {
    }
    /// <summary>
    /// The last instance to wake becomes the singleton.
    /// </summary>
    private void Awake() {
        Instance = this;
    }
    private void Start() {
        addListeners();
    }
    private void OnDestroy() {
        removeListeners();
        Instance = null;
    }

    /// <summary>
    /// Editor context-menu helpers: one removes the two newest AIs, the other closes the connection
    /// of every other player.
    /// </summary>
    [ContextMenu("Debug")]
    void d_debug() {
        RemoveAIs(2);
    }
    [ContextMenu("Kick")]
    void d_kick() {
        for(int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) {
            PhotonNetwork.CloseConnection(PhotonNetwork.otherPlayers[i]);
        }
    }
}
