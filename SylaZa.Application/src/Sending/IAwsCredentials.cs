using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Credentials;

namespace SylaZa.Application.Sending
{
    /// <summary>Resolves the AWS credentials a request is signed with.</summary>
    public interface IAwsCredentials
    {
        /// <summary>
        /// The credentials a request is signed with, from the settings and the given secret key and
        /// session token.
        /// </summary>
        Task<AwsCredentialsResolution> ResolveAsync(AwsCredentialSettings settings, string secretKey, string sessionToken, CancellationToken cancellationToken);
    }
}
