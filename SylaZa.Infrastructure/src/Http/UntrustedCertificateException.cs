using System.Security.Authentication;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// A chain validation refused, told apart from a connection's failure, carrying the reason
/// it was refused.
/// </summary>
internal sealed class UntrustedCertificateException(
    string reason,
    bool rootUntrusted = false,
    bool authoritiesOnly = false)
    : AuthenticationException(reason)
{
    /// <summary>
    /// Kept apart from Message so that callers get the reason without any text the base exception
    /// adds.
    /// </summary>
    public string Reason { get; } = reason;

    /// <summary>Whether the chain broke at its root.</summary>
    public bool RootUntrusted { get; } = rootUntrusted;

    /// <summary>
    /// The chain was judged against the user's authorities alone.
    /// </summary>
    public bool AuthoritiesOnly { get; } = authoritiesOnly;
}
