namespace SylaZa.Contracts.Schemas;

/// <summary>
/// One candidate for the editor's completion list, with the edit that
/// lands it.
///
/// <see cref="Label"/> is what is shown; <see cref="Insert"/> is what the
/// view applies for it. The edit ends at the position the suggestions
/// arrived with (<see cref="BodySuggestions.Start"/>).
/// </summary>
public sealed record BodySuggestion
{
    /// <summary>What the completion list shows.</summary>
    public required string Label { get; init; }

    /// <summary>What applying the suggestion inserts.</summary>
    public required string Insert { get; init; }

    /// <summary>The type behind the suggestion, when there is one.</summary>
    public string? Type { get; init; }

    /// <summary>A description of what the value means, when one was given.</summary>
    public string? Description { get; init; }

    /// <summary>Whether the body must define this field.</summary>
    public bool Required { get; init; }

    /// <summary>Whether the suggestion is a value rather than a property name.</summary>
    public bool IsValue { get; init; }
}
