using SylaZa.Contracts.Runs;

namespace SylaZa.Ui.Components.Runs;

/// <summary>Values to schedule an ad-hoc run from.</summary>
public sealed record RunScheduling
{
    /// <summary>
    /// Choices the run form offers; an empty list leaves no environment to pick.
    /// </summary>
    public required IReadOnlyList<ScheduleEnvironment> Environments { get; init; }

    /// <summary>Unsaved scheduling to start from instead of the collection's own - a failed run's
    /// settings, carried onto a new run form - or <see langword="null"/> to start from the
    /// collection's own.</summary>
    public RunScheduleSummary? Edited { get; init; }
}
