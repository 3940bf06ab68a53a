namespace SylaZa.Domain.Extraction;

/// <summary>
/// What an extraction made of the response it read: the <c>Read</c> value it pulled out of it,
/// or the <see cref="ExtractionFailure"/> that balked it — in both cases beside the rule that ran.
/// </summary>
/// <remarks>
/// <para>Exactly one of the two is set. A balked extraction carries no value: a victory keeps the
/// variable it read, a failure keeps nothing and says why — an unmatched rule is not a stale value,
/// and <see cref="KeptExtraction"/> refuses to put one in a victory's copy.</para>
/// <para>The value a victory read is plaintext: extraction reads the response it received, not what
/// the transport recorded of it, so a token-shaped string answers the redaction this outcome is
/// placed beside (<c>docs/architecture/domain.md</c>, 〈Domain types that enable redaction〉).</para>
/// </remarks>
/// <param name="Extraction">The rule described: its source, its selector and the variable it names.</param>
/// <param name="Value">The value read, or <c>null</c> when the extraction failed.</param>
/// <param name="Failure">The refusal, or <c>null</c> when a value was read.</param>
public sealed record ExtractionResult
{
    /// <summary>The rule described: its source, its selector and the variable it names.</summary>
    public required ResponseExtraction Extraction { get; init; }

    /// <summary>The value read, or <c>null</c> when the extraction failed.</summary>
    public string? Value { get; init; }

    /// <summary>The refusal, or <c>null</c> when a value was read.</summary>
    public ExtractionFailure? Failure { get; init; }

    /// <summary>Describes a value read by an extraction.</summary>
    public static ExtractionResult Read(ResponseExtraction extraction, string value) =>
        new() { Extraction = extraction, Value = value };

    /// <summary>Describes an extraction that balked on the response.</summary>
    public static ExtractionResult Failed(ResponseExtraction extraction, ExtractionFailure failure) =>
        new() { Extraction = extraction, Failure = failure };
}
