// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Credentials), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Where AWS signing credentials come from.</summary>
public enum AwsCredentialSource
{
    /// <summary>The default chain: the environment, the default profile and the machine's role.</summary>
    DefaultChain,

    /// <summary>A named profile of the AWS configuration files.</summary>
    Profile,

    /// <summary>An access key id typed in, with its secret kept apart.</summary>
    AccessKey,
}
