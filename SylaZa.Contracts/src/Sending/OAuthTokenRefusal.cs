namespace SylaZa.Contracts.Sending;

/// <summary>
/// What happened when a token was asked of an authorization endpoint and not granted.
/// </summary>
public sealed record OAuthTokenRefusal
{
    /// <summary>Whether the authorization could not be asked for at all or was refused.</summary>
    public required OAuthTokenRefusalReason Reason { get; init; }

    /// <summary>The error the authorization reported.</summary>
    public string? Error { get; init; }

    /// <summary>The description the authorization reported.</summary>
    public string? Description { get; init; }
}
