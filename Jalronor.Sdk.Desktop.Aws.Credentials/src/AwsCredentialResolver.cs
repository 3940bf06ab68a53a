namespace Jalronor.Sdk.Desktop.Aws.Credentials;

using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// Goes from an <see cref="AwsCredentialSettings"/> to the <see cref="AWSCredentials"/> the SDK signs with.
/// </summary>
/// <remarks>
/// No precedence logic of its own: each branch hands the SDK the inputs the chain itself reads
/// (<c>AWS_PROFILE</c> / the <c>default</c> profile / the configured name), picked before the provider
/// exists, so the settings win only the values the user actually set. A configured profile <em>name</em>
/// the file does not hold, or an access key with nothing to fill it out, is refused with a category naming
/// why — never quietly swapped for another profile's key; only in environment mode, when the selected
/// profile does not exist, does resolution fall through to the rest of the fallback chain.
/// </remarks>
public sealed class AwsCredentialResolver
{
    /// <summary>What the SDK itself treats as the selected profile when <c>AWS_PROFILE</c> names none.</summary>
    private const string DefaultProfile = "default";

    private readonly AwsConfigurationFiles _files;

    private readonly Func<string, string?> _environment;

    /// <summary>
    /// The rest of the SDK's own chain, past the profile and environment steps — the SDK's fallback chain in
    /// production; a test hands a stand-in instead of reaching a container endpoint, the instance-metadata
    /// service, or an SSO cache, or leaves it absent so a missing profile is refused locally.
    /// </summary>
    private readonly Func<AWSCredentials>? _restOfTheChain;

    /// <summary>Assembles the resolver from the user's configuration files, the process environment and the SDK's fallback chain.</summary>
    public AwsCredentialResolver() : this(AwsConfigurationFiles.OfTheUser, Environment.GetEnvironmentVariable, FallbackCredentialsFactory.GetCredentials) { }

    /// <summary>Assembles the resolver with its sources injected — tests point both at a directory of their own (the hermetic habit every other adapter's tests follow) and carry the environment as a lookup they hold locally.</summary>
    public AwsCredentialResolver(AwsConfigurationFiles files, Func<string, string?> environment) : this(files, environment, null) { }

    /// <summary>The overload that also replaces the rest of the fallback chain, or leaves it absent.</summary>
    internal AwsCredentialResolver(AwsConfigurationFiles files, Func<string, string?> environment, Func<AWSCredentials>? restOfTheChain)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(environment);

