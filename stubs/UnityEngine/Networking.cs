// Stand-in for Unity's UNet (UnityEngine.Networking): plain holders with no network; the matchmaker answers every request with failure, the transport connects nowhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }
    public enum SourceID : ulong { Invalid = ulong.MaxValue }

    public class NetworkAccessToken
    {
        public byte[] array = new byte[64];
        /// <summary>
        /// Always false in this stub, whatever the bytes in array hold; Unity's check looks at the
        /// token's bytes.
        /// </summary>
        public bool IsValid() { return false; }
    }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        public string address;
        public int port;
        public int domain;
        public NetworkID networkId = NetworkID.Invalid;
        public NetworkAccessToken accessToken = new NetworkAccessToken();
        public NodeID nodeId = NodeID.Invalid;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId = NetworkID.Invalid;
        public string name;
    }

    // No matchmaking service: each request answers with failure on the next frame.
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        const string k_Unavailable = "Matchmaking service unavailable";

        /// <summary>
        /// Paging, name filter, Elo and domain arguments are all ignored here; Unity sends them to
        /// its matchmaking service.
        /// </summary>
        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            return Fail(() => callback(false, k_Unavailable, null));
        }

        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            return Fail(() => callback(false, k_Unavailable, null));
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            return Fail(() => callback(false, k_Unavailable, null));
        }

        public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
        {
            return Fail(() => callback(false, k_Unavailable));
        }

        public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
        {
            return Fail(() => callback(false, k_Unavailable));
        }

        Coroutine Fail(Action answer) { return StartCoroutine(AnswerNextFrame(answer)); }

        static IEnumerator AnswerNextFrame(Action answer)
        {
            yield return null;
            answer();
        }
    }
}

namespace UnityEngine.Networking
{
    public enum NetworkError { Ok = 0, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, WrongOperation, VersionMismatch, CRCMismatch, DNSFailure, UsageError }
    public enum NetworkEventType { DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2, Nothing = 3, BroadcastEvent = 4 }
    public enum QosType { Unreliable = 0, UnreliableFragmented = 1, UnreliableSequenced = 2, Reliable = 3, ReliableFragmented = 4, ReliableSequenced = 5, StateUpdate = 6, ReliableStateUpdate = 7, AllCostDelivery = 8 }

