// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>How a change to a saved project (a rename, a recolour) went.</summary>
public sealed record ProjectOrganizeAnswer
{
    /// <summary>Why the change was not made; null when it was.</summary>
    public Error? Refusal { get; private init; }

    public bool IsDone => Refusal is null;

    public static ProjectOrganizeAnswer Done() => new();

    public static ProjectOrganizeAnswer Refused(Error refusal) => new() { Refusal = refusal ?? throw new ArgumentNullException(nameof(refusal)) };

    internal static ProjectOrganizeAnswer NotFound() =>
        Refused(new Error { Code = "jalronor.projects.not_found", Message = "No saved project has this identifier.", Subjects = ["id"] });
}
