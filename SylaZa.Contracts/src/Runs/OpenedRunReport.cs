namespace SylaZa.Contracts.Runs;

/// <summary>
/// An existing run report as the workbench holds it after opening: the
/// timing, whether the run was interrupted, the step count and the
/// per-result totals.
/// </summary>
public sealed record OpenedRunReport
{
    /// <summary>When the run began.</summary>
    public required DateTimeOffset Started { get; init; }

    /// <summary>When the run ended.</summary>
    public required DateTimeOffset Ended { get; init; }

    /// <summary>Whether the run was interrupted before every step finished.</summary>
    public bool Interrupted { get; init; }

    /// <summary>How many steps the run performed.</summary>
    public required int Steps { get; init; }

    /// <summary>Count per settlement the run's results carry.</summary>
    public RunTotals Totals { get; init; } = RunTotals.None;

    /// <summary>
    /// When the run's data file did not hold, that file's refusal. Null
    /// otherwise.
    /// </summary>
    public IterationDataRefusal? Refusal { get; init; }
}
