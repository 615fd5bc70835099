// Stand-in for Photon PUN (classic): players, the room, views and the callback interface.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer
{
    internal PhotonPlayer(bool isLocal) { IsLocal = isLocal; ID = -1; }

    public readonly bool IsLocal;
    public int ID { get; internal set; }
    public string UserId { get; internal set; }
    public string userId { get { return UserId; } }
    public bool IsInactive { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();

    public bool IsMasterClient
    {
        get { Room r = PhotonNetwork.room; return r != null && ID > 0 && r.masterId == ID; }
    }

    /// <summary>Merges the properties (null removes a key) and raises OnPhotonPlayerPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = Room.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.room != null) PhotonNetwork.SendCallback("OnPhotonPlayerPropertiesChanged", this, changed);
    }

    public static PhotonPlayer Find(int ID)
    {
        foreach (PhotonPlayer p in PhotonNetwork.playerList) if (p.ID == ID) return p;
        return null;
    }
}

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId, nextActor = 1;
    string[] listedInLobby = new string[0];

    internal Room(string name, RoomOptions o)
    {
        Name = name;
        MaxPlayers = o.MaxPlayers;
        IsOpen = o.IsOpen;
        IsVisible = o.IsVisible;
    }

    public string Name { get; private set; }
    public byte MaxPlayers { get; set; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public Hashtable CustomProperties { get; private set; } = new Hashtable();

    internal bool Full { get { return MaxPlayers != 0 && players.Count >= MaxPlayers; } }

    /// <summary>Merges the properties (null removes a key) and raises OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = Merge(CustomProperties, propertiesToSet);
        PhotonNetwork.SendCallback("OnPhotonCustomRoomPropertiesChanged", changed);
    }

    /// <summary>Only these keys can filter JoinRandomRoom.</summary>
    public void SetPropertiesListedInLobby(string[] propsListedInLobby)
    {
        listedInLobby = propsListedInLobby ?? new string[0];
    }

    internal bool Matches(Hashtable expected)
    {
        if (expected == null) return true;
        foreach (var kv in expected)
            if (System.Array.IndexOf(listedInLobby, kv.Key as string) < 0 || !Equals(CustomProperties[kv.Key], kv.Value)) return false;
        return true;
    }

    // Photon keeps string keys only.
    internal static Hashtable Merge(Hashtable target, Hashtable props)
    {
        var changed = new Hashtable();
        foreach (var kv in props)
        {
            if (!(kv.Key is string)) continue;
            changed[kv.Key] = kv.Value;
            if (kv.Value == null) target.Remove(kv.Key); else target[kv.Key] = kv.Value;
        }
        return changed;
    }
}

/// <summary>
/// Only the view id is kept in this stub; PUN's PhotonView also tracks its owner and whether it is
/// mine, and sends RPCs.
/// </summary>
public class PhotonView : MonoBehaviour
{
    public int viewID;
}

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
    public PhotonView photonView;
}

/// <summary>
/// Empty in this stub; PUN's PhotonStream carries the values of OnPhotonSerializeView through
/// SendNext and ReceiveNext.
/// </summary>
public class PhotonStream { }

/// <summary>PUN's callbacks; PUN calls them by name on every MonoBehaviour, implementing this is optional.</summary>
public interface IPunCallbacks
{
    void OnConnectedToPhoton();
    void OnLeftRoom();
    void OnMasterClientSwitched(PhotonPlayer newMasterClient);
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);
    void OnPhotonJoinRoomFailed(object[] codeAndMsg);
    void OnCreatedRoom();
    void OnJoinedLobby();
    void OnLeftLobby();
    void OnFailedToConnectToPhoton(DisconnectCause cause);
    void OnConnectionFail(DisconnectCause cause);
    void OnDisconnectedFromPhoton();
    void OnPhotonInstantiate(PhotonMessageInfo info);
    void OnReceivedRoomListUpdate();
    void OnJoinedRoom();
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
    void OnPhotonRandomJoinFailed(object[] codeAndMsg);
    void OnConnectedToMaster();
    void OnPhotonMaxCccuReached();
    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged);
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
    void OnUpdatedFriendList();
    void OnCustomAuthenticationFailed(string debugMessage);
    void OnCustomAuthenticationResponse(Dictionary<string, object> data);
    void OnWebRpcResponse(OperationResponse response);
    void OnOwnershipRequest(object[] viewAndPlayer);
    void OnLobbyStatisticsUpdate();
    void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer);
    void OnOwnershipTransfered(object[] viewAndPlayers);
}
