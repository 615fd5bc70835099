// Stand-in for Photon PUN (classic): one local player, rooms kept in this process, nothing on the network.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum ClientState
{
    PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected
}

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByClientTimeout }

public enum CloudRegionCode { eu, us, asia, jp, none }

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    public ReceiverGroup Receivers;
    public int[] TargetActors;
}

public class NetworkingPeer
{
    /// <summary>Leaves the room (no one stays inactive here), then returns to the master server.</summary>
    public bool OpLeaveRoom(bool becomeInactive)
    {
        return PhotonNetwork.LeaveRoomNow();
    }
}

/// <summary>The hidden runner: does the queued work of later frames; destroying it resets Photon.</summary>
public class PhotonHandler : MonoBehaviour
{
    void Update() { PhotonNetwork.RunPending(); }
    void OnDestroy() { PhotonNetwork.RunnerDestroyed(this); }
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    /// <summary>
    /// This stub never reads BackgroundTimeout, unlike PUN, which uses it as the seconds an app may
    /// stay in the background before its connection is dropped.
    /// </summary>
    public static float BackgroundTimeout = 60f;
    public static bool autoJoinLobby;
    /// <summary>Stand-in only: while true, connecting fails (OnFailedToConnectToPhoton, OnDisconnectedFromPhoton).</summary>
    public static bool SimulateNoNetwork;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    static ClientState state = ClientState.PeerCreated;
    static bool initialConnect, everConnected, timeSynced;
    static string userId, lastRoom;
    static PhotonPlayer local = new PhotonPlayer(true);
    static Room current;
    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

    // Work for later frames: (frame queued, connection epoch, action). A disconnect drops the rest.
    class Pending { public int frame, epoch; public Action action; }
    static readonly List<Pending> pending = new List<Pending>();
    static int epoch;
    static PhotonHandler runner;

    // --- state ---
    public static ClientState connectionStateDetailed { get { return state; } }

    public static ConnectionState connectionState
    {
        get
        {
            switch (state)
            {
                case ClientState.PeerCreated: case ClientState.Disconnected: return ConnectionState.Disconnected;
                case ClientState.Disconnecting: return ConnectionState.Disconnecting;
                case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
                default: return ConnectionState.Connected;
            }
        }
    }

    public static bool connecting { get { return initialConnect; } }

    public static bool connected
    {
        get
        {
            return !initialConnect && state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.Disconnecting;
        }
    }

    public static bool connectedAndReady
    {
        get { return connected && state != ClientState.ConnectingToMasterserver && state != ClientState.Joining; }
    }

    public static bool inRoom { get { return state == ClientState.Joined; } }
    public static Room room { get { return current; } }
    public static PhotonPlayer player { get { return local; } }

    public static PhotonPlayer[] playerList { get { return current == null ? new PhotonPlayer[0] : current.players.ToArray(); } }

    public static PhotonPlayer[] otherPlayers
    {
        get
        {
            if (current == null) return new PhotonPlayer[0];
            return current.players.FindAll(p => !p.IsLocal).ToArray();
        }
    }

    /// <summary>
    /// This stub gives a fixed 1 while connected, unlike PUN, which reports the players counted on
    /// the server, in rooms and on the master server.
    /// </summary>
    public static int countOfPlayers { get { return connected ? 1 : 0; } }
    public static int countOfRooms { get { return rooms.Count; } }
    /// <summary>
    /// This stub reports eu for any connection, unlike PUN, which gives the region the client
    /// actually connected to.
    /// </summary>
    public static CloudRegionCode CloudRegion { get { return connected ? CloudRegionCode.eu : CloudRegionCode.none; } }

    /// <summary>Server time in seconds: the game's unscaled clock, 0 until the first connection.</summary>
    public static double time { get { return timeSynced ? Time.unscaledTime : 0d; } }

