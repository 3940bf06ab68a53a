/*
 * Holds one schedule for running a collection, or one folder of it, on a RunInterval, along with a
 * history of its runs capped at MaximumRuns. Create and Restore both go through Change, so new and
 * stored schedules pass the same argument checks. Restore also sets Enabled and keeps only the
 * newest stored runs. Since is the point the interval counts from: Change and Resume reset it, and
 * NextAfter hands it to RunInterval.NextAfter.
 */
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Runs;

public readonly record struct RunScheduleId(Guid Value) : IIdentifier<RunScheduleId>
{
    /// <summary>
    /// Formatting and both parse methods defer to Identifier, and the format provider is not used.
    /// </summary>
    public override string ToString() => Identifier.ToCanonicalString(this);

    public static RunScheduleId Parse(string s, IFormatProvider? provider) =>
        Identifier.Parse<RunScheduleId>(s);

    public static bool TryParse(string? s, IFormatProvider? provider, out RunScheduleId result) =>
        Identifier.TryParse(s, out result);
}

public sealed class RunSchedule
{
    public const int MaximumPerCollection = 10;
    public const int MaximumRuns = 50;

    private readonly List<ScheduledRun> _runs;

    public string Name { get; private set; } = string.Empty;

    public ScheduledPlan Plan { get; private set; } = ScheduledPlan.Whole;

    public RunInterval Interval { get; private set; } = RunInterval.Of(TimeSpan.FromMinutes(15));

    // A schedule can be switched off without losing any of its settings or
    // history, and switched back on later.
    public bool Enabled { get; private set; } = true;

    private RunSchedule(
        RunScheduleId id,
        SavedProjectId collection,
        IEnumerable<ScheduledRun> runs)
    {
        Id = id;
        Collection = collection;
        // The oldest run is kept at index 0, which Last and the eviction in Record depend on.
        _runs = runs.OrderBy(run => run.Started).ToList();
    }

    public RunScheduleId Id { get; }

    public SavedProjectId Collection { get; }

    public FolderId? Folder { get; private set; }

    public EnvironmentId? Environment { get; private set; }

    public DateTimeOffset Since { get; private set; }

    public IReadOnlyList<ScheduledRun> Runs => _runs;

    /// <summary>The latest run, or <see langword="null"/> on a schedule that
    /// has never run.</summary>
    public ScheduledRun? Last => _runs.Count == 0 ? null : _runs[^1];

    /// <summary>
    /// Only failed runs count, so a successful run never adds to the unseen total, seen or not.
    /// </summary>
    public int Unseen => _runs.Count(run => !run.Succeeded && !run.Seen);

    public static RunSchedule Create(
        RunScheduleId id,
        SavedProjectId collection,
        FolderId? folder,
        string name,
        EnvironmentId? environment,
        ScheduledPlan plan,
        RunInterval interval,
        DateTimeOffset since)
    {
        // A new schedule starts with no run history.
        var schedule = new RunSchedule(id, collection, [])
        {
            Folder = folder,
        };
        schedule.Change(name, environment, plan, interval, since);
        return schedule;
    }

    public static RunSchedule Restore(
        RunScheduleId id,
        SavedProjectId collection,
        FolderId? folder,
        string name,
        EnvironmentId? environment,
        ScheduledPlan plan,
        RunInterval interval,
        bool enabled,
        DateTimeOffset since,
        IEnumerable<ScheduledRun> runs)
    {
        ArgumentNullException.ThrowIfNull(runs);
        var all = runs.OrderBy(run => run.Started).ToList();
        var schedule = new RunSchedule(
            id,
            collection,
            all.Skip(Math.Max(0, all.Count - MaximumRuns)))
        {
            Folder = folder,
        };
        schedule.Change(name, environment, plan, interval, since);
        // Change leaves Enabled alone, so the stored value is applied after it.
        schedule.Enabled = enabled;
        return schedule;
    }

    public void Change(
        string name,
        EnvironmentId? environment,
        ScheduledPlan plan,
        RunInterval interval,
        DateTimeOffset since)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(interval);

        // The plan's own refusal becomes an exception. Every check comes before the first
        // assignment, so a rejected change leaves the schedule as it was.
        if (plan.Refusal() is { } refusal)
            throw new ArgumentException(refusal.Message, nameof(plan));

        Name = name;
        Environment = environment;
        Plan = plan;
        Interval = interval;
        Since = since;
    }

    public void Pause() => Enabled = false;

    /// <summary>Resuming ignores the time the schedule was switched off. The
    /// clock restarts from <paramref name="since"/>, so no missed runs are
    /// made up.</summary>
    public void Resume(DateTimeOffset since)
    {
        // Resuming a schedule that is already running leaves Since alone, so its timing does not
        // shift.
        if (Enabled)
            return;
        Enabled = true;
        Since = since;
    }

    public DateTimeOffset? NextAfter(DateTimeOffset after, TimeZoneInfo zone)
    {
        // A paused schedule has no next run.
        if (!Enabled)
            return null;
        return Interval.NextAfter(Since, after, zone);
    }

    /// <summary>Records a run. The oldest runs beyond
    /// <see cref="MaximumRuns"/> are removed and returned.</summary>
    public IReadOnlyList<ScheduledRun> Record(ScheduledRun run)
    {
        ArgumentNullException.ThrowIfNull(run);
        _runs.Add(run);
        // Record appends without sorting, so a run is treated as the newest whatever its start
        // time. For example, a 51st run gives an overflow of 1, and the oldest run is copied out
        // by GetRange before RemoveRange drops it.
        var overflow = Math.Max(0, _runs.Count - MaximumRuns);
        var evicted = _runs.GetRange(0, overflow);
        _runs.RemoveRange(0, overflow);
        return evicted;
    }

    /// <summary>Marks every run as seen and returns whether any run was
    /// unseen before.</summary>
    public bool See()
    {
        // This is measured before the loop, because afterwards Unseen would always be zero.
        var any = Unseen > 0;
        for (var at = 0; at < _runs.Count; at++)
            _runs[at] = _runs[at] with { Seen = true };
        return any;
    }
}
