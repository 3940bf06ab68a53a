namespace Jalronor.Sdk.Desktop.Aws.Credentials;

/// <summary>
/// The secret half of an access key, handed to the resolver beside its <c>AwsCredentialSettings</c>.
/// Neither field has a readable ToString — a core secret will not end up in a log — and both are
/// optional at the type level because a caller holding none at all is exactly who the chain fallback exists
/// for.
/// </summary>
public sealed record AwsAccessKeySecrets
{
    /// <summary>Redacting on purpose — this record holds a secret and must not end up in a log.</summary>
    public override string ToString() => $"{nameof(AwsAccessKeySecrets)} {{ {nameof(SecretKey)} = {(SecretKey is null ? "none" : "kept")}, {nameof(SessionToken)} = {(SessionToken is null ? "none" : "kept")} }}";

    /// <summary>Configures the secret access key, or leaves it unset.</summary>
    public string? SecretKey { get; init; }

    /// <summary>
    /// Configures the session token — only for temporary credentials, and only alongside a secret; on its own
    /// it cannot sign anything.
    /// </summary>
    public string? SessionToken { get; init; }

    /// <summary>The secretless settings — what "not configured any other way" means.</summary>
    public static AwsAccessKeySecrets None { get; } = new();
}