    // --- connecting ---
    public static bool ConnectUsingSettings(string gameVersion)
    {
        // This stub ignores gameVersion, unlike PUN, which uses it to keep clients of different
        // game versions apart.
        if (state != ClientState.PeerCreated && state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        StartConnect(null);
        return true;
    }

    public static bool Reconnect()
    {
        if (!everConnected || state != ClientState.Disconnected)
        {
            Debug.LogWarning("Reconnect() failed. It seems the client wasn't connected before or is not disconnected. State: " + state);
            return false;
        }
        StartConnect(null);
        return true;
    }

    public static bool ReconnectAndRejoin()
    {
        if (!everConnected || lastRoom == null || state != ClientState.Disconnected)
        {
            Debug.LogWarning("ReconnectAndRejoin() failed. It seems the client wasn't in a room before or is not disconnected. State: " + state);
            return false;
        }
        StartConnect(lastRoom);
        return true;
    }

    static void StartConnect(string rejoinRoom)
    {
        state = ClientState.ConnectingToMasterserver;
        initialConnect = true;
        Later(() =>
        {
            if (SimulateNoNetwork) { Disconnected(DisconnectCause.ExceptionOnConnect); return; }
            initialConnect = false;
            everConnected = timeSynced = true;
            if (userId == null) userId = Guid.NewGuid().ToString();
            local.UserId = userId;
            SendCallback("OnConnectedToPhoton");
            if (rejoinRoom == null) { ToMaster(); return; }
            // A rejoin goes straight to the room; if it is gone, PUN falls back to the master server.
            state = ClientState.Joining;
            if (!JoinExisting(rejoinRoom, ClientState.ConnectingToMasterserver)) Later(ToMaster);
        });
    }

    static void ToMaster()
    {
        if (autoJoinLobby)
        {
            state = ClientState.JoinedLobby;
            SendCallback("OnJoinedLobby");
            SendCallback("OnReceivedRoomListUpdate");
        }
        else
        {
            state = ClientState.ConnectedToMaster;
            SendCallback("OnConnectedToMaster");
        }
    }

    public static void Disconnect()
    {
        if (state == ClientState.PeerCreated || state == ClientState.Disconnected)
        {
            Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + state);
            return;
        }
        if (state == ClientState.Disconnecting) return;
        epoch++;
        state = ClientState.Disconnecting;
        Later(() => Disconnected(null));
    }

    static void Disconnected(DisconnectCause? cause)
    {
        epoch++;
        if (cause != null) SendCallback(initialConnect ? "OnFailedToConnectToPhoton" : "OnConnectionFail", cause.Value);
        initialConnect = false;
        LeftRoomCleanup();
        state = ClientState.Disconnected;
        SendCallback("OnDisconnectedFromPhoton");
    }

    // --- rooms ---
    static bool ReadyOnMaster(string op)
    {
        if (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby) return true;
        Debug.LogWarning(op + " failed. Client is not on Master Server or not yet ready to call operations. State: " + state);
        return false;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // This stub ignores typedLobby and keeps every room in one list, unlike PUN, which lists
        // the new room in the given lobby.
        if (!ReadyOnMaster("CreateRoom")) return false;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        RoomOptions o = roomOptions ?? new RoomOptions();
        ClientState back = state;
        state = ClientState.Joining;
        Later(() =>
        {
            if (rooms.ContainsKey(name)) { Failed(back, "OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist."); return; }
            var r = new Room(name, o);
            rooms[name] = r;
            Enter(r, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!ReadyOnMaster("JoinRoom")) return false;
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required."); return false; }
        ClientState back = state;
        state = ClientState.Joining;
        Later(() => JoinExisting(roomName, back));
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!ReadyOnMaster("JoinRandomRoom")) return false;
        ClientState back = state;
        state = ClientState.Joining;
        Later(() =>
        {
            foreach (Room r in rooms.Values)
                if (r.IsOpen && r.IsVisible && !r.Full && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers) && r.Matches(expectedCustomRoomProperties))
                {
                    Enter(r, false);
                    return;
                }
            Failed(back, "OnPhotonRandomJoinFailed", 32760, "No match found");
        });
        return true;
    }

    static bool JoinExisting(string name, ClientState back)
    {
        Room r;
        if (!rooms.TryGetValue(name, out r)) Failed(back, "OnPhotonJoinRoomFailed", 32758, "Game does not exist");
        else if (!r.IsOpen) Failed(back, "OnPhotonJoinRoomFailed", 32764, "Game closed");
        else if (r.Full) Failed(back, "OnPhotonJoinRoomFailed", 32765, "Game full");
        else { Enter(r, false); return true; }
        return false;
    }

    static void Failed(ClientState back, string callback, short code, string message)
    {
        state = back;
        SendCallback(callback, code, message);
    }

