// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Credentials), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>How to resolve AWS signing credentials: the source, the names it reads and the region.</summary>
public sealed record AwsCredentialSettings
{
    /// <summary>The default chain with no region of its own.</summary>
    public static AwsCredentialSettings FromEnvironment { get; } = new() { Source = AwsCredentialSource.DefaultChain };

    public AwsCredentialSource Source { get; init; }

    public string? Profile { get; init; }

    public string? AccessKeyId { get; init; }

    /// <summary>Null leaves the region to the profile or the environment.</summary>
    public string? Region { get; init; }

    /// <summary>
    /// The settings, trimmed, when the names the source reads are well formed: a profile name
    /// without path or control characters, an access key id of letters and digits, a region like
    /// <c>eu-west-1</c>. Otherwise false and every refusal.
    /// </summary>
    public static bool TryCreate(
        AwsCredentialSource source,
        string? profile,
        string? accessKeyId,
        string? region,
        out AwsCredentialSettings? settings,
        out IReadOnlyList<AwsCredentialRefusal> refusals)
    {
        var refused = new List<AwsCredentialRefusal>();
        profile = source == AwsCredentialSource.Profile ? profile?.Trim() ?? string.Empty : null;
        accessKeyId = source == AwsCredentialSource.AccessKey ? accessKeyId?.Trim() ?? string.Empty : null;
        region = string.IsNullOrWhiteSpace(region) ? null : region.Trim();

        if (profile is not null && (profile.Length == 0 || profile.Any(c => char.IsControl(c) || c is '/' or '\\' or '[' or ']' or '=')))
        {
            refused.Add(new AwsCredentialRefusal(AwsCredentialRefusalReason.BadFileName));
        }

        if (accessKeyId is not null && (accessKeyId.Length < 16 || !accessKeyId.All(char.IsAsciiLetterOrDigit)))
        {
            refused.Add(new AwsCredentialRefusal(AwsCredentialRefusalReason.BadName));
        }

        if (region is not null && (!region.Contains('-') || !region.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '-')))
        {
            refused.Add(new AwsCredentialRefusal(AwsCredentialRefusalReason.BadRegion));
        }

        refusals = refused;
        settings = refused.Count > 0
            ? null
            : new AwsCredentialSettings { Source = source, Profile = profile, AccessKeyId = accessKeyId, Region = region };
        return settings is not null;
    }
}
