#nullable enable

namespace SylaZa.Contracts.Extraction;

/// <summary>
/// How one rule resolved against one response.
///
/// A rule that saved nothing records its <see cref="Reason" />
/// rather than a value it never captured.
/// </summary>
public sealed record ExtractionOutcome
{
    /// <summary>
    /// The rule as it was when evaluated.
    /// </summary>
    public required ExtractionDraft Extraction { get; init; }

    /// <summary>Whether this rule saved a value for the run.</summary>
    public bool Saved { get; init; }

    /// <summary>The value the rule captured.</summary>
    public string? Value { get; init; }

    /// <summary>
    /// Whether the value lives in a secret store rather than the
    /// collection.
    /// </summary>
    public bool Secret { get; init; }

    /// <summary>
    /// The scope the write was resolved to. Null when the rule
    /// abstained.
    /// </summary>
    public ExtractionScope? SavedIn { get; init; }

    /// <summary>
    /// The environment the rule saved into; null otherwise.
    /// </summary>
    public string? EnvironmentName { get; init; }

    /// <summary>Why the rule abstained; null when it saved.</summary>
    public ExtractionReason? Reason { get; init; }
}

/// <summary>
/// What an extraction run recorded, kept on the run beside the
/// captured values.
/// </summary>
public sealed record ExtractionsSection
{
    /// <summary>
    /// Shared instance for a run that evaluated no rules. Its init-only members cannot be
    /// reassigned through this reference.
    /// </summary>
    public static readonly ExtractionsSection None = new()
    {
        On = 0,
        VariableRefused = [],
    };

    /// <summary>How many enabled rules were evaluated.</summary>
    public required int On { get; init; }

    /// <summary>
    /// One entry per captured value, parallel to it: whether that
    /// value was refused its variable.
    /// </summary>
    public required IReadOnlyList<bool> VariableRefused { get; init; }
}
