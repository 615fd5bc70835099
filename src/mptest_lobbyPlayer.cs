using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// The local player sends its ready message automatically, so a lobby with every player connected
/// can start without input.
/// </summary>
public class mptest_lobbyPlayer : NetworkLobbyPlayer {
    public mptest_lobbyPlayer ()
    {

    }

    //This hook is invoked when this player appears or disappears in the lobby. Any information you need to manage
    //in response to this behaviour should be updated here
    public override void OnClientEnterLobby() {
        base.OnClientEnterLobby();

        Debug.LogError("OnClientEnterLobby: " + isLocalPlayer);

        // Every local player readies on entry, and remote players are marked not ready.
        if (isLocalPlayer)
        {
            SetupLocalPlayer();
        }
        else
        {
            SetupOtherPlayer();
        }
    }

    //This is a hook that is invoked on clients when the local player enters the lobby.
    public override void OnStartAuthority ()
    {
        base.OnStartAuthority();

        Debug.LogError("OnStartAuthority");
        // This can run as well as OnClientEnterLobby, so the ready message may be sent more than
        // once.
        SetupLocalPlayer();
    }

    void SetupOtherPlayer()
    {
        OnClientReady(false);
    }

    void SetupLocalPlayer()
    {
        SendReadyToBeginMessage ();
    }

    public override void OnClientReady(bool readyState)
    {
    }

    public void OnPlayerListChanged(int idx)
    {
        Debug.LogError("OnPlayerListChanged: " + idx);
    }

    public void OnReadyClicked()
    {
        SendReadyToBeginMessage ();
    }

    public void OnDestroy()
    {
    }

    void UNetVersion()
    {
        
    }
    /// <summary>
    /// Adds no state of its own, so only the base class data is written.
    /// </summary>
    public override bool OnSerialize (NetworkWriter writer, bool forceAll)
    {
        bool result = false;
        result |= base.OnSerialize (writer, forceAll);

        return result;
    }

    public override void OnDeserialize (NetworkReader reader, bool initialState)
    {
        base.OnDeserialize (reader, initialState);
    }
}
