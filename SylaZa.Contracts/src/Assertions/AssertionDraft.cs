namespace SylaZa.Contracts.Assertions;

/// <summary>
/// One assertion draft, as typed.
/// </summary>
public sealed record AssertionDraft
{
    /// <summary>Whether the assertion is active.</summary>
    public required bool Enabled { get; init; }

    /// <summary>What the assertion looks at.</summary>
    public required AssertionSubject Subject { get; init; }

    /// <summary>
    /// Narrows the Subject, or empty for the whole Subject.
    /// </summary>
    public required string Selector { get; init; }

    /// <summary>How the selected value is compared with <see cref="Expected"/>.</summary>
    public required AssertionComparison Comparison { get; init; }

    /// <summary>The expected value.</summary>
    public required string Expected { get; init; }
}
