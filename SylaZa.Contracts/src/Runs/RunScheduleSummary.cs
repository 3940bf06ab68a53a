namespace SylaZa.Contracts.Runs;

/// <summary>
/// What the schedules list shows for one row — <see cref="Unchecked"/> is a
/// set (not a count) so the UI renders each folder's own display name by
/// Id, the same way it renders <c>FolderId</c> itself.
/// </summary>
public sealed record RunScheduleSummary
{
    public required Guid Id { get; init; }

    public required Guid CollectionId { get; init; }

    public Guid? FolderId { get; init; }

    public required string Name { get; init; }

    public Guid? EnvironmentId { get; init; }

    public required RunScheduleInterval Interval { get; init; }

    /// <summary>
    /// Meaningful only alongside an interval that fires daily; otherwise left null.
    /// </summary>
    public TimeOnly? DailyAt { get; init; }

    public required bool Enabled { get; init; }

    public DateTimeOffset? Next { get; init; }

    /// <summary>
    /// An empty set means no folder is unchecked.
    /// </summary>
    public IReadOnlySet<Guid> Unchecked { get; init; } = new HashSet<Guid>();

    /// <summary>
    /// Defaults to one so a row set without iterations still runs once.
    /// </summary>
    public int Iterations { get; init; } = 1;

    public string? DataFile { get; init; }

    /// <summary>
    /// Zero by default, meaning no pause between steps.
    /// </summary>
    public TimeSpan Delay { get; init; }

    public bool StopOnFirstFailure { get; init; }

    /// <summary>
    /// Null until the schedule has run at least once.
    /// </summary>
    public ScheduledRunSummary? Last { get; init; }

    public int RunCount { get; init; }

    public int Unseen { get; init; }
}
