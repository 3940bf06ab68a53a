// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The saved projects of one kind, in the order they were added.</summary>
public sealed record SavedProjectsReading<T>
    where T : class, ISavedProjectDetails
{
    public IReadOnlyList<SavedProject<T>> Projects { get; init; } = [];

    /// <summary>Where an unreadable store of the projects was moved aside to; null when none was.</summary>
    public string? MovedAside { get; init; }
}
