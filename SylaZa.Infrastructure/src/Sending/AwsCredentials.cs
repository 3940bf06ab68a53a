using Jalronor.Sdk.Desktop.Aws.Credentials;
using Jalronor.Sdk.Desktop.Credentials;

using SylaZa.Application.Sending;
using RenromexRefusal = SylaZa.Contracts.Sending.AwsRefusalReason;
using SdkRefusal = Jalronor.Sdk.Desktop.Aws.Credentials.AwsResolutionRefusal;

namespace SylaZa.Infrastructure.Sending;

/// <summary>
/// Resolves the working credential set for a send through the SDK's AWS
/// credential resolver, passing the session's secret access key and session
/// token as the personal secrets. A refusal from the resolver, or a failure
/// while fetching the credentials, is reported as a refused resolution.
/// </summary>
internal sealed class AwsCredentials : IAwsCredentials
{
    private readonly AwsCredentialResolver _resolver;

    public AwsCredentials(AwsCredentialResolver resolver)
    {
        ArgumentNullException.ThrowIfNull(resolver);
        _resolver = resolver;
    }

    public async Task<AwsCredentialsResolution> ResolveAsync(
        AwsCredentialSettings settings,
        string secretKey,
        string sessionToken,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(secretKey);
        ArgumentNullException.ThrowIfNull(sessionToken);

        // Empty strings become null so the resolver treats a blank field as absent rather than as
        // a supplied empty secret.
        var accessKeySecrets = new AwsAccessKeySecrets()
        {
            SecretKey = secretKey.Length > 0 ? secretKey : null,
            SessionToken = sessionToken.Length > 0 ? sessionToken : null,
        };
        var resolved = await _resolver
            .ResolveAsync(settings, accessKeySecrets, regionRequired: true, cancellationToken)
            .ConfigureAwait(false);
        // The SDK's refusals keep their meaning; any other refusal is reported as Unavailable,
        // with the resolver's detail passed through.
        if (resolved.Refusal is { } refused)
        {
            return AwsCredentialsResolution.Refused(refused switch
            {
                SdkRefusal.ProfileMissing => RenromexRefusal.ProfileMissing,
                SdkRefusal.CredentialsMissing => RenromexRefusal.CredentialsMissing,
                SdkRefusal.RegionMissing => RenromexRefusal.RegionMissing,
                _ => RenromexRefusal.Unavailable,
            }, resolved.Detail);
        }

        Amazon.Runtime.ImmutableCredentials credentials;
        try
        {
            // Credentials are assumed present whenever no refusal was returned. WaitAsync lets
            // cancellation end the wait even though the fetch itself takes no token.
            credentials = await resolved.Credentials!.GetCredentialsAsync()
                .WaitAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is Amazon.Runtime.AmazonClientException
            or Amazon.Runtime.AmazonServiceException
            or InvalidOperationException)
        {
            // Only SDK client, service and invalid-operation failures become a refusal;
            // cancellation and other exceptions still propagate.
            return AwsCredentialsResolution.Refused(RenromexRefusal.Unavailable, ex.Message);
        }

        // The token is passed only when the credentials use one, so long-term keys yield a null
        // token.
        return AwsCredentialsResolution.Resolved(
            credentials.AccessKey,
            credentials.SecretKey,
            credentials.UseToken ? credentials.Token : null,
            resolved.Region);
    }
}
