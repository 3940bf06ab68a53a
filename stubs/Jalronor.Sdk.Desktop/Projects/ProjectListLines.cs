// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The rows a project list shows, in order, laid out from the shelves.</summary>
public sealed record ProjectListLines
{
    private ProjectListLines(IReadOnlyList<ProjectEntry> entries) => Entries = entries;

    /// <summary>No rows.</summary>
    public static ProjectListLines Empty { get; } = new([]);

    /// <summary>The projects' rows, in the order the list shows them.</summary>
    public IReadOnlyList<ProjectEntry> Entries { get; }

    /// <summary>The selection, while its project has a row here; null otherwise.</summary>
    public ProjectListSelection? Resolve(ProjectListSelection? selection) =>
        selection is not null && Entries.Any(entry => entry.Id == selection.Project) ? selection : null;

    /// <summary>The rows of <paramref name="shelves"/>. Folders named in <paramref name="closedFolders"/>
    /// hide their rows and a selected project keeps its folder open; loose rows, the only ones
    /// these shelves hold, always show.</summary>
    public static ProjectListLines Of(
        SavedProjectShelves<ProjectEntry> shelves,
        IReadOnlySet<string>? closedFolders = null,
        ProjectListSelection? selection = null)
    {
        ArgumentNullException.ThrowIfNull(shelves);
        return new ProjectListLines(shelves.Loose);
    }
}
