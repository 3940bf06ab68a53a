// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Credentials), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>One refused AWS credential setting.</summary>
public sealed record AwsCredentialRefusal(AwsCredentialRefusalReason Reason);
