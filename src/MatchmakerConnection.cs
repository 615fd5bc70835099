/*
 * Wraps Unity's matchmaker and relay transport behind the ConnectionAdaptor interface. Matchmaker
 * requests list, create or join matches, and their asynchronous results arrive in the OnMatch
 * handlers, which open a relay host through StartServer or ConnectThroughRelay and then report to
 * the callback the request stored. Update polls the transport each frame and turns connect, data
 * and disconnect events into the adaptor's events, while Send, SendTo and Relay write one string
 * to the tracked connection ids. Join works only with IDs handed out by a prior Find, and
 * reconnectInfo keeps the last session's role, network ID and domain for Rehost, Rejoin and
 * Reconnect. Awake must run before any matchmaker call and Start before any send, and
 * OnConnectionDropped clears all session state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

public class MatchmakerConnection : ConnectionAdaptor
{
    /// <summary>
    /// Details of the last successful session, filled by StartServer or ConnectThroughRelay, with
    /// the domain set earlier by the host or join call that led there; Reconnect() reads it back.
    /// </summary>
    public ReconnectInfo reconnectInfo = new ReconnectInfo();
    public bool b_ConnectionEstablished;
    public bool b_MatchCreated;
    public bool b_MatchJoined;
    /// <summary>
    /// -1 means no transport host is open; Update skips polling while it holds this value, and
    /// OnConnectionDropped restores it.
    /// </summary>
    public int m_HostId = -1;
    /// <summary>
    /// Relay connection ids added on each ConnectEvent and removed on DisconnectEvent; the send
    /// methods iterate this list.
    /// </summary>
    public List<int> m_ConnectionIds = new List<int>();

    public string m_LastReceivedMessage = String.Empty;
    /// <summary>
    /// For a host, netID is the network ID of the match it created; for a client, it is the ID of
    /// the match it joined. i_domain is the matchmaker request domain, 0 for public matches or the
    /// room number for private ones.
    /// </summary>
    public class ReconnectInfo
    {
        public bool b_isHost = false;
        public UInt64 netID = 0;
        public Int32 i_domain = 0;
    }

    public MatchInfo matchInfo;
    public NetworkMatch m_NetworkMatch;

    /// <summary>
    /// Maps the string IDs handed to callers by Find to the listed matches; only the latest listing
    /// is kept.
    /// </summary>
    private Dictionary<string, MatchInfoSnapshot> d_matchInfos = new Dictionary<string, MatchInfoSnapshot>();

    private NetworkWriter m_Writer;
    private NetworkReader m_Reader;
    private byte[] m_ReceiveBuffer;

    private const int k_ServerPort = 25000;
    private const int k_MaxMessageSize = 65535;

    private const int k_domain = 0;
    /// <summary>
    /// Counter used to build the keys of d_matchInfos. It is not reset by a new listing, so IDs
    /// keep growing across Find calls until OnConnectionDropped sets it back to 0.
    /// </summary>
    private int i_lastNetworkID = 0;

    public static MatchmakerConnection Instance { get; private set; }

    /// <summary>
    /// Callbacks stored per kind of request, because the result is only known in the asynchronous
    /// matchmaker handler or after the relay connect; each new request of a kind overwrites the
    /// previous one.
    /// </summary>
    public Action<bool> _a_host;
    public Action<bool, string> _a_hostPrivate;
    public Action<bool> _a_join;
    public Action<bool> _a_rehost;
    public Action<bool> _a_rejoin;
    public Action<bool> _a_reconnect;
    public Action<string> _a_log;
    public enum HostType
    {
        Public,
        Private,
        Rehost
    }
    public enum JoinType
    {
        Join,
        Rejoin,
        Reconnect
    }

    public override void Find(Action<bool, List<string>> _a_serverIDs)
    {
        Find(_a_serverIDs, k_domain, "public");
    }

    /// <summary>
    /// Lists page 0 with a page size of 1 in the given domain, filtered by match name, so each
    /// listing holds at most one match. Each result gets the next counter value as its key. For
    /// example, with the counter at 3, one listed match is stored under "3" and the counter becomes
    /// 4, and the caller receives ["3"].
    /// </summary>
    public void Find(Action<bool, List<string>> _a_serverIDs, int _domain, string _filter)
    {
        m_NetworkMatch.ListMatches(0, 1, _filter, true, 0, _domain, (_success, _info, _matches) =>
        {
            if (_success)
            {
                Log("Listed matches: " + _matches.Count);
                // Clearing drops keys from earlier listings, so Join with an older ID fails with
                // false.
                d_matchInfos.Clear();
                for (int i = 0; i < _matches.Count; i++)
                {
                    d_matchInfos[i_lastNetworkID.ToString()] = _matches[i];
                    i_lastNetworkID++;
                }
                _a_serverIDs.Invoke(true, new List<string>(d_matchInfos.Keys));
            }
            else
            {
                _a_serverIDs.Invoke(false, null);
            }
        });
    }

    public override void Host(Action<bool> _a)
    {
        _a_host = _a;
        Log("Creating match");
        reconnectInfo.i_domain = 0;
        m_NetworkMatch.CreateMatch("public", 4, true, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchCreate);
    }

    /// <summary>
    /// Picks a random room number from 1 to 99999, lists the domain with that number, and creates a
    /// match there only if the domain is empty. When the domain already holds a match or the
    /// listing fails, it retries with a new number. The public overload starts at 10, so at most
    /// ten numbers are tried before the caller gets false.
    /// </summary>
    public void HostPrivate(Action<bool, string> _a, int _retriesLeft)
    {
        _a_hostPrivate = _a;
        if (_retriesLeft <= 0)
        {
            _a_hostPrivate.Invoke(false, "0");
            return;
        }
        int _id = UnityEngine.Random.Range(1, 100000);
        Find(delegate (bool __b, List<string> __l)
        {
            if (__b && __l.Count == 0)
            {
                Log("Creating private match: " + _id);
                // The room number doubles as the private match's domain, so JoinPrivate can find
                // it by listing that domain.
                s_privateRoomID = _id.ToString();
                reconnectInfo.i_domain = _id;
                m_NetworkMatch.CreateMatch("private", 4, true, string.Empty, string.Empty, string.Empty, 0, _id, OnPrivateMatchCreate);
            }
            else
            {
                HostPrivate(_a, _retriesLeft - 1);
            }
        }, _id, "private" );
    }

    public override void HostPrivate(Action<bool, string> _a)
    {
        HostPrivate(_a, 10);
    }

    /// <summary>
    /// _serverID must be a key from the most recent Find; a public join uses domain 0.
    /// </summary>
    public override void Join(string _serverID, Action<bool> _a_joined)
    {
        Log("Joining public match");
        _a_join = _a_joined;
        if (!d_matchInfos.ContainsKey(_serverID))
        {
            _a_join.Invoke(false);
            return;
        }

        reconnectInfo.i_domain = 0;
        MatchInfoSnapshot match = d_matchInfos[_serverID];
        m_NetworkMatch.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchJoined);
    }

    public override void JoinPrivate(string _serverID, Action<bool> _a_joined)
    {
        Log("Joining private match");
        _a_join = _a_joined;
        // Private rooms are found by listing the domain equal to the room number. An entered ID
        // that is not numeric is reported to the caller as a failed join.
        int _domain;
        if (!int.TryParse(_serverID, out _domain))
        {
            _a_join.Invoke(false);
            return;
        }
        Find(delegate (bool __b, List<string> __l)
        {
            if (__b && __l.Count > 0)
            {
                reconnectInfo.i_domain = _domain;
                // Picks a random entry, but with a page size of one the list holds a single key
                // here.
                MatchInfoSnapshot match = d_matchInfos[__l[UnityEngine.Random.Range(0, __l.Count)]];
                m_NetworkMatch.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, _domain, OnMatchJoined);
            }
            else
            {
                _a_join.Invoke(false);
            }
        }, _domain, "private"); ;
    }

    /// <summary>
    /// Leaves the current match and creates a new public match named after the old network ID.
    /// Rejoin and a host-side Reconnect search for that name, which is how other players find the
    /// new host.
    /// </summary>
    public void Rehost(NetworkID id, Action<bool> _a)
    {
        Disconnect();
        _a_rehost = _a;
        Log("Rehosting match: " + id.ToString());
        m_NetworkMatch.CreateMatch(id.ToString(), 4, true, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchRehost);
    }

    /// <summary>
    /// Lists domain 0 for a match whose name is the old network ID, as created by Rehost, and joins
    /// it. An empty or failed listing retries, so a client can wait for the new host to appear; the
    /// public overload allows 10 attempts.
    /// </summary>
    public void Rejoin(NetworkID id, Action<bool> _a, int _retriesLeft)
    {
        Disconnect();
        if (_retriesLeft <= 0)
        {
            _a_rejoin.Invoke(false);
            return;
        }
        Log("Rejoining match: " + id.ToString());
        _a_rejoin = _a;
        Find(delegate (bool __b, List<string> __l)
        {
            if (__b && __l.Count > 0)
            {
                MatchInfoSnapshot match = d_matchInfos[__l[UnityEngine.Random.Range(0, __l.Count)]];
                m_NetworkMatch.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchRejoined);
            }
            else
            {
                Rejoin(id, _a, _retriesLeft - 1);
            }
        }, 0, id.ToString());
    }

    public void Rejoin(NetworkID id, Action<bool> _a)
    {
        Rejoin(id, _a, 10);
    }

    /// <summary>
    /// A former host looks up the match named after its old network ID, as Rehost names it. A
    /// former client joins the stored network ID directly in the stored domain. The counter stops
    /// the retries when it reaches 0; Reconnect(Action) starts it at 5.
    /// </summary>
    public void Reconnect(ReconnectInfo _info, Action<bool> _a, int _retriesLeft)
    {
        Disconnect();
        if (_retriesLeft == 0)
        {
            _a_reconnect.Invoke(false);
            return;
        }
        Log("Reconnecting to match: " + _info.netID.ToString());
        _a_reconnect = _a;
        if (_info.b_isHost)
        {
            Find(delegate (bool __b, List<string> __l)
            {
                if (__b && __l.Count > 0)
                {
                    reconnectInfo.i_domain = 0;
                    MatchInfoSnapshot match = d_matchInfos[__l[UnityEngine.Random.Range(0, __l.Count)]];
                    m_NetworkMatch.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, 0, OnMatchReconnected);
                }
                else
                {
                    Reconnect(_info, _a, _retriesLeft - 1);
                }
            }, 0, _info.netID.ToString());
        }
        else
        {
            m_NetworkMatch.JoinMatch((NetworkID)_info.netID, string.Empty, string.Empty, string.Empty, 0, _info.i_domain, OnMatchReconnected);
        }
        
    }

    public void Reconnect(Action<bool> _a)
    {
        Reconnect(reconnectInfo, _a, 5);
    }


    /// <summary>
    /// The writer serializes the string into its buffer, and only the first Position bytes go out
    /// on channel 0, the single ReliableSequenced channel set up in SetupHost. A failure on one
    /// connection does not stop sending to the others; the callback gets false if any send failed.
    /// </summary>
    public override void Send(string _s, Action<bool> _a)
    {
        m_Writer.SeekZero();
        m_Writer.Write(_s);

        byte error;
        bool success = true;
        for (int i = 0; i < m_ConnectionIds.Count; ++i)
        {
            NetworkTransport.Send(m_HostId, m_ConnectionIds[i], 0, m_Writer.AsArray(), (int)m_Writer.Position, out error);
            if ((NetworkError)error != NetworkError.Ok)
            {
                Log("Failed to send message: " + (NetworkError)error);
                success = false;

            }

        }
        _a.Invoke(success);
    }

    /// <summary>
    /// Sends only to the connection whose id equals _id parsed as an integer, so _id must be a
    /// numeric connection id as produced by Update.
    /// </summary>
    public override void SendTo(string _s, string _id, Action<bool> _a)
    {
        m_Writer.SeekZero();
        m_Writer.Write(_s);

        byte error;
        bool success = true;
        for (int i = 0; i < m_ConnectionIds.Count; ++i)
        {
            if (m_ConnectionIds[i] != Convert.ToInt32(_id))
            {
                continue;
            }
            NetworkTransport.Send(m_HostId, m_ConnectionIds[i], 0, m_Writer.AsArray(), (int)m_Writer.Position, out error);
            if ((NetworkError)error != NetworkError.Ok)
            {
                Log("Failed to send message: " + (NetworkError)error);
                success = false;

            }

        }
        _a.Invoke(success);
    }

    /// <summary>
    /// Sends to every connection except _id, so a host can pass a client's message on to the other
    /// players.
    /// </summary>
    public override void Relay(string _s, string _id, Action<bool> _a)
    {
        m_Writer.SeekZero();
        m_Writer.Write(_s);

        byte error;
        bool success = true;
        for (int i = 0; i < m_ConnectionIds.Count; ++i)
        {
            if (m_ConnectionIds[i] == Convert.ToInt32(_id))
            {
                continue;
            }
            NetworkTransport.Send(m_HostId, m_ConnectionIds[i], 0, m_Writer.AsArray(), (int)m_Writer.Position, out error);
            if ((NetworkError)error != NetworkError.Ok)
            {
                Log("Failed to send message: " + (NetworkError)error);
                success = false;

            }

        }
        _a.Invoke(success);
    }
    /// <summary>
    /// Acts only for a host being opened; marking the match listed happens through the matchmaker,
    /// and b_isDiscoverable changes only when that call succeeds.
    /// </summary>
    public override void SetOpen(bool _b)
    {
        if (matchInfo == null)
            return;

        if (b_isHost && _b)
        {

            m_NetworkMatch.SetMatchAttributes(matchInfo.networkId, _b, 0, (__b,_info) =>
            {
                if (__b)
                {
                    b_isDiscoverable = true;
                    Log("Set match attributes");
                }
                else
                {
                    Log("Failed to set match attributes: " + _info);
                }
            });
        }
    }

    public override void Disconnect()
    {
        if (matchInfo == null)
            return;
        

        // The state is reset here at once through OnConnectionDropped, so a late matchmaker answer
        // cannot touch a match started after this call.
        m_NetworkMatch.DropConnection(matchInfo.networkId, matchInfo.nodeId, 0, (__b, __s) => { });
        OnConnectionDropped(true, string.Empty);
    }

    /// <summary>
    /// ID is the decimal connection id reported by the client events; clients cannot disconnect
    /// others.
    /// </summary>
    public override void DisconnectClient(string ID)
    {
        if (!b_isHost)
            return;
        
        byte error;

        NetworkTransport.Disconnect(m_HostId, Convert.ToInt32(ID), out error);
        if ((NetworkError)error == NetworkError.Ok)
        {
            Log("Disconnected client");
        }
        else
        {
            Log("Failed to disconnect client: " + (NetworkError)error);
        }
    }
    public void addListeners()
    {

    }
    public void removeListeners()
    {

    }
    /// <summary>
    /// Frees the transport's sockets when the application exits.
    /// </summary>
    void OnApplicationQuit()
    {
        NetworkTransport.Shutdown();
    }

    /// <summary>
    /// On success, stores the match and registers its access token, which the relay connection in
    /// StartServer needs, and then reports through StartServer. On failure, it reports false right
    /// away.
    /// </summary>
    public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo _matchInfo)
    {
        if (success)
        {
            Log("Create match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);


            b_isHost = true;
            b_MatchCreated = true;
            b_isPrivate = false;
            StartServer(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, HostType.Public);
        }
        else
        {
            _a_host.Invoke(false);
            Log("Create match failed: " + extendedInfo);
        }
    }

    public virtual void OnPrivateMatchCreate(bool success, string extendedInfo, MatchInfo _matchInfo)
    {
        if (success)
        {
            Log("Create private match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);

            b_isHost = true;
            b_isPrivate = true;
            b_MatchCreated = true;
            StartServer(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, HostType.Private);
        }
        else
        {
            // The private host callback takes a string alongside the success flag; here it is sent
            // with false.
            _a_hostPrivate.Invoke(false, "00000");
            Log("Create private match failed: " + extendedInfo);
        }
    }
    /// <summary>
    /// Same as OnMatchCreate but reports through _a_rehost and leaves b_isPrivate unchanged.
    /// </summary>
    public virtual void OnMatchRehost(bool success, string extendedInfo, MatchInfo _matchInfo)
    {
        if (success)
        {
            Log("Create match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
            b_isHost = true;
            b_MatchCreated = true;
            StartServer(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, HostType.Rehost);
        }
        else
        {
            _a_rehost.Invoke(false);
            Log("Create match failed: " + extendedInfo);
        }
    }
    /// <summary>
    /// After a successful matchmaker join, the access token is set before connecting, and
    /// ConnectThroughRelay reports the final result to _a_join.
    /// </summary>
    public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo _matchInfo) 
    {
        
        if (success)
        {
            Log("Join match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);

            b_MatchJoined = true;
            Log("Connecting to " +
                        "Address:" + matchInfo.address +
                        " Port:" + matchInfo.port +
                        " NetworKID: " + matchInfo.networkId +
                        " NodeID: " + matchInfo.nodeId
                        );
            ConnectThroughRelay(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, JoinType.Join);

        }
        else
        {
            Log("Join match failed: " + extendedInfo);
            _a_join.Invoke(false);
        }
    }

    public virtual void OnMatchRejoined(bool success, string extendedInfo, MatchInfo _matchInfo)
    {

        if (success)
        {
            Log("Rejoin match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
            b_MatchJoined = true;
            Log("Connecting to " +
                        "Address:" + matchInfo.address +
                        " Port:" + matchInfo.port +
                        " NetworKID: " + matchInfo.networkId +
                        " NodeID: " + matchInfo.nodeId
                        );
            ConnectThroughRelay(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, JoinType.Rejoin);

        }
        else
        {
            Log("Join match failed: " + extendedInfo);
            _a_rejoin.Invoke(false);
        }
    }

    public void OnMatchReconnected(bool success, string extendedInfo, MatchInfo _matchInfo)
    {

        if (success)
        {
            Log("Reconnect match succeeded");
            matchInfo = _matchInfo;
            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);

            b_MatchJoined = true;
            Log("Connecting to " +
                        "Address:" + matchInfo.address +
                        " Port:" + matchInfo.port +
                        " NetworKID: " + matchInfo.networkId +
                        " NodeID: " + matchInfo.nodeId
                        );
            ConnectThroughRelay(matchInfo.address, matchInfo.port, matchInfo.networkId, matchInfo.nodeId, JoinType.Reconnect);

        }
        else
        {
            Log("Join match failed: " + extendedInfo);
            _a_reconnect.Invoke(false);
        }
    }



    /// <summary>
    /// Shuts the transport down and resets every session field so Update stops polling and a new
    /// Host or Join starts from scratch. The next SetupHost call initializes the transport again.
    /// reconnectInfo is kept so Reconnect can still use it.
    /// </summary>
    public void OnConnectionDropped(bool success, string extendedInfo)
    {

        Log("Connection has been dropped on matchmaker server");
        NetworkTransport.Shutdown();
        m_HostId = -1;
        b_isHost = false;
        b_isDiscoverable = false;
        m_ConnectionIds.Clear();
        matchInfo = null;
        b_MatchCreated = false;
        b_MatchJoined = false;
        b_ConnectionEstablished = false;
        i_lastNetworkID = 0;
    }

    /// <summary>
    /// NetworkMatch is added here so matchmaker calls work from the first frame; Instance points at
    /// the most recently awakened component.
    /// </summary>
    void Awake()
    {
        Instance = this;
        m_NetworkMatch = gameObject.AddComponent<NetworkMatch>();
    }

    void Start()
    {
        // Receive buffer sized to the largest message length; the writer created here is needed by
        // the send methods.
        m_ReceiveBuffer = new byte[k_MaxMessageSize];
        m_Writer = new NetworkWriter();
        // Keeps Update polling, and so keeps relay connections serviced, while the application is
        // in the background.
        Application.runInBackground = true;
        addListeners();
    }

    void OnDestroy()
    {
        removeListeners();
        Instance = null;
    }

    /// <summary>
    /// Runs the transport initialization before each new host. The topology allows up to 4
    /// connections. A server binds the fixed port, while a client lets the transport pick one.
    /// </summary>
    void SetupHost(bool isServer)
    {
        Log("Initializing network transport");
        NetworkTransport.Init();

        ConnectionConfig config = new ConnectionConfig();
        config.AddChannel(QosType.ReliableSequenced);
        HostTopology hostTopology = new HostTopology(config, 4);
        if (isServer)
        {
            m_HostId = NetworkTransport.AddHost(hostTopology, k_ServerPort);
        }
        else
        {
            m_HostId = NetworkTransport.AddHost(hostTopology);
        }
    }

    /// <summary>
    /// Opens the host socket and registers it with the relay as the match host, identified by
    /// network ID, this machine's source ID and node ID. The HostType decides which stored callback
    /// receives the result, and the session is recorded in reconnectInfo only on success.
    /// </summary>
    void StartServer(string relayIp, int relayPort, NetworkID networkId, NodeID nodeId, HostType _type)
    {
        SetupHost(true);

        byte error;
        NetworkTransport.ConnectAsNetworkHost(
            m_HostId,
            relayIp,
            relayPort,
            networkId,
            Utility.GetSourceID(),
            nodeId,
            out error
        );
        if ((NetworkError)error == NetworkError.Ok)
        {
            reconnectInfo.b_isHost = true;
            reconnectInfo.netID = (UInt64)networkId;
            if (_type == HostType.Public)
            {
                _a_host.Invoke(true);
            }
            else if (_type == HostType.Private)
            {

                _a_hostPrivate.Invoke(true, s_privateRoomID);
            }
            else if (_type == HostType.Rehost)
            {

                _a_rehost.Invoke(true);
            }
        }
        else
        {
            Log("Failed to start server: " + (NetworkError)error + ", " + _type);
            if (_type == HostType.Public)
            {
                _a_host.Invoke(false);
            }
            else if (_type == HostType.Private)
            {
                _a_hostPrivate.Invoke(false, s_privateRoomID);
            }
            else if (_type == HostType.Rehost)
            {

                _a_rehost.Invoke(false);
            }
        }
    }

    /// <summary>
    /// Opens a client socket and connects to the match through the relay. A returned Ok only means
    /// the request was accepted; the real ConnectEvent arrives later in Update. The JoinType picks
    /// the callback to notify.
    /// </summary>
    void ConnectThroughRelay(string relayIp, int relayPort, NetworkID networkId, NodeID nodeId, JoinType _type)
    {
        SetupHost(false);

        byte error;
        NetworkTransport.ConnectToNetworkPeer(
            m_HostId,
            relayIp,
            relayPort,
            0,
            0,
            networkId,
            Utility.GetSourceID(),
            nodeId,
            out error
            );
        if ((NetworkError)error == NetworkError.Ok)
        {
            reconnectInfo.b_isHost = false;
            reconnectInfo.netID = (UInt64)networkId;
            if (_type == JoinType.Join)
            {
                _a_join.Invoke(true);
            }
            else if (_type == JoinType.Rejoin)
            {
                _a_rejoin.Invoke(true);
            }
            else if (_type == JoinType.Reconnect)
            {
                _a_reconnect.Invoke(true);
            }
        }
        else
        {
            Log("Failed to connect server: " + (NetworkError)error + ", " + _type);
            if (_type == JoinType.Join)
            {
                _a_join.Invoke(false);
            }
            else if (_type == JoinType.Rejoin)
            {
                _a_rejoin.Invoke(false);
            }
            else if (_type == JoinType.Reconnect)
            {
                _a_reconnect.Invoke(false);
            }
        }

    }

    void Update()
    {
        // No host yet, or the session was dropped; there is nothing to poll.
        if (m_HostId == -1)
            return;


        NetworkEventType type = NetworkEventType.Nothing;
        int connectionId;
        int channelId;
        int receivedSize;
        byte error;
        // Relay events about this host's link to the relay server are only logged.
        type = NetworkTransport.ReceiveRelayEventFromHost(m_HostId, out error);
        if (type == NetworkEventType.ConnectEvent)
        {
            Log("Relay server connected");
        }
        if (type == NetworkEventType.DisconnectEvent)
        {
            Log("Relay server disconnected");            
        }
        // Drains every queued event this frame; the loop ends at the first Nothing.
        do
        {
            type = NetworkTransport.ReceiveFromHost(
                m_HostId,
                out connectionId,
                out channelId,
                m_ReceiveBuffer,
                m_ReceiveBuffer.Length,
                out receivedSize,
                out error
                );
            if ((NetworkError)error != NetworkError.Ok)
            {
                Log("Error while receiveing network message: " + (NetworkError)error);
            }

            switch (type)
            {

                case NetworkEventType.ConnectEvent:
                    Log(
                    "Connected through relay, " +
                    "ConnectionID:" + connectionId +
                    " ChannelID:" + channelId
                    );
                    b_ConnectionEstablished = true;
                    m_ConnectionIds.Add(connectionId);
                    // Only a host raises client-connected; on a client, the connection is the link
                    // to the host.
                    if (b_isHost)
                        OnClientConnected.Invoke(connectionId.ToString());
                    break;
                case NetworkEventType.DataEvent:
                    Log(
                    "Data event, " +
                    "ConnectionID:" + connectionId +
                    " ChannelID: " + channelId +
                    " Received Size: " + receivedSize
                    );
                    // The string is read from the start of the shared buffer; receivedSize only
                    // goes into the log.
                    m_Reader = new NetworkReader(m_ReceiveBuffer);
                    m_LastReceivedMessage = m_Reader.ReadString();
                    OnReceive.Invoke(connectionId.ToString(), m_LastReceivedMessage);

                    break;
                case NetworkEventType.DisconnectEvent:
                    Log("Connection disconnected, " + "ConnectionID:" + connectionId);
                    // The same event means a client left if this side hosts, or the link to the
                    // host was lost if it is a client.
                    if (b_isHost)
                    {
                        OnClientDisconnected.Invoke(connectionId.ToString());
                    }
                    else
                    {
                        OnDisconnectedFromServer.Invoke(connectionId.ToString());
                    }
                    m_ConnectionIds.Remove(connectionId);
                    break;
                case NetworkEventType.Nothing:
                    break;
            }
        } while (type != NetworkEventType.Nothing);
    }

    /// <summary>
    /// Uses the registered log callback, or falls back to the Unity error log so messages stay
    /// visible.
    /// </summary>
    void Log(string _s)
    {
        
        if (_a_log != null)
        {
            _a_log.Invoke(_s);
        }
        else
        {
            Debug.LogError(_s);
        }
    }
    /// <summary>
    /// Inspector menu action: registers handlers that print received data and connection changes,
    /// then hosts a public match.
    /// </summary>
    [ContextMenu("Debug")]
    void d_debug()
    {
        Instance.Init((__id, __s) =>
        {
            Debug.Log(string.Format("Tester: Received from {0}: {1}", __id, __s));
        }, (__id) =>
        {
            Debug.Log(string.Format("Tester: Client connected: {0}", __id));
        }, (__id) =>
        {
            Debug.Log(string.Format("Tester: Client disconnected: {0}", __id));
        }, (__id) =>
        {
            Debug.Log(string.Format("Tester: Disconnected from server"));
        });
        Host((_b) =>
        {
        });
    }

    /// <summary>
    /// Inspector menu action that only initializes the transport.
    /// </summary>
    [ContextMenu("Debug2")]
    void d_debug2()
    {
        NetworkTransport.Init();
    }

}
