using SylaZa.Contracts.Runs;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs;

/// <summary>
/// Crosses the contracts that carry a run schedule into the domain entity, and the other way for the reading.
/// The interval names a whole duration, the daily time of day belongs to the daily interval alone.
/// </summary>
internal static class RunScheduleTranslation
{
    /// <summary>
    /// The repeat a wire interval names, with the one time of day a daily interval carries.
    /// </summary>
    public static RunInterval ToDomain(RunScheduleInterval interval, TimeOnly dailyAt) => interval switch
    {
        RunScheduleInterval.FiveMinutes => RunInterval.Of(TimeSpan.FromMinutes(5)),
        RunScheduleInterval.FifteenMinutes => RunInterval.Of(TimeSpan.FromMinutes(15)),
        RunScheduleInterval.ThirtyMinutes => RunInterval.Of(TimeSpan.FromMinutes(30)),
        RunScheduleInterval.OneHour => RunInterval.Of(TimeSpan.FromHours(1)),
        RunScheduleInterval.SixHours => RunInterval.Of(TimeSpan.FromHours(6)),
        RunScheduleInterval.TwelveHours => RunInterval.Of(TimeSpan.FromHours(12)),
        RunScheduleInterval.Daily => RunInterval.Daily(dailyAt),
        _ => throw new ArgumentOutOfRangeException(nameof(interval), interval, "The interval is not one a schedule runs at."),
    };

    /// <summary>
    /// The interval chosen to repeat a run with, the inverse of <see cref="ToDomain(RunScheduleInterval, TimeOnly)"/>,
    /// any other repeating interval falling back on every twelve hours.
    /// </summary>
    public static RunScheduleInterval ToContract(RunInterval interval) => interval.Every switch
    {
        { } every when every.TotalMinutes == 5 => RunScheduleInterval.FiveMinutes,
        { } every when every.TotalMinutes == 15 => RunScheduleInterval.FifteenMinutes,
        { } every when every.TotalMinutes == 30 => RunScheduleInterval.ThirtyMinutes,
        { } every when every.TotalHours == 1 => RunScheduleInterval.OneHour,
        { } every when every.TotalHours == 6 => RunScheduleInterval.SixHours,
        null => RunScheduleInterval.Daily,
        _ => RunScheduleInterval.TwelveHours,
    };

    /// <summary>The schedule as the wire names it.</summary>
    public static RunScheduleSummary ToContract(RunSchedule schedule, DateTimeOffset now, TimeZoneInfo zone) =>
        new()
        {
            Id = schedule.Id.Value,
            CollectionId = schedule.Collection.Value,
            FolderId = schedule.Folder?.Value,
            Name = schedule.Name,
            EnvironmentId = schedule.Environment?.Value,
            Interval = ToContract(schedule.Interval),
            DailyAt = schedule.Interval.DailyAt,
            Enabled = schedule.Enabled,
            Next = schedule.NextAfter(now, zone),
            Unchecked = schedule.Plan.Unchecked.Select(request => request.Value).ToHashSet(),
            Iterations = schedule.Plan.Iterations,
            DataFile = schedule.Plan.DataFile,
            Delay = schedule.Plan.Delay,
            StopOnFirstFailure = schedule.Plan.StopOnFirstFailure,
            Last = schedule.Last is { } last ? ToContract(last) : null,
            RunCount = schedule.Runs.Count,
            Unseen = schedule.Unseen,
        };

    /// <summary>The report a run carries.</summary>
    public static ScheduledRunSummary ToContract(ScheduledRun run) =>
        new()
        {
            Started = run.Started,
            Ended = run.Ended,
            Succeeded = run.Succeeded,
            Requests = run.Requests,
            NotPassed = run.NotPassed,
            Seen = run.Seen,
        };

    /// <summary>The refusal a domain rule gives, named for the client to name the problem as its own.</summary>
    public static RunScheduleRefusal RefusalOf(Jalronor.Sdk.Domain.Error refusal) =>
        refusal == RunErrors.DelayOutOfRange ? RunScheduleRefusal.Delay
        : refusal == RunErrors.IterationsOutOfRange ? RunScheduleRefusal.Iterations
        : RunScheduleRefusal.RequestOutOfPlan;
}