    public class ConnectionConfig
    {
        readonly List<QosType> m_Channels = new List<QosType>();
        public byte AddChannel(QosType value) { m_Channels.Add(value); return (byte)(m_Channels.Count - 1); }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }
        public int MaxDefaultConnections { get; private set; }
    }

    public static class Utility
    {
        static readonly Dictionary<NetworkID, NetworkAccessToken> s_tokens = new Dictionary<NetworkID, NetworkAccessToken>();

        /// <summary>
        /// The id comes from the machine name's string hash, so on runtimes that randomize string
        /// hashes per process it changes from run to run.
        /// </summary>
        public static SourceID GetSourceID() { return (SourceID)(ulong)Environment.MachineName.GetHashCode(); }
        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { s_tokens[netId] = accessToken; }
    }

    // No transport: hosts open, but nothing connects, nothing is sent and nothing arrives.
    public static class NetworkTransport
    {
        static int s_nextHost;

        public static void Init() { }
        public static void Shutdown() { s_nextHost = 0; }

        /// <summary>
        /// Topology, port and ip are ignored and no socket opens, so this never gives -1 as Unity
        /// does on failure; ids count up from 0 until Shutdown resets them.
        /// </summary>
        public static int AddHost(HostTopology topology, int port = 0, string ip = null) { return s_nextHost++; }

        public static void ConnectAsNetworkHost(int hostId, string address, int port, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            error = (byte)NetworkError.Timeout;
        }

        public static int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId,
            NetworkID network, SourceID source, NodeID node, out byte error)
        {
            error = (byte)NetworkError.Timeout;
            return 0;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            error = (byte)NetworkError.WrongConnection;
            return false;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            error = (byte)NetworkError.WrongConnection;
            return false;
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize,
            out int receivedSize, out byte error)
        {
            connectionId = 0; channelId = 0; receivedSize = 0;
            error = (byte)NetworkError.Ok;
            return NetworkEventType.Nothing;
        }

        public static NetworkEventType ReceiveRelayEventFromHost(int hostId, out byte error)
        {
            error = (byte)NetworkError.Ok;
            return NetworkEventType.Nothing;
        }
    }

    // Strings as a little-endian ushort byte count, then UTF-8 bytes (UNet's wire format).
    public class NetworkWriter
    {
        byte[] m_Buffer = new byte[64];
        int m_Pos;

        public short Position { get { return (short)m_Pos; } }
        public void SeekZero() { m_Pos = 0; }
        public byte[] AsArray() { return m_Buffer; }
        public byte[] ToArray() { byte[] a = new byte[m_Pos]; Array.Copy(m_Buffer, a, m_Pos); return a; }

        /// <summary>
        /// Unity throws for strings over its length limit; this stub has no limit, and a byte count
        /// above 65535 keeps only its low 16 bits (70000 bytes is written as 4464), so ReadString
        /// would read too few.
        /// </summary>
        public void Write(string value)
        {
            byte[] b = Encoding.UTF8.GetBytes(value ?? "");
            Reserve(2 + b.Length);
            m_Buffer[m_Pos++] = (byte)b.Length;
            m_Buffer[m_Pos++] = (byte)(b.Length >> 8);
            Array.Copy(b, 0, m_Buffer, m_Pos, b.Length);
            m_Pos += b.Length;
        }

        void Reserve(int n) { if (m_Pos + n > m_Buffer.Length) Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Pos + n)); }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buffer = buffer; }

        public uint Position { get { return (uint)m_Pos; } }

        /// <summary>
        /// No length limit is checked here, unlike Unity; a count that runs past the buffer makes
        /// the array access or the UTF-8 decode throw.
        /// </summary>
        public string ReadString()
        {
            int n = m_Buffer[m_Pos] | (m_Buffer[m_Pos + 1] << 8);
            m_Pos += 2;
            string s = Encoding.UTF8.GetString(m_Buffer, m_Pos, n);
            m_Pos += n;
            return s;
        }
    }

    public class NetworkConnection
    {
        public int connectionId = -1;
        public string address = "";
    }

    public static class NetworkServer
    {
        public static bool active { get { return false; } }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; private set; }
        public override string ToString() { return Value.ToString(); }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Fixed answers in this stub: never local player or server, and netId is always 0.
        /// </summary>
        public bool isLocalPlayer { get { return false; } }
        public bool isServer { get { return false; } }
        public NetworkInstanceId netId { get { return new NetworkInstanceId(0); } }

        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        public bool readyToBegin;
        public byte slot;

        public virtual void OnClientEnterLobby() { }
        public virtual void OnClientReady(bool readyState) { }

        /// <summary>
        /// Only the flag is set: no message goes to a server, and OnClientReady is not called here
        /// as Unity's lobby does.
        /// </summary>
        public void SendReadyToBeginMessage() { readyToBegin = true; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public string networkSceneName = "";
        public NetworkMatch matchMaker;

        public void StartMatchMaker()
        {
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null) Destroy(matchMaker);
            matchMaker = null;
        }

        /// <summary>
        /// Both are empty in this stub; Unity's stop the host or client and run their stop
        /// callbacks.
        /// </summary>
        public void StopHost() { }
        public void StopClient() { }

        // No server: the scene name is only recorded.
        public virtual void ServerChangeScene(string newSceneName) { networkSceneName = newSceneName; }

        public virtual void OnStartHost() { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo) { }
        public virtual void OnDestroyMatch(bool success, string extendedInfo) { }
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public string playScene = "";
        public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[4];

        public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
        public virtual void OnLobbyServerPlayerRemoved(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnLobbyServerDisconnect(NetworkConnection conn) { }
        public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
        public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }
    }
}
