using System;
using System.Collections.Generic;

namespace SylaZa.Contracts.Runs;

/// <summary>
/// The record of ONE unattended run: when it began and ended,
/// whether it was stopped, its step results in order, why it had
/// no iteration data, and the totals its summary reports.
/// </summary>
public sealed record ScheduledRunReport
{
    /// <summary>When the first attempt started — the moment the run
    /// began.</summary>
    public required DateTimeOffset Started { get; init; }

    /// <summary>When the run ended, stop included.</summary>
    public required DateTimeOffset Ended { get; init; }

    /// <summary>True when the run was stopped at a boundary rather
    /// than finished.</summary>
    public bool Interrupted { get; init; }

    /// <summary>Attempts in the order the engine made them.</summary>
    public IReadOnlyList<RunStepResult> Steps { get; init; } = Array.Empty<RunStepResult>();

    /// <summary>Why the run had no iteration data, or null when it
    /// ran as a data-driven run.</summary>
    public IterationDataRefusal? Refusal { get; init; }

    /// <summary>The run summary's numbers.</summary>
    public RunTotals Totals { get; init; } = RunTotals.None;
}
