/*
 * Customizes the UNet lobby manager for a multiplayer test. It keeps a readable status in
 * s_status, remembers the created match id, and loads the play scene once every occupied lobby
 * slot is ready or when ForceStart is called. Lobby player creation on the server is left to the
 * base manager. Awake publishes the instance, Start resets the status to offline, and OnDestroy
 * clears the instance.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

public class mptest_lobby : NetworkLobbyManager
{
    public static mptest_lobby Instance  { get; private set; }

	[HideInInspector] public bool _isMatchmaking = false;

    /// <summary>
    /// When set, destroying the match also stops the matchmaker and the host.
    /// </summary>
    protected bool _disconnectServer = false;
    protected ulong _currentMatchID;
    public string s_status;

	// called on quit
	public void QuitClient()
	{
		StopClient();
        if (_isMatchmaking)
		{
			StopMatchMaker();
		}
	}

    #region server management

	public override void OnStartHost()
    {
        base.OnStartHost();
        s_status = "Hosting: " + networkAddress;
    }

    public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        base.OnMatchCreate(success, extendedInfo, matchInfo);
        _currentMatchID = (System.UInt64)matchInfo.networkId;
    }

    public override void OnDestroyMatch(bool success, string extendedInfo)
    {
        base.OnDestroyMatch(success, extendedInfo);
        if (_disconnectServer)
        {
            StopMatchMaker();
            StopHost();
        }
    }

	public override GameObject OnLobbyServerCreateLobbyPlayer (NetworkConnection conn, short playerControllerId)
	{
		Debug.LogError("OnLobbyServerCreateLobbyPlayer: " + playerControllerId);

        // Returning null lets the base lobby manager create its default lobby player object.
        return null;
	}

	public override void OnLobbyServerPlayerRemoved (NetworkConnection conn, short playerControllerId)
	{
		Debug.LogError ("OnLobbyServerPlayerRemoved");
    }

	public override void OnLobbyServerDisconnect (NetworkConnection conn)
	{
		Debug.LogError ("OnLobbyServerDisconnect");
    }

    public override bool OnLobbyServerSceneLoadedForPlayer (GameObject lobbyPlayer, GameObject gamePlayer)
	{
		Debug.LogError ("OnLobbyServerSceneLoadedForPlayer");

        // Returning true lets the lobby player be replaced by the game player.
        return true;
    }

    public override void OnLobbyServerPlayersReady ()
    {
        bool allReady = true;
        // Empty slots are skipped, so only joined players are checked; with no players at all,
        // allReady stays true.
        for(int i = 0; i < lobbySlots.Length; ++i)
        {
            if(lobbySlots[i] != null)
                allReady &= lobbySlots[i].readyToBegin;
        }

        if(allReady)
        {
			Debug.LogError ("OnAllReady");
            ServerChangeScene(playScene);
        }
    }

	public void ForceStart()
	{
		// Changes scene without checking whether players are ready.
		ServerChangeScene (playScene);
	}

    #endregion



    #region client callbacks

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);

        Debug.LogError("OnClientConnect");

        if (!NetworkServer.active)
        {//only to do on pure client (not self hosting client)
            s_status = "Client" + networkAddress;
        }
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        Debug.LogError("OnClientDisconnect");
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Debug.LogError("OnClientError " + errorCode);
        // Code 6 is shown as a timeout; any other code appears as its number.
        s_status = "Cient error : " + (errorCode == 6 ? "timeout" : errorCode.ToString());
    }

	public void addListeners()
	{

	}

	public void removeListeners()
	{

	}

    void Awake()
    {
        Instance = this;
    }
    
    void Start ()
    {
        addListeners();
        s_status = "Offline";
		_isMatchmaking = false;
    }

	void OnDestroy()
	{
		removeListeners ();

        Instance = null;
	}

    void Update ()
    {

    }

    [ContextMenu("Debug")]
    void d_debug()
    {
    }
    #endregion
}
