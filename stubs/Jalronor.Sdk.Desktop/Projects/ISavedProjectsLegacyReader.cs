// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Reads the saved projects from a store an earlier build wrote in a layout of its own.</summary>
public interface ISavedProjectsLegacyReader<T>
    where T : class, ISavedProjectDetails
{
    /// <summary>Hands over the folder the projects' own data lives in, before anything is read.</summary>
    void ReadTheContentsIn(IAppDataFolder folder);

    /// <summary>The projects <paramref name="content"/> holds in the earlier layout; false when it holds none that way.</summary>
    bool TryRead(JsonElement content, [NotNullWhen(true)] out IReadOnlyList<SavedProject<T>>? projects);
}
