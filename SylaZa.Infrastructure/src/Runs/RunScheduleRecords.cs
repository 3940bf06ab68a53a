/*
 * Holds the stored shape of saved run schedules: a versioned root with an array of schedules, each
 * carrying its settings and an array of summaries of its completed runs. All three are sealed
 * records with init-only properties, so an instance cannot change once built and is updated by
 * making a copy, for example with a with expression.
 */
namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Versioned stored form of the saved schedules.
/// </summary>
internal sealed record RunSchedulesRecord
{
    public int Version { get; init; }
    public RunScheduleRecord[] Schedules { get; init; }
}

/// <summary>
/// Schedule and retained recent run outcomes.
/// </summary>
internal sealed record RunScheduleRecord
{
    public string Id { get; init; }
    public string CollectionId { get; init; }
    public string? FolderId { get; init; }
    public string Name { get; init; }
    public string? EnvironmentId { get; init; }
    public string Interval { get; init; }
    public string DailyAt { get; init; }
    public bool Enabled { get; init; }
    public DateTimeOffset Since { get; init; }
    public string[] Unchecked { get; init; }
    public int Iterations { get; init; }
    public string? DataFile { get; init; }
    public long DelayMilliseconds { get; init; }
    public bool StopOnFirstFailure { get; init; }
    /// <summary>
    /// Kept inside each schedule, so a schedule's run summaries are stored and copied together with
    /// it.
    /// </summary>
    public ScheduledRunRecord[] Runs { get; init; }
}

/// <summary>
/// Stored summary of a completed scheduled run.
/// </summary>
internal sealed record ScheduledRunRecord
{
    public DateTimeOffset Started { get; init; }
    public DateTimeOffset Ended { get; init; }
    public int Requests { get; init; }
    public int Passed { get; init; }
    public int Failed { get; init; }
    public int Errors { get; init; }
    public bool Incomplete { get; init; }
    public bool Seen { get; init; }
}
