namespace SylaZa.Domain.Requests;

/// <summary>How a request announces who it is.</summary>
public enum RequestAuthKind
{
    /// <summary>No credential of its own.</summary>
    None,

    /// <summary>
    /// The schemes a request can use; Inherit names no scheme of its own.
    /// </summary>
    Bearer,
    Basic,
    ApiKey,
    Digest,
    Ntlm,
    AwsSignature,
    OAuth2,
    Inherit
}
