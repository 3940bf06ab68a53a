#nullable enable

namespace SylaZa.Contracts.Extraction;

/// <summary>
/// One extraction rule: where in a response a value is read from,
/// and the variable and scope it is saved into.
/// </summary>
public sealed record ExtractionDraft
{
    /// <summary>Whether the rule is evaluated.</summary>
    public required bool Enabled { get; init; }

    public required ExtractionOrigin Origin { get; init; }

    public required string Selector { get; init; }

    /// <summary>
    /// Defaults to empty rather than null, so an omitted expression reads as an empty string.
    /// </summary>
    public string Expression { get; init; } = string.Empty;

    public required string Variable { get; init; }

    public required ExtractionScope Scope { get; init; }
}
