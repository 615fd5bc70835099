using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Generic point-to-point or server interface adaptor
/// </summary>
public class ConnectionAdaptor : MonoBehaviour {
    /// <summary>
    /// State fields for subclasses; the base class never reads them.
    /// </summary>
    public bool b_isHost, b_isDiscoverable, b_isPrivate;
    public string s_privateRoomID;

    public System.Action<string, string> OnReceive;
    public System.Action<string> OnClientConnected, OnClientDisconnected, OnDisconnectedFromServer;

    /// <summary>
    /// Replaces any earlier handlers with assignment, not +=, so only one receiver of each event is
    /// kept. Callback arguments are strings, likely client or server IDs and payloads.
    /// </summary>
    public void Init (System.Action<string, string> receive, System.Action<string> clientConnected, System.Action<string> clientDisconnected, System.Action<string> serverDisconnected) {
        OnReceive = receive;
        OnClientConnected = clientConnected;
        OnClientDisconnected = clientDisconnected;
        OnDisconnectedFromServer = serverDisconnected;
    }

    /// <summary>
    /// Tentatively find hosted rooms
    /// </summary>
    /// <param name="_a_serverIDs"></param>
    public virtual void Find (System.Action<bool, List<string>> _a_serverIDs) { }

    /// <summary>
    /// Tentatively host a room
    /// </summary>
    /// <param name="_a"></param>
    public virtual void Host (System.Action<bool> _a) { }

    /// <summary>
    /// Tentatively host a room in private with code
    /// </summary>
    /// <param name="_a"></param>
    public virtual void HostPrivate (System.Action<bool, string> _a) { }

    /// <summary>
    /// Tentatively join a specific hosted room by its server ID
    /// </summary>
    /// <param name="_serverID"></param>
    /// <param name="_a_joined"></param>
    public virtual void Join (string _serverID, System.Action<bool> _a_joined) { }

    /// <summary>
    /// Tentatively join a specific hosted room in private by its code
    /// </summary>
    /// <param name="_serverID"></param>
    /// <param name="_a_joined"></param>
    public virtual void JoinPrivate (string _serverID, System.Action<bool> _a_joined) { }

    /// <summary>
    /// Send data to server to relay to all clients
    /// </summary>
    /// <param name="_s"></param>
    /// <param name="_a"></param>
    public virtual void Send (string _s, System.Action<bool> _a) { }
    

    /// <summary>
    /// Send data from server DIRECTLY to a client
    /// </summary>
    /// <param name="_s"></param>
    /// <param name="_to"></param>
    /// <param name="_a"></param>
    public virtual void SendTo (string _s, string _to, System.Action<bool> _a) { }

    /// <summary>
    /// Relay method for server
    /// </summary>
    /// <param name="_s"></param>
    /// <param name="_from"></param>
    /// <param name="_a"></param>
    public virtual void Relay (string _s, string _from, System.Action<bool> _a) { }

    /// <summary>
    /// Specify if server is open or not for current game
    /// </summary>
    /// <param name="_b"></param>
    public virtual void SetOpen (bool _b) { }
    /// <summary>
    /// terminate connection to server or relay server
    /// </summary>
    public virtual void Disconnect () { }

    /// <summary>
    /// Disconnect a specific client to server
    /// </summary>
    /// <param name="_ID"></param>
    public virtual void DisconnectClient (string _ID) { }

    [ContextMenu ("Debug")]
    private void d_debug () {

    }
}