        _files = files;
        _environment = environment;
        _restOfTheChain = restOfTheChain;
    }

    /// <summary>Resolves the credentials and region to sign with, or the refusal naming why there are none.</summary>
    public async Task<AwsCredentialResolution> ResolveAsync(AwsCredentialSettings settings, AwsAccessKeySecrets secrets, bool regionRequired, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(secrets);

        CredentialProfileStoreChain store = new(_files.CredentialsFile);
        (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal, bool FellThroughToTheChain) found;

        switch (settings.Source)
        {
            case AwsCredentialSource.Profile:
                // A null profile name becomes the empty string, which no stored profile carries,
                // so it ends as ProfileMissing rather than throwing.
                found = Found(OfProfile(store, settings.Profile ?? string.Empty));
                break;

            case AwsCredentialSource.AccessKey:
                found = Found(OfKey(settings.AccessKeyId, secrets));
                break;

            default:
                // Only this branch can fall through to the rest of the chain, so only it supplies
                // the flag itself; the other two are wrapped by Found as false.
                found = OfEnvironment(store);
                break;
        }

        (AWSCredentials? credentials, string? profileRegion, AwsCredentialResolution? refused, bool fellThroughToTheChain) = found;

        // When refused is null, credentials is non-null in every branch, which is what the
        // null-forgiving operators below rely on.
        if (refused is not null)
        {
            return refused;
        }

        // Fetching the credentials once shows whether the provider that was picked can actually produce them.
        try
        {
            // Providers such as SSO or a credentials process only fail when asked, so without this
            // fetch a broken profile would pass as resolved. WaitAsync stops the wait on
            // cancellation but does not stop the fetch itself.
            await credentials!.GetCredentialsAsync().WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is AmazonClientException or AmazonServiceException or InvalidOperationException)
        {
            // An expired SSO cache, a credentials process that exits without answering, incomplete temporary
            // credentials — the SDK's own message is often the whole diagnosis, so it travels onward for a
            // configured profile or key; for the rest of the chain it is left out.
            return AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing, fellThroughToTheChain ? null : exception.Message);
        }

        // Account first, then environment: maintainer choice — an always-present AWS_REGION in a shell
        // should not silently shadow an account a user picked.
        string? region = settings.Region ?? profileRegion
            ?? Named("AWS_REGION") ?? Named("AWS_DEFAULT_REGION");

        // A resolution without a region is still a success unless the caller demanded one; for
        // example settings.Region null, a profile with no region and no AWS_REGION gives
        // Resolved(credentials, null) when regionRequired is false.
        return regionRequired && region is null
            ? AwsCredentialResolution.Refused(AwsResolutionRefusal.RegionMissing)
            : AwsCredentialResolution.Resolved(credentials!, region);
    }

    /// <summary>Marks a profile or key outcome as one that did not fall through to the rest of the chain.</summary>
    private static (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal, bool FellThroughToTheChain) Found((AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal) found) =>
        (found.Credentials, found.Region, found.Refusal, false);

    /// <summary>Reads a named profile out of the merged store — its pair when it resolves whole, otherwise why it does not. A missing <i>name</i> is its own refusal; a present name whose pair cannot resolve is a different complaint (half a key), refused as missing credentials.</summary>
    private static (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal) OfProfile(CredentialProfileStoreChain store, string name)
    {
        // TryGetProfile on the merged store chain looks the name up across the credentials and
        // config files, so a profile defined in either counts as present.
        if (!store.TryGetProfile(name, out CredentialProfile? profile))
        {
            return (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.ProfileMissing));
        }

        try
        {
            // A false return means the profile exists but holds no usable credential kind, for
            // example an access key id without its secret, so this is CredentialsMissing rather
            // than ProfileMissing.
            return AWSCredentialsFactory.TryGetAWSCredentials(profile, store, out AWSCredentials? credentials)
                ? (credentials, profile.Region?.SystemName, null)
                : (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing));
        }
        catch (Exception exception) when (exception is AmazonClientException or InvalidOperationException)
        {
            // A process the operator must not have to go read to learn — its own words ("the process exited with
            // code N", "did not write a credentials object to standard out") are often the whole diagnosis and name
            // no key at all, so the UI needs them rather than the generic refusal.
            return (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing, exception.Message));
        }
    }

    /// <summary>A half-set pair silently falls back to another provider in the SDK, which is not what the
    /// user asked for — so it is refused here, naming the category.</summary>
    private static (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal) OfKey(string? accessKeyId, AwsAccessKeySecrets secrets)
    {
        // A whitespace-only key id or an empty secret gives no pair; no provider is built, so the
        // SDK never gets a chance to pick another source instead.
        if (string.IsNullOrWhiteSpace(accessKeyId) || string.IsNullOrEmpty(secrets.SecretKey))
        {
            return (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing));
        }

        // An empty token is treated like an absent one, so a blank field still yields plain
        // long-term credentials rather than a session with an empty token.
        AWSCredentials credentials = string.IsNullOrEmpty(secrets.SessionToken)
            ? new BasicAWSCredentials(accessKeyId, secrets.SecretKey)
            : new SessionAWSCredentials(accessKeyId, secrets.SecretKey, secrets.SessionToken);

        return (credentials, null, null);
    }

    /// <summary>
    /// The SDK chain's first two steps: a complete key pair in the environment, then the profile
    /// <c>AWS_PROFILE</c> names (or <c>default</c>). A key without its secret is treated as "not
    /// configured" and the profile step runs, as the SDK itself does. Only when that profile does not
    /// exist does the rest of the chain answer — and without a rest of the chain, that is refused as
    /// missing credentials.
    /// </summary>
    private (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal, bool FellThroughToTheChain) OfEnvironment(CredentialProfileStoreChain store)
    {
        string? key = Named("AWS_ACCESS_KEY_ID");
        if (key is not null)
        {
            string? secret = Named("AWS_SECRET_ACCESS_KEY");
            // A key id without a secret falls to the profile step instead of being refused, so a
            // stray AWS_ACCESS_KEY_ID alone does not block a working profile.
            if (secret is not null)
            {
                return Found(OfKey(key, new AwsAccessKeySecrets { SecretKey = secret, SessionToken = Named("AWS_SESSION_TOKEN") }));
            }
        }

        (AWSCredentials? Credentials, string? Region, AwsCredentialResolution? Refusal) profile = OfProfile(store, Named("AWS_PROFILE") ?? DefaultProfile);
        // Only ProfileMissing goes on; success and every other refusal, including
        // CredentialsMissing from an existing profile, end here.
        if (profile.Refusal?.Refusal is not AwsResolutionRefusal.ProfileMissing)
        {
            // A profile that exists is decisive, whether it resolves or not: falling past it would sign
            // with a different provider than the one selected.
            return Found(profile);
        }

        if (_restOfTheChain is null)
        {
            // With no rest of the chain injected, a missing profile in environment mode is still
            // reported as CredentialsMissing, not ProfileMissing, since no profile name was
            // configured.
            return (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing), false);
        }

        try
        {
            // Marked as fallen through so a later failure to fetch credentials leaves out the SDK
            // message, which belongs to a source the user never chose.
            return (_restOfTheChain(), null, null, true);
        }
        catch (Exception exception) when (exception is AmazonClientException or AmazonServiceException or InvalidOperationException)
        {
            return (null, null, AwsCredentialResolution.Refused(AwsResolutionRefusal.CredentialsMissing), true);
        }
    }

    /// <summary>An environment entry is trimmed once here — surrounding whitespace is a paste artifact, never part of a name or a secret.</summary>
    private string? Named(string name)
    {
        string? value = _environment(name);
        // Whitespace-only counts as unset, so AWS_PROFILE set to spaces still selects the default
        // profile.
        return value is null || string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
