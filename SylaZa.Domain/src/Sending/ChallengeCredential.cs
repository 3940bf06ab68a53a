using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The credential a request answers a Digest or NTLM challenge with. It is not a header: the
/// exchange itself speaks the handshake once the server asks for it.
/// </summary>
public sealed record ChallengeCredential
{
    public required ChallengeScheme Scheme { get; init; }

    public required string User { get; init; }

    public required string Password { get; init; }

    /// <summary>The Windows domain of an NTLM user; empty for Digest and for a user with none.</summary>
    public string Domain { get; init; } = string.Empty;

    /// <summary>
    /// The credential of a request's auth kind: Digest and NTLM answer a challenge, every other
    /// kind gives none.
    /// </summary>
    public static ChallengeCredential? Of(RequestAuthKind kind, string user, string password, string domain)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(password);
        ArgumentNullException.ThrowIfNull(domain);
        return kind switch
        {
            RequestAuthKind.Digest => new ChallengeCredential { Scheme = ChallengeScheme.Digest, User = user, Password = password },
            RequestAuthKind.Ntlm => new ChallengeCredential { Scheme = ChallengeScheme.Ntlm, User = user, Password = password, Domain = domain },
            _ => null,
        };
    }
}
