namespace SylaZa.Contracts.Sending;

/// <summary>A "{{name}}" span found in a template, <see cref="Known"/> saying whether
/// the name matched.</summary>
public sealed record VariableFound
{
    /// <summary>Where the braces open, in the whole template — 0-based.</summary>
    public required int Start { get; init; }

    /// <summary>The span's length, through the closing braces.</summary>
    public required int Length { get; init; }

    /// <summary>Whether the name matched, dynamic or scoped.</summary>
    public required bool Known { get; init; }
}
