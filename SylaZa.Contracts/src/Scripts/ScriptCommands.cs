using System.Text.Json;

namespace SylaZa.Contracts.Scripts;

// Why a script did not complete. Members append only.
public enum ScriptProblemKind
{
    Thrown = 0,
    Syntax = 1,
    Timeout = 2,

    SendingTimeout = 3,

    // A heap limit breached.
    Memory = 4,

    Recursion = 5,

    // Persisted scripts this application does not know.
    Unsupported = 6,

    Refused = 7,
}

public enum ScriptChangeRefusal
{
    InvalidMethod = 0,
    InvalidAddress = 1,
    InvalidHeaderName = 2,

    // NUL / CR / LF — the same defence the authentication bags apply.
    HeaderLineBreak = 3,

    // RequestLimits.BodyMaximumBytes.
    BodyTooLarge = 4,

    NoRequest = 5,
    NotLatin1 = 6,
    NotBase64 = 7,
    TooManyRequests = 8,
    RequestNotFound = 9,
    ChainTooDeep = 10,
    SendFailed = 11,

    RequestRefused = 12,

    ModuleNotAvailable = 13,

    VisualizerBeforeResponse = 14,

    VisualizationTooLarge = 15,
}

/// <summary>
/// The integers rise with severity, Log 0 through Error 3.
/// </summary>
public enum ScriptConsoleLevel
{
    Log = 0,
    Info = 1,
    Warn = 2,
    Error = 3,
}

/// <summary>
/// Zero, so a default-initialised origin reads as Request.
/// </summary>
public enum ScriptOriginKind
{
    Request = 0,
    Collection = 1,
    Folder = 2,
}
