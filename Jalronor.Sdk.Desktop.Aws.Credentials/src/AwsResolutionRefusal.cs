namespace Jalronor.Sdk.Desktop.Aws.Credentials;

/// <summary>Why resolution stopped short — the category the settings page names.</summary>
public enum AwsResolutionRefusal
{
    /// <summary>Profile mode, and the name the settings carry is not in the merged profile source — refused rather than letting another profile's key satisfy it (the silent swap a half-present key gets refused for, for the same reason: correctness over convenience).</summary>
    ProfileMissing,

    /// <summary>Access-key mode with nothing supplying a complete pair, a named profile holding no key, or no provider in any SDK step to fall through to — refused rather than letting another step's key satisfy it under a different account.</summary>
    CredentialsMissing,

    /// <summary>A region was required, and none could be found — refused rather than failing later inside the SDK.</summary>
    RegionMissing,
}
