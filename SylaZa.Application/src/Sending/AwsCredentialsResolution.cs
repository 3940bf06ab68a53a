using SylaZa.Contracts.Sending;

namespace SylaZa.Application.Sending;

/// <summary>
/// The SigV4 keys of a draft's channel, as far as resolving them could get.
///
/// <para>
/// Either <see cref="Refusal"/> is set (with an optional <see cref="Detail"/>), or the
/// access key ID, secret key and region are set, with an optional session token.
/// </para>
/// </summary>
/// <remarks>
/// The text form names only the access key ID and the region, or the refusal — the
/// secret key and the session token never appear in it.
/// </remarks>
public sealed record AwsCredentialsResolution
{
    /// <summary>
    /// Private so every instance comes from Resolved or Refused, which keeps the
    /// either-refusal-or-keys shape; with-expressions can still copy one.
    /// </summary>
    private AwsCredentialsResolution()
    {
    }

    /// <summary>The access key ID.</summary>
    public string? AccessKeyId { get; private init; }

    /// <summary>The secret access key.</summary>
    public string? SecretKey { get; private init; }

    /// <summary>The temporary session token; null when there is none.</summary>
    public string? SessionToken { get; private init; }

    /// <summary>The AWS region the keys sign for.</summary>
    public string? Region { get; private init; }

    /// <summary>The refusal this resolution raised, or null when the keys resolved.</summary>
    public AwsRefusalReason? Refusal { get; private init; }

    /// <summary>The detail that goes with <see cref="Refusal"/>, if any.</summary>
    public string? Detail { get; private init; }

    /// <summary>
    /// The resolved key set; the access key ID, the secret key and the region must not be null.
    /// </summary>
    public static AwsCredentialsResolution Resolved(
        string accessKeyId, string secretKey, string? sessionToken, string region)
    {
        // All three are checked before construction, so a resolved instance always carries
        // non-null key ID, secret and region; an empty string still passes.
        ArgumentNullException.ThrowIfNull(accessKeyId);
        ArgumentNullException.ThrowIfNull(secretKey);
        ArgumentNullException.ThrowIfNull(region);
        return new AwsCredentialsResolution
        {
            AccessKeyId = accessKeyId,
            SecretKey = secretKey,
            SessionToken = sessionToken,
            Region = region,
        };
    }

    /// <summary>A resolution the host could not satisfy — no key set crosses the method.</summary>
    public static AwsCredentialsResolution Refused(AwsRefusalReason refusal, string? detail = null) =>
        new() { Refusal = refusal, Detail = detail };

    /// <summary>
    /// Refusal is checked first, so a refused resolution prints only the reason and never its
    /// Detail; a resolved one prints the access key ID and region while the secret key and session
    /// token stay out of logs.
    /// </summary>
    public override string ToString() => Refusal is { } refusal
        ? $"{nameof(AwsCredentialsResolution)} {{ {nameof(Refusal)} = {refusal} }}"
        : $"{nameof(AwsCredentialsResolution)} {{ {nameof(AccessKeyId)} = {AccessKeyId}, {nameof(Region)} = {Region} }}";
}
