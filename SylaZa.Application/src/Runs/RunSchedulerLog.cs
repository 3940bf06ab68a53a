using Microsoft.Extensions.Logging;

namespace SylaZa.Application.Runs;

/// <summary>
/// The messages a <see cref="RunScheduler"/> logs: each is asynchronous and caught, and losing them would
/// leave a failed or abandoned run to be chased unseen, so all are written here.
/// </summary>
internal static partial class RunSchedulerLog
{
    /// <summary>
    /// Each message has its own event id, so a log filter can tell a failed run from a lost report;
    /// the ids are best kept unchanged once written.
    /// </summary>
    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Error,
        Message = "A run of the schedule {Schedule} failed before its end, and is kept as incomplete.")]
    public static partial void RunFailed(ILogger log, Guid schedule, Exception exception);

    [LoggerMessage(
        EventId = 2,
        Level = LogLevel.Error,
        Message = "The report of a run of the schedule {Schedule} could not be kept, and the run is kept as incomplete.")]
    public static partial void ReportNotKept(ILogger log, Guid schedule, Exception exception);

    /// <summary>
    /// Unlike the others this one names no schedule, since a failed save covers all schedules at
    /// once.
    /// </summary>
    [LoggerMessage(
        EventId = 3,
        Level = LogLevel.Error,
        Message = "The schedules of the runs could not be saved, and are kept in memory until Renromex closes.")]
    public static partial void SchedulesNotSaved(ILogger log, Exception exception);

    [LoggerMessage(
        EventId = 4,
        Level = LogLevel.Error,
        Message = "A run of the schedule {Schedule} could not be kept nor told.")]
    public static partial void RunNotKept(ILogger log, Guid schedule, Exception exception);
}
