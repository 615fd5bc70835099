/// <summary>
/// Declares enums for connection state, which transform or rigidbody parts are serialized, log
/// verbosity and authentication mode.
/// </summary>
public enum ConnectionState
{
    Disconnected,

    Connecting,

    Connected,

    Disconnecting,

    InitializingApplication,
}

public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4
};

public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2
};

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
};

public enum AuthModeOption
{
    Auth = 0,
    AuthOnce = 1,
    AuthOnceWss = 2
};
