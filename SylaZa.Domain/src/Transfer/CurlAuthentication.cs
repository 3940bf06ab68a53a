using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// The authentication a curl command carries (<c>-u</c>, <c>--oauth2-bearer</c>, an
/// <c>Authorization</c> header, <c>--aws-sigv4</c>), by kind. What a kind does not use stays empty.
/// </summary>
public sealed record CurlAuthentication
{
    public required RequestAuthKind Kind { get; init; }

    /// <summary>The user, or the access key id of an AWS signature.</summary>
    public string User { get; init; } = string.Empty;

    /// <summary>The password, the token, or the secret key of an AWS signature.</summary>
    public string Secret { get; init; } = string.Empty;

    /// <summary>The Windows domain of an NTLM user.</summary>
    public string Domain { get; init; } = string.Empty;

    public string Region { get; init; } = string.Empty;

    public string Service { get; init; } = string.Empty;

    public string SessionToken { get; init; } = string.Empty;

    /// <summary>False when the command signs <c>UNSIGNED-PAYLOAD</c> in place of the body's hash.</summary>
    public bool SignBody { get; init; } = true;
}
