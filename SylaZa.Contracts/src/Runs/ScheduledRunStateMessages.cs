using System;

namespace SylaZa.Contracts.Runs;

/// <summary>
/// What the runner's host process tells the app a scheduled run
/// ended with.
/// </summary>
public sealed record ScheduledRunEnded
{
    /// <summary>The collection that drove the run.</summary>
    public required Guid CollectionId { get; init; }

    /// <summary>The schedule that fired it.</summary>
    public required Guid ScheduleId { get; init; }

    /// <summary>The schedule's name, as it read when the run
    /// ended.</summary>
    public required string Name { get; init; }

    /// <summary>The run's outcome.</summary>
    public required ScheduledRunSummary Run { get; init; }

    /// <summary>True when this outcome is delivered as a recovered
    /// one rather than live.</summary>
    public bool Recovered { get; init; }

    /// <summary>True when the run did not succeed or the outcome was
    /// recovered; false for a clean settlement.</summary>
    public bool Notable => !Run.Succeeded || Recovered;
}

/// <summary>
/// What the scheduled-run list renders one row from.
/// </summary>
public sealed record ScheduledRunSummary
{
    /// <summary>When the run started.</summary>
    public required DateTimeOffset Started { get; init; }

    /// <summary>When the run ended (the stop instant when the
    /// run was cut short).</summary>
    public required DateTimeOffset Ended { get; init; }

    /// <summary>True when the run succeeded.</summary>
    public required bool Succeeded { get; init; }

    /// <summary>The Requests total.</summary>
    public required int Requests { get; init; }

    /// <summary>How many steps did not pass (zero on a green run).</summary>
    public required int NotPassed { get; init; }

    /// <summary>Whether the run has already been seen.</summary>
    public bool Seen { get; init; }
}

/// <summary>
/// The scheduled-run list query's answer.
/// </summary>
public sealed record ScheduledRunsPage
{
    /// <summary>One page of runs.</summary>
    public required System.Collections.Generic.IReadOnlyList<ScheduledRunSummary> Runs { get; init; }

    /// <summary>The recorded run count.</summary>
    public required int Total { get; init; }
}

/// <summary>
/// The answer to acknowledging a schedule's runs: the schedule
/// acknowledged, or why nothing was.
/// </summary>
public sealed record ScheduleRunsAnswer
{
    /// <summary>The schedule acknowledged, or null when nothing
    /// was.</summary>
    public Guid? ScheduleId { get; init; }

    /// <summary>Why nothing was acknowledged, when that is why
    /// <see cref="ScheduleId"/> is null.</summary>
    public RunScheduleRefusal? Refusal { get; init; }

    /// <summary>An answer for an acknowledged schedule.</summary>
    public static ScheduleRunsAnswer Made(Guid schedule) =>
        new() { ScheduleId = schedule };

    /// <summary>An answer for a refused acknowledgment.</summary>
    public static ScheduleRunsAnswer Refused(RunScheduleRefusal refusal) =>
        new() { Refusal = refusal };
}
