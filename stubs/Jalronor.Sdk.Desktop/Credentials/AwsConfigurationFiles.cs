// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Credentials), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Where the AWS shared credentials file is read from.</summary>
public sealed record AwsConfigurationFiles
{
    /// <summary>The user's own: the file <c>AWS_SHARED_CREDENTIALS_FILE</c> names, else <c>~/.aws/credentials</c>.</summary>
    public static AwsConfigurationFiles OfTheUser => new()
    {
        CredentialsFile = Environment.GetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE") is { Length: > 0 } named
            ? named
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".aws", "credentials"),
    };

    /// <summary>The full path of the shared credentials file.</summary>
    public required string CredentialsFile { get; init; }
}
