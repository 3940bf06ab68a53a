// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>What is selected on a project list: a project, by its row's key.</summary>
public sealed record ProjectListSelection
{
    private ProjectListSelection(string project) => Project = project;

    /// <summary>The key of the selected project's row.</summary>
    public string Project { get; }

    public static ProjectListSelection OfProject(string project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return new ProjectListSelection(project);
    }
}
