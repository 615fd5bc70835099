/*
 * Declares Photon-networking enums and constants for joining rooms, ownership, event receivers,
 * server kinds, encryption, lobbies, matchmaking and property kinds.
 */
using System;
using ExitGames.Client.Photon;

/// <summary>
/// Backed by byte, so each value fits in one byte when cast.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,

    CreateIfNotExists = 1,

    JoinOrRejoin = 2,

    RejoinOnly = 3,
}

internal enum JoinType
{
    CreateRoom = 0,
    JoinRoom = 1,
    JoinRandomRoom = 2,
    JoinOrCreateRoom = 3
};

public enum OwnershipOption
{
    Fixed = 0,
    Takeover = 1,
    Request = 2
};

public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
};

public enum ServerConnection
{
    MasterServer = 0,
    GameServer = 1,
    NameServer = 2
};

public enum EncryptionMode
{
    PayloadEncryption = 0,
    DatagramEncryption = 10
};

public static class EncryptionDataParameters
{
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
};

public enum LobbyType : byte
{
    Default = 0,

    SqlLobby = 2,

    AsyncRandomLobby = 3,
};

public enum MatchmakingMode : byte
{
    FillRoom = 0,

    SerialMatching = 1,

    RandomMatching = 2,
};

[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0x00,

    Game = 0x01,

    Actor = 0x02,

    /// <summary>
    /// Combines both bits: 0x01 | 0x02 = 0x03, so HasFlag tests for Game and for Actor both succeed
    /// on it.
    /// </summary>
    GameAndActor = (Game | Actor),
};