    static void Enter(Room r, bool created)
    {
        local.ID = r.nextActor++;
        r.players.Add(local);
        if (r.players.Count == 1) r.masterId = local.ID;
        current = r;
        lastRoom = r.Name;
        state = ClientState.Joined;
        if (created) SendCallback("OnCreatedRoom");
        SendCallback("OnJoinedRoom");
    }

    internal static bool LeaveRoomNow()
    {
        if (state != ClientState.Joined) return false;
        state = ClientState.Leaving;
        Later(() =>
        {
            LeftRoomCleanup();
            state = ClientState.ConnectingToMasterserver;
            Later(ToMaster);
        });
        return true;
    }

    // Photon closes a room when its last player is gone.
    static void LeftRoomCleanup()
    {
        Room r = current;
        if (r == null) return;
        current = null;
        r.players.Remove(local);
        local.ID = -1;
        if (r.players.Count == 0) rooms.Remove(r.Name);
        SendCallback("OnLeftRoom");
    }

    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!local.IsMasterClient) { Debug.LogError("CloseConnection: Only the masterclient can kick another player."); return false; }
        if (kickPlayer == null) { Debug.LogError("CloseConnection: No such player connected!"); return false; }
        // The kicked client leaves the room when the master's request reaches it.
        if (kickPlayer.IsLocal) Later(() => LeaveRoomNow());
        return true;
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!inRoom || !local.IsMasterClient || masterClientPlayer == null || !current.players.Contains(masterClientPlayer)) return false;
        current.masterId = masterClientPlayer.ID;
        Later(() => SendCallback("OnMasterClientSwitched", masterClientPlayer));
        return true;
    }

    /// <summary>Removes keys from the local player's properties, locally only (as PUN does).</summary>
    public static void RemovePlayerCustomProperties(string[] customPropertiesToDelete)
    {
        if (customPropertiesToDelete == null || customPropertiesToDelete.Length == 0) { local.CustomProperties.Clear(); return; }
        foreach (string key in customPropertiesToDelete) local.CustomProperties.Remove(key);
    }

    // --- events ---
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        // This stub ignores sendReliable, unlike PUN, which uses it to choose between reliable and
        // unreliable sending.
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        if (options == null) options = RaiseEventOptions.Default;
        bool toLocal = options.TargetActors != null
            ? Array.IndexOf(options.TargetActors, local.ID) >= 0
            : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && local.IsMasterClient);
        byte[] wire = Protocol.Serialize(eventContent);
        int sender = local.ID;
        Room r = current;
        if (toLocal)
            Later(() =>
            {
                if (current == r && inRoom && OnEventCall != null) OnEventCall(eventCode, Protocol.Deserialize(wire), sender);
            });
        return true;
    }

    // --- callbacks and the runner ---
    /// <summary>PUN's callback message: sent by name to every object with an active MonoBehaviour;
    /// one argument goes as itself, several as one object[].</summary>
    internal static void SendCallback(string method, params object[] args)
    {
        object value = args.Length == 0 ? null : args.Length == 1 ? args[0] : args;
        var targets = new List<GameObject>();
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (!targets.Contains(mb.gameObject)) targets.Add(mb.gameObject);
        foreach (GameObject go in targets)
            if (go != null) go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    static void Later(Action action)
    {
        if (runner == null)
        {
            var go = new GameObject("PhotonMono");
            go.hideFlags = HideFlags.HideInHierarchy;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<PhotonHandler>();
        }
        pending.Add(new Pending { frame = Time.frameCount, epoch = epoch, action = action });
    }

    internal static void RunPending()
    {
        int frame = Time.frameCount;
        for (int i = 0; i < pending.Count;)
        {
            Pending p = pending[i];
            if (p.frame >= frame) { i++; continue; }
            pending.RemoveAt(i);
            if (p.epoch == epoch) p.action();
        }
    }

    internal static void RunnerDestroyed(PhotonHandler handler)
    {
        if (!ReferenceEquals(handler, runner)) return;
        runner = null;
        pending.Clear();
        epoch++;
        state = ClientState.PeerCreated;
        initialConnect = everConnected = timeSynced = false;
        userId = lastRoom = null;
        local = new PhotonPlayer(true);
        current = null;
        rooms.Clear();
        SimulateNoNetwork = false;
    }
}
