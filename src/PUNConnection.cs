/*
 * Wraps Photon PUN networking for the game: connecting to the master server, finding or hosting a
 * public room, hosting and joining private rooms by a five-digit code, rejoining, disconnecting,
 * sending events, and reading and writing room custom properties. Each asynchronous operation
 * stores one-shot delegates in the _a_ fields, and the matching PUN callback further down invokes
 * the stored delegate. That delegate clears itself and its partner, then reports the result to the
 * caller. Operations that need a connection first call ConnectToMaster and, on success, call
 * themselves again. After a successful room join, the disconnect handler becomes
 * OnDisconnectedWhilePlaying, so later drops reach the game handlers supplied through Init. A copy
 * of the player list sorted by actor ID gives each player a 1-based seat number, and it is rebuilt
 * on join, on player arrival or departure, and on player property changes.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using System.Collections;

/// <summary>
/// Instance points at the most recently awakened component and is cleared in OnDestroy.
/// </summary>
public class PUNConnection : MonoBehaviour, IPunCallbacks
{
	/// <summary>
	/// Receives the event code, content and sender actor number of every custom event delivered to
	/// OnEventHandler.
	/// </summary>
	public System.Action<byte, object, int> OnMessage;
    /// <summary>
    /// The join success handlers install this as the disconnect handler, so it fires when the
    /// connection drops after a room was joined.
    /// </summary>
    public System.Action OnDisconnectedWhilePlaying;
    /// <summary>
    /// Raised with false when Pause hands the master client role away, and with IsLocal whenever
    /// PUN reports a master client switch; Init does not set it.
    /// </summary>
    public System.Action<bool> OnBecameHost;
    public System.Action<PhotonPlayer> OnClientConnected;
    public System.Action<PhotonPlayer> OnClientDisconnected;
    public System.Action<ExitGames.Client.Photon.Hashtable> OnGamePropertyChanged;
    public System.Action<PhotonPlayer> OnPlayerActivityChanged;
    public System.Action OnLeaveRoom;

    /// <summary>
    /// Copied from the room name on every successful join, so for private rooms it is the
    /// five-digit code; nothing in this class clears it.
    /// </summary>
    public string s_cachedRoomID;

    public static PUNConnection Instance { get; private set; }

    /// <summary>
    /// True when the local player is the room's master client.
    /// </summary>
    public bool b_isHost
    {
        get { return PhotonNetwork.player.IsMasterClient; }
    }

    public bool b_joinedRoom
    {
        get { return PhotonNetwork.room != null; }
    }

    public int i_selfID
    {
        get { return i_IDof(PhotonNetwork.player.UserId); }
    }

    /// <summary>
    /// Returns the 1-based position of the user in the ID-sorted list; with actor IDs 3, 7 and 12,
    /// the player with actor 7 gets 2. An unknown user ID or a null player list also yields 1.
    /// </summary>
    public int i_IDof(string _userID)
    {
        if (PhotonNetwork.playerList == null) return 1;

        // Reads the cached list, which is only as current as the last RefreshPlayers call.
        for (int i = 0; i < _players_sorted.Count; i++)
            if (_players_sorted[i].UserId == _userID)
                return i + 1;
        return 1;
    }

    /// <summary>
    /// Each _a_ field holds at most one pending continuation, and starting a second operation of
    /// the same kind overwrites the first. The continuations null themselves before running, so a
    /// later unrelated PUN callback does not fire them again.
    /// </summary>
    public System.Action<object[]> _a_OnPhotonCreateRoomFailed;
    public System.Action<object[]> _a_OnPhotonJoinRoomFailed;
    public System.Action _a_OnCreatedRoom;
    public System.Action _a_OnDisconnectedFromPhoton;
    public System.Action _a_OnJoinedRoom;
    public System.Action<object[]> _a_OnPhotonRandomJoinFailed;
    public System.Action _a_OnConnectedToMaster;
    public System.Action<ExitGames.Client.Photon.Hashtable> _a_OnPhotonCustomRoomPropertiesChanged;
    public System.Action<string> _a_log;

    /// <summary>
    /// Rebuilt by RefreshPlayers; i_IDof depends on its order.
    /// </summary>
    List<PhotonPlayer> _players_sorted = new List<PhotonPlayer>();

    public void RefreshPlayers()
    {
        // Cleared before refilling so departed players drop out of the seat numbering.
        _players_sorted.Clear();
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            _players_sorted.Add(PhotonNetwork.playerList[i]);

        // The player list is not sorted by ID here, so sort it explicitly.
        _players_sorted.Sort((__x, __y) =>
        {
            // Ascending actor ID: for IDs 12, 3, 7 the order becomes 3, 7, 12, giving seats 1, 2,
            // 3.
            return __x.ID.CompareTo(__y.ID);
        });
    }

    /// <summary>
    /// Stores the game's handlers for messages, player arrival, departure and activity, connection
    /// loss, room property changes and leaving the room.
    /// </summary>
    public void Init(
        System.Action<byte, object, int> _message, 
        System.Action<PhotonPlayer> _connect, 
        System.Action<PhotonPlayer> _disconnect,
        System.Action<PhotonPlayer> _activity,
        System.Action _lostConnection,
        System.Action<ExitGames.Client.Photon.Hashtable> _updateMeta,
        System.Action _leftRoom)
    {
        OnMessage = _message;
        OnClientConnected = _connect;
        OnClientDisconnected = _disconnect;
        OnPlayerActivityChanged = _activity;
        OnDisconnectedWhilePlaying = _lostConnection;
        OnGamePropertyChanged = _updateMeta;
        OnLeaveRoom = _leftRoom;
    }

    /// <summary>
    /// Starts connecting with the platform's multiplayer version string as the game version, then
    /// installs two handlers. Whichever of OnConnectedToMaster or OnDisconnectedFromPhoton comes
    /// first reports true or false and clears both. This replaces any disconnect handler that was
    /// set before.
    /// </summary>
    public void ConnectToMaster(System.Action<bool> _a)
    {
        Log("Connect to master");
        PhotonNetwork.ConnectUsingSettings(PlatformSettings.currentPlatform.mpVersion);
        _a_OnDisconnectedFromPhoton = () =>
        {
            _a_OnDisconnectedFromPhoton = null;
            _a_OnConnectedToMaster = null;
            _a(false);
        };
        _a_OnConnectedToMaster = () =>
        {
            _a_OnDisconnectedFromPhoton = null;
            _a_OnConnectedToMaster = null;
            _a(true);
        };
    }

    /// <summary>
    /// If Reconnect returns false, the request could not start, so the caller gets false at once
    /// and no handlers are installed.
    /// </summary>
    public void ReconnectToMaster(System.Action<bool> _a)
    {
        Log("Reconnect to master");
        if (PhotonNetwork.Reconnect())
        {
            _a_OnDisconnectedFromPhoton = () =>
            {
                _a_OnDisconnectedFromPhoton = null;
                _a_OnConnectedToMaster = null;
                _a(false);
            };
            _a_OnConnectedToMaster = () =>
            {
                _a_OnDisconnectedFromPhoton = null;
                _a_OnConnectedToMaster = null;
                _a(true);
            };
        }
        else
            _a(false);
    }

    /// <summary>
    /// The caller gets one result whether a room was joined or created: a failed random join falls
    /// through to HostPublicAndJoin with the same callback.
    /// </summary>
    public void FindPublicAndJoin(System.Action<bool> _a)
    {
        if (!PhotonNetwork.connectedAndReady)
        {
			// On a successful connection this method calls itself again and reaches the connected
			// branch; a failed connection reports false.
			ConnectToMaster(_b => 
			{ 
				if (_b) 
					FindPublicAndJoin(_a); 
				else 
					_a(false); 
			});
        }
        else
        {
            ExitGames.Client.Photon.Hashtable _h = new ExitGames.Client.Photon.Hashtable();
            _h["Open"] = true;
            // Only rooms whose lobby-listed "Open" property is true match; 0 places no limit on
            // the room's maximum player count.
            PhotonNetwork.JoinRandomRoom(_h, 0);

            // The handlers are set after the join request is issued.
            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonRandomJoinFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a(true);
            };
            _a_OnPhotonRandomJoinFailed = _arg =>
            {
                _a_OnPhotonRandomJoinFailed = null;
                _a_OnJoinedRoom = null;

                HostPublicAndJoin(_a);
            };
        }
    }

    /// <summary>
    /// Creates an unnamed room, letting the server pick the name, for up to four players.
    /// </summary>
    void HostPublicAndJoin(System.Action<bool> _a)
    {
        _a_OnJoinedRoom = () =>
        {
            _a_OnPhotonCreateRoomFailed = null;
            _a_OnJoinedRoom = null;

            s_cachedRoomID = PhotonNetwork.room.Name;
            // "Open" must be listed for the lobby before FindPublicAndJoin's property filter can
            // match this room, and it is then set to true.
            PhotonNetwork.room.SetPropertiesListedInLobby(new string[] { "Open" });
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "Open", true } });
            _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
            _a(true);
        };
        _a_OnPhotonCreateRoomFailed = _arg =>
        {
            _a_OnPhotonCreateRoomFailed = null;
            _a_OnJoinedRoom = null;
            _a(false);
        };
        RoomOptions _p = new RoomOptions();
        _p.MaxPlayers = 4;
        // Publishing user IDs lets every client read the others' UserId, which i_IDof compares.
        _p.PublishUserId = true;
        PhotonNetwork.CreateRoom(null, _p, TypedLobby.Default);
    }

    /// <summary>
    /// Creates an invisible room named by a random code, so it can only be entered by that name.
    /// The callback receives true and the code, or false and an empty string.
    /// </summary>
    public void HostPrivate(System.Action<bool, string> _a)
    {
        if (!PhotonNetwork.connectedAndReady)
        {
			ConnectToMaster(_b => 
			{ 
				if (_b) 
					HostPrivate(_a); 
				else 
					_a(false, string.Empty); 
			});
        }
        else
        {
            // Random.Range with int bounds excludes the maximum, giving 0 to 99999; padding makes
            // 42 into "00042".
            string _ID = UnityEngine.Random.Range(0, 100000).ToString().PadLeft(5, '0');

            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonCreateRoomFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a(true, _ID);
            };
            _a_OnPhotonCreateRoomFailed = _arg =>
            {
                _a_OnPhotonCreateRoomFailed = null;
                _a_OnJoinedRoom = null;
                _a(false, string.Empty);
            };
            RoomOptions _p = new RoomOptions();
            _p.MaxPlayers = 4;
            _p.PublishUserId = true;
            _p.IsVisible = false;
            PhotonNetwork.CreateRoom(_ID, _p, TypedLobby.Default);
        }
    }

    /// <summary>
    /// Any join failure goes to _a_not_found when it is supplied and to _a(false) otherwise; a
    /// failed connection always reports through _a(false).
    /// </summary>
    public void JoinPrivate(string _ID, System.Action<bool> _a, System.Action _a_not_found = null)
    {
        if (!PhotonNetwork.connectedAndReady)
        {
			ConnectToMaster(_b => 
			{ 
				if (_b) 
					JoinPrivate(_ID, _a, _a_not_found); 
				else 
					_a(false); 
			});
        }
        else
        {
            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a(true);
            };
            _a_OnPhotonJoinRoomFailed = _arg =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;

                if (_a_not_found != null) _a_not_found(); else _a(false);
            };
            PhotonNetwork.JoinRoom(_ID);
        }
    }

    /// <summary>
    /// Same flow as JoinPrivate, but every failure reports false.
    /// </summary>
    public void Rejoin(string _ID, System.Action<bool> _a)
    {
		Log("Rejoin: " + PhotonNetwork.connectedAndReady);
        if (!PhotonNetwork.connectedAndReady)
        {
			ConnectToMaster(_b => 
			{ 
				if (_b) 
					Rejoin(_ID, _a); 
				else 
					_a(false); 
			});
        }
        else
        {
            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a(true);
            };
            _a_OnPhotonJoinRoomFailed = _arg =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;
                _a(false);
            };
            PhotonNetwork.JoinRoom(_ID);
        }
    }

    /// <summary>
    /// Splits the outcome into three callbacks: joined, could not connect, or join refused.
    /// </summary>
    public void Rejoin(string _ID, System.Action _a_success, System.Action _a_no_connection, System.Action _a_room_not_found)
    {
		Log("Rejoin: " + PhotonNetwork.connectedAndReady);
        if (!PhotonNetwork.connectedAndReady)
        {
			ConnectToMaster(_b => 
			{ 
				if (_b) 
					Rejoin(_ID, _a_success, _a_no_connection, _a_room_not_found); 
				else 
					_a_no_connection(); 
			});
        }
        else
        {
            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a_success();
            };
            _a_OnPhotonJoinRoomFailed = _arg =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;
                _a_room_not_found();
            };
            PhotonNetwork.JoinRoom(_ID);
        }
    }

    /// <summary>
    /// When the local player is host and others are present, hands the master client role to the
    /// first other player and tells the game it is no longer host. It then replaces the disconnect
    /// handler, so a drop while paused calls _disconnect instead of OnDisconnectedWhilePlaying.
    /// </summary>
    public void Pause(System.Action _disconnect)
    {
        Log("Pause");
        if (PhotonNetwork.room != null && PhotonNetwork.player.IsMasterClient && PhotonNetwork.otherPlayers.Length > 0)
        {
            PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);
            if (OnBecameHost != null) 
				OnBecameHost(false);
        }
        _a_OnDisconnectedFromPhoton = _disconnect;
    }

    /// <summary>
    /// ReconnectAndRejoin returns false when it cannot start, and the caller then gets false
    /// immediately. After a successful rejoin the game's disconnect handler is restored.
    /// </summary>
    public void Reconnect(System.Action<bool> _a)
    {
        if (PhotonNetwork.ReconnectAndRejoin())
        {
            _a_OnJoinedRoom = () =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;

                s_cachedRoomID = PhotonNetwork.room.Name;
                _a_OnDisconnectedFromPhoton = OnDisconnectedWhilePlaying;
                _a(true);
            };
            _a_OnPhotonJoinRoomFailed = _arg =>
            {
                _a_OnPhotonJoinRoomFailed = null;
                _a_OnJoinedRoom = null;
                _a(false);
            };
        }
        else
            _a(false);
    }

    /// <summary>
    /// Already disconnecting: waits for the pending callback. Already disconnected: calls _a at
    /// once. Otherwise: installs the handler, then requests the disconnect.
    /// </summary>
    public void Disconnect(bool _remainInactive, System.Action _a)
    {
        if (PhotonNetwork.connectionStateDetailed == ClientState.Disconnecting)
        {
            Log("Already disconnecting");
            _a_OnDisconnectedFromPhoton = () => _a();
        }
        else if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Log("Already disconnected");
            _a();
        }
        else
        {
            // The handler is installed before Disconnect so the callback cannot arrive with the
            // old handler still in place.
            _a_OnDisconnectedFromPhoton = () => _a();
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Routes through a real disconnect, so the game sees the same handler it would see on an
    /// actual drop.
    /// </summary>
    public void EmulateLostConnection()
    {
        Disconnect(false, OnDisconnectedWhilePlaying);
    }

    public void Leave()
    {
        // The true argument asks the server to mark this player inactive rather than remove it.
        if (PhotonNetwork.inRoom)
            PhotonNetwork.networkingPeer.OpLeaveRoom(true);
    }

    public void DisconnectClient(PhotonPlayer _p)
    {
        PhotonNetwork.CloseConnection(_p);
    }

    /// <summary>
    /// Sends with event code 0, reliably, to the other players in the room. The bool reports
    /// whether PUN accepted the event for sending, not whether it was delivered.
    /// </summary>
    public void Send(string _s, System.Action<bool> _a)
    {
        bool _b = PhotonNetwork.RaiseEvent(0, _s, true, RaiseEventOptions.Default);
        _a(_b);
    }

    public void Send(byte _type, object _o, System.Action<bool> _a)
    {
        bool _b = PhotonNetwork.RaiseEvent(_type, _o, true, RaiseEventOptions.Default);
        _a(_b);
    }
    
    /// <summary>
    /// Targets only the given player's actor number.
    /// </summary>
    public void SendTo(string _s, PhotonPlayer _to, System.Action<bool> _a)
    {
        RaiseEventOptions _o = new RaiseEventOptions();
        _o.TargetActors = new int[] { _to.ID };
        bool _b = PhotonNetwork.RaiseEvent(0, _s, true, _o);
        _a(_b);
    }

    public void SendTo(byte _type, object _o, PhotonPlayer _to, System.Action<bool> _a)
    {
        RaiseEventOptions _x = new RaiseEventOptions();
        _x.TargetActors = new int[] { _to.ID };
        bool _b = PhotonNetwork.RaiseEvent(_type, _o, true, _x);
        _a(_b);
    }

    /// <summary>
    /// This property is also the filter FindPublicAndJoin matches on, so false hides the room from
    /// random joins.
    /// </summary>
    public void SetOpen(bool _b)
    {
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "Open", _b } });
    }

    /// <summary>
    /// A room that never set "Open", such as a private one, counts as open; a non-bool stored value
    /// makes the cast throw.
    /// </summary>
    public bool IsOpen()
    {
        object _b = PhotonNetwork.room.CustomProperties["Open"];
        return _b == null || (bool)_b;
    }

    /// <summary>
    /// The change comes back through OnPhotonCustomRoomPropertiesChanged on every client, this one
    /// included.
    /// </summary>
    public void SetProperty(string _key, string _value)
    {
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { _key, _value } });
    }

    public void SetProperty(string _key, double _value)
    {
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { _key, _value } });
    }


    /// <summary>
    /// Convert.ToString accepts any stored type, so a double written by the other overload is
    /// returned as text.
    /// </summary>
    public string GetProperty(string _key, string _default)
    {
        if (PhotonNetwork.room.CustomProperties.ContainsKey(_key))
            return System.Convert.ToString(PhotonNetwork.room.CustomProperties[_key]);
        else
            return _default;
    }

    /// <summary>
    /// A string value is parsed with the current culture, and Convert throws if it is not numeric.
    /// </summary>
    public double GetProperty(string _key, double _default)
    {
        if (PhotonNetwork.room.CustomProperties.ContainsKey(_key))
            return System.Convert.ToDouble(PhotonNetwork.room.CustomProperties[_key]);
        else
            return _default;
    }

    public bool HasProperty(string _key)
    {
        return PhotonNetwork.room.CustomProperties.ContainsKey(_key);
    }

    /// <summary>
    /// Called from Start and undone in OnDestroy, so a destroyed component stops receiving events.
    /// </summary>
    public void addListeners()
    {
		PhotonNetwork.OnEventCall += OnEventHandler;
    }

    public void removeListeners()
    {
		PhotonNetwork.OnEventCall -= OnEventHandler;
    }

	#region IPunCallbacks
	public void OnConnectedToPhoton()
    {
        Log("OnConnectedToPhoton");
    }
    
	/// <summary>
	/// Forwards to the game's leave handler if one was given.
	/// </summary>
	public void OnLeftRoom()
    {
        Log("OnLeftRoom");
        if(OnLeaveRoom != null)
            OnLeaveRoom();
    }
    
	public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        Log("OnMasterClientSwitched: " + newMasterClient.ID + ", isLocal: " + newMasterClient.IsLocal);
        if (OnBecameHost != null) 
			OnBecameHost(newMasterClient.IsLocal);
    }
    
	/// <summary>
	/// PUN passes the error code as a short at index 0 and the message at index 1.
	/// </summary>
	public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Log("OnPhotonCreateRoomFailed: " + (short)codeAndMsg[0] + ", " + (string)codeAndMsg[1]);
        if (_a_OnPhotonCreateRoomFailed != null) 
			_a_OnPhotonCreateRoomFailed(codeAndMsg);
    }
    
	public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Log("OnPhotonJoinRoomFailed: " + (short)codeAndMsg[0] + ", " + (string)codeAndMsg[1]);
        if (_a_OnPhotonJoinRoomFailed != null) 
			_a_OnPhotonJoinRoomFailed(codeAndMsg);
    }
    
	public void OnCreatedRoom()
    {
		Log("OnCreatedRoom: " + PhotonNetwork.room.Name);
        if (_a_OnCreatedRoom != null) 
			_a_OnCreatedRoom();
    }
    
	public void OnJoinedLobby()
    {
        Log("OnJoinedLobby");
    }
    
	public void OnLeftLobby()
    {
        Log("OnLeftLobby");
    }

	public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Log("OnFailedToConnectToPhoton: " + cause.ToString());
    }
    
	public void OnConnectionFail(DisconnectCause cause)
    {
        Log("OnConnectionFail: " + cause.ToString());
    }
    
	/// <summary>
	/// The single dispatch point for disconnects; whoever last assigned _a_OnDisconnectedFromPhoton
	/// receives it.
	/// </summary>
	public void OnDisconnectedFromPhoton()
    {
        Log("OnDisconnectedFromPhoton");
        if (_a_OnDisconnectedFromPhoton != null) 
			_a_OnDisconnectedFromPhoton();
    }
    
	public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        Log("OnPhotonInstantiate: " + info.sender.UserId + " " + info.sender.IsLocal + " " + info.photonView.viewID);
    }
    
	public void OnReceivedRoomListUpdate()
    {
        Log("OnReceivedRoomListUpdate");
    }
    
	/// <summary>
	/// The player list is refreshed before the continuation runs, so i_selfID is already valid
	/// inside join success handlers.
	/// </summary>
	public void OnJoinedRoom()
    {
        Log("OnJoinedRoom: " + PhotonNetwork.room.Name);
        RefreshPlayers();
        if (_a_OnJoinedRoom != null)
        {
            _a_OnJoinedRoom();
        }
    }

    /// <summary>
    /// Refreshes the seat list before the game is told, so the handler sees the new numbering.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        Log("OnPhotonPlayerConnected: " + newPlayer.UserId + " " + newPlayer.IsLocal + " " + newPlayer.IsMasterClient);
        RefreshPlayers();
        if (OnClientConnected != null)
            OnClientConnected(newPlayer);
    }
    
	public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        Log("OnPhotonPlayerDisconnected: " + otherPlayer.UserId + " " + otherPlayer.IsLocal + " " + otherPlayer.IsMasterClient);
        RefreshPlayers();
        if (OnClientDisconnected != null) 
			OnClientDisconnected(otherPlayer);
    }
    
	/// <summary>
	/// Logged under the join-failure label, but forwarded to the random-join continuation.
	/// </summary>
	public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Log("OnPhotonJoinRoomFailed: " + (short)codeAndMsg[0] + ", " + (string)codeAndMsg[1]);
        if (_a_OnPhotonRandomJoinFailed != null) 
			_a_OnPhotonRandomJoinFailed(codeAndMsg);
    }
    
	public void OnConnectedToMaster()
    {
        Log("OnConnectedToMaster");
        if (_a_OnConnectedToMaster != null) 
			_a_OnConnectedToMaster();
    }
    
	public void OnPhotonMaxCccuReached()
    {
        Log("OnPhotonMaxCccuReached");
    }
    
	/// <summary>
	/// The pending-operation handler runs first, then the game's handler.
	/// </summary>
	public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        Log("OnPhotonCustomRoomPropertiesChanged: " + propertiesThatChanged.ToStringFull());
        if (_a_OnPhotonCustomRoomPropertiesChanged != null) 
			_a_OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
        if (OnGamePropertyChanged != null) 
			OnGamePropertyChanged(propertiesThatChanged);
    }
    
	/// <summary>
	/// Refreshes the player list, then logs the player's user ID and changed properties.
	/// </summary>
	public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        RefreshPlayers();
        Log("OnPhotonPlayerPropertiesChanged: " + ((PhotonPlayer)playerAndUpdatedProps[0]).UserId + " " + (playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable).ToStringFull());
    }
    
	public void OnUpdatedFriendList()
    {
        Log("OnUpdatedFriendList");
    }
    
	public void OnCustomAuthenticationFailed(string debugMessage)
    {
        Log("OnCustomAuthenticationFailed: " + debugMessage);
    }
    
	public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        Log("OnCustomAuthenticationResponse");
    }
    
	public void OnWebRpcResponse(OperationResponse response)
    {
        Log("OnWebRpcResponse");
    }
    
	public void OnOwnershipRequest(object[] viewAndPlayer)
    {
        Log("OnOwnershipRequest: " + (viewAndPlayer[0] as PhotonView).viewID + " " + (viewAndPlayer[1] as PhotonPlayer).UserId);
    }
    
	public void OnLobbyStatisticsUpdate()
    {
        Log("OnLobbyStatisticsUpdate");
    }
    
	/// <summary>
	/// Forwards when another player becomes inactive or returns.
	/// </summary>
	public void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
    {
        Log("OnPhotonPlayerActivityChanged: " + otherPlayer.UserId + ", inactive: " + otherPlayer.IsInactive);
        if (OnPlayerActivityChanged != null) 
			OnPlayerActivityChanged(otherPlayer);
    }
    
	public void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        Log("OnOwnershipTransfered: " + (viewAndPlayers[0] as PhotonView).viewID + " " + (viewAndPlayers[1] as PhotonPlayer).UserId + " " + (viewAndPlayers[2] as PhotonPlayer).UserId);
    }

    /// <summary>
    /// Registered on PhotonNetwork.OnEventCall; passes every event through to OnMessage unchanged.
    /// </summary>
    public void OnEventHandler(byte eventCode, object content, int senderId)
    {
        // String concatenation logs null content as an empty string.
        Log("OnEventHandler: " + eventCode + ", " + content + " " + senderId);
        if (OnMessage != null)
			OnMessage(eventCode, content, senderId);
    }
    #endregion

    /// <summary>
    /// Set in Awake so other components can use Instance from their own Start.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        addListeners();
    }

    /// <summary>
    /// Removes the event listener before clearing Instance.
    /// </summary>
    void OnDestroy()
    {
        removeListeners();
        Instance = null;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Routes messages to _a_log when it is set, otherwise to Unity's error log so they stay
    /// visible.
    /// </summary>
    void Log(string _s)
    {
        if (_a_log != null)
            _a_log(_s);
        else
            Debug.LogError(_s);
    }
}
