namespace Jalronor.Sdk.Desktop.Aws.Credentials;

using Amazon.Runtime;

/// <summary>
/// The outcome of one resolution: either a credentials provider with the region that goes with it, or the
/// refusal naming why none could be produced. Built only through <see cref="Resolved"/> and <see cref="Refused"/>.
/// </summary>
public sealed record AwsCredentialResolution
{
    /// <summary>
    /// The only constructor is private, so every instance comes from Resolved or Refused and never
    /// holds both credentials and a refusal.
    /// </summary>
    private AwsCredentialResolution() { }

    /// <summary>Builds the refusal the settings page reads: a key with no profile behind it, a profile that cannot produce credentials, and so on.</summary>
    public static AwsCredentialResolution Refused(AwsResolutionRefusal refusal, string? detail = null) => new()
    {
        Refusal = refusal,
        Detail = detail,
    };

    /// <summary>Pairs a provider with the region it knows, or nothing knows one.</summary>
    public static AwsCredentialResolution Resolved(AWSCredentials credentials, string? region)
    {
        // A resolved outcome must carry a provider; the resolver dereferences it without a further
        // check, so null is rejected here rather than later.
        ArgumentNullException.ThrowIfNull(credentials);

        // Refusal stays null here, which is how a caller tells success from refusal; Region may
        // still be null when no region was required.
        return new AwsCredentialResolution { Credentials = credentials, Region = region };
    }

    /// <summary>The resolved provider, when there is one.</summary>
    public AWSCredentials? Credentials { get; private init; }

    /// <summary>The resolved region, or <see langword="null"/> when nothing the SDK reads knows one but the request still resolved.</summary>
    public string? Region { get; private init; }

    /// <summary>The refusal, when one ended resolution — a configured name missing from the file, or no provider at all where none was asked for.</summary>
    public AwsResolutionRefusal? Refusal { get; private init; }

    /// <summary>For <see cref="AwsResolutionRefusal.CredentialsMissing"/>, the SDK's own exception text — often a far more specific diagnosis than the category alone (an expired credentials process, a half-filled temporary key).</summary>
    public string? Detail { get; private init; }
}
