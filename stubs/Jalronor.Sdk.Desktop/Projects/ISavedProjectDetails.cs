// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>What a saved project tells of itself outside its own document: a short summary and the secrets it keeps.</summary>
public interface ISavedProjectDetails
{
    /// <summary>The names of every secret the project keeps in the secret store.</summary>
    IReadOnlyList<string> SecretNames { get; }

    /// <summary>The names of the secrets the project needs and does not keep yet.</summary>
    IReadOnlyList<string> SecretsNeeded { get; }

    /// <summary>A short text shown beside the project's name.</summary>
    string Summary { get; }
}
