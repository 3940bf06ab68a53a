namespace SylaZa.Domain.Sending;

/// <summary>The resolved credentials and scope an AWS SigV4 signature is made with.</summary>
public sealed record AwsSigning
{
    public required string AccessKeyId { get; init; }

    public required string SecretKey { get; init; }

    /// <summary>The token of temporary credentials; null or empty adds no token header.</summary>
    public string? SessionToken { get; init; }

    public required string Region { get; init; }

    public required string Service { get; init; }

    /// <summary>True to sign the body's SHA-256 hash; false signs <see cref="AwsSigV4Signer.UnsignedPayload"/> instead.</summary>
    public bool SignBody { get; init; } = true;
}
