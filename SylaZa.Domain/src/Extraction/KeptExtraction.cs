namespace SylaZa.Domain.Extraction;

/// <summary>
/// One extraction's outcome for a response kept in the history of the environment that was current
/// while it ran: a value it read, or the refusal it gave — beside the rule that ran and whether the
/// value was also saved.
/// </summary>
/// <remarks>
/// <para>When <see cref="Saved"/> is false the variable was already settled earlier in the same
/// order and this one applied nothing: <see cref="Value"/> says what the entry shows.</para>
/// <para>Exactly one of <see cref="Value"/> and <see cref="Failure"/> is set: a value either
/// way — held, settled, or unsettled, and whether saved or not — and a refusal otherwise. An
/// extraction that gave a refusal is never <see cref="Saved"/>, and an entry keeps no copy of a
/// destination that changed underneath it (<see cref="SavedIn"/>).</para>
/// </remarks>
/// <param name="Extraction">The rule, as the request carried it.</param>
/// <param name="Saved">
/// True when this value became the variable's current one — it was unset in the destination at the
/// time; false when a value was already there, which it keeps.
/// </param>
/// <param name="Value">
/// The value the extraction read — redaction outcome: the caller redacts this. Set when the
/// extraction yielded a value; <c>null</c> when it failed.
/// </param>
/// <param name="Secret">Whether the destination keeps the value secret: redaction outcome: the caller redacts this.</param>
/// <param name="SavedIn">
/// Where the value went — the environment of the entry, another environment, or the global
/// variables; <c>null</c> for a value that is only held (never <see cref="Saved"/>), for a
/// destination that named no environment or one deleted since — the value is held on the entry — and
/// for an extraction that failed.
/// </param>
/// <param name="EnvironmentName">
/// The name <see cref="SavedIn"/> named as, when that environment was still there then, so an entry
/// keeps it once the environment is gone or renamed; <c>null</c> when one of those holds or
/// <see cref="SavedIn"/> is not an environment.
/// </param>
/// <param name="Failure">The refusal, or <c>null</c> when a value was read.</param>
public sealed record KeptExtraction
{
    /// <summary>The rule, as the request carried it.</summary>
    public required ResponseExtraction Extraction { get; init; }

    /// <summary>
    /// True when this value became the variable's current one — it was unset in the destination at
    /// the time; false when a value was already there, which it keeps.
    /// </summary>
    public bool Saved { get; init; }

    /// <summary>
    /// The value the extraction read — redaction outcome: the caller redacts this. Set when the
    /// extraction yielded a value; <c>null</c> when it failed.
    /// </summary>
    public string? Value { get; init; }

    /// <summary>Whether the destination keeps the value secret: redaction outcome: the caller redacts this.</summary>
    public bool Secret { get; init; }

    /// <summary>
    /// Where the value went — the environment of the entry, another environment, or the global
    /// variables; <c>null</c> for a value that is only held (never <see cref="Saved"/>), for a
    /// destination that named no environment or one deleted since — the value is held on the entry — and
    /// for an extraction that failed.
    /// </summary>
    public ExtractionDestination? SavedIn { get; init; }

    /// <summary>
    /// The name <see cref="SavedIn"/> named as, when that environment was still there then, so an entry
    /// keeps it once the environment is gone or renamed; <c>null</c> when one of those holds or
    /// <see cref="SavedIn"/> is not an environment.
    /// </summary>
    public string? EnvironmentName { get; init; }

    /// <summary>The refusal, or <c>null</c> when a value was read.</summary>
    public ExtractionFailure? Failure { get; init; }
}
