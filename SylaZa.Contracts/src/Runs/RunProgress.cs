namespace SylaZa.Contracts.Runs;

/// <summary>
/// One per iteration while a run is in flight — <see cref="Step"/> and
/// <see cref="Refusal"/> are mutually exclusive (a step completed, or an
/// iteration stopped before any request was sent).
/// </summary>
public sealed record RunProgress
{
    /// <summary>
    /// Null on a refusal; the Refusal doc rules out both being set together.
    /// </summary>
    public RunStepResult? Step { get; init; }

    public IterationDataRefusal? Refusal { get; init; }

    /// <summary>
    /// Totals so far for the whole run, so consumers need not add up steps themselves.
    /// </summary>
    public required RunTotals Totals { get; init; }

    public required int Planned { get; init; }
}
