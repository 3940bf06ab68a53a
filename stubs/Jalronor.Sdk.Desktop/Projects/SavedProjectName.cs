// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The name of a saved project: trimmed, not empty, at most <see cref="MaximumLength"/> characters.</summary>
public sealed record SavedProjectName
{
    public const int MaximumLength = 60;

    private SavedProjectName(string value) => Value = value;

    public string Value { get; }

    public static bool TryParse(
        string? text,
        [NotNullWhen(true)] out SavedProjectName? name,
        [NotNullWhen(false)] out Error? error)
    {
        string value = text?.Trim() ?? string.Empty;
        error = value.Length switch
        {
            0 => new Error { Code = "jalronor.projects.name_required", Message = "A saved project needs a name.", Subjects = ["name"] },
            > MaximumLength => new Error { Code = "jalronor.projects.name_too_long", Message = $"The name of a saved project has at most {MaximumLength} characters.", Subjects = ["name"] },
            _ => null,
        };
        name = error is null ? new SavedProjectName(value) : null;
        return name is not null;
    }

    public override string ToString() => Value;
}
