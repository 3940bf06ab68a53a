// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Credentials), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Why an AWS credential setting was refused.</summary>
public enum AwsCredentialRefusalReason
{
    /// <summary>The profile name cannot name a profile of the configuration files.</summary>
    BadFileName,

    /// <summary>The access key id is not one.</summary>
    BadName,

    /// <summary>The region is not a region name.</summary>
    BadRegion,
}
