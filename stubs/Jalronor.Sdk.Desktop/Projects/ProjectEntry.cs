// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>One project as a row of the project list.</summary>
public sealed record ProjectEntry
{
    /// <summary>The row's key, which the app maps back to its project.</summary>
    public required string Id { get; init; }

    public required string Name { get; init; }

    /// <summary>The letters on the project's badge.</summary>
    public required string Initials { get; init; }

    public IdentityColor Color { get; init; }

    /// <summary>The line under the name; none when null.</summary>
    public string? Detail { get; init; }
}
