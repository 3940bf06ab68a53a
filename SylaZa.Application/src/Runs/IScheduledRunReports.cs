using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs
{
    /// <summary>The reports of scheduled runs, kept under their collection and schedule.</summary>
    public interface IScheduledRunReports
    {
        /// <summary>
        /// Keeps a scheduled run's report under its collection and schedule. A report is named by
        /// when its run began, so that same start time is what reads it back or forgets it.
        /// </summary>
        Task KeepAsync(SavedProjectId collection, RunScheduleId schedule, ScheduledRunReport report, CancellationToken cancellationToken);

        /// <summary>A run's report, named by when it began.</summary>
        Task<ScheduledRunReport> ReadAsync(SavedProjectId collection, RunScheduleId schedule, DateTimeOffset started, CancellationToken cancellationToken);

        /// <summary>Forgets a few of a schedule's reports.</summary>
        Task ForgetAsync(SavedProjectId collection, RunScheduleId schedule, IReadOnlyCollection<DateTimeOffset> started, CancellationToken cancellationToken);

        /// <summary>Forgets all of a schedule's reports.</summary>
        Task ForgetAsync(SavedProjectId collection, RunScheduleId schedule, CancellationToken cancellationToken);

        /// <summary>Forgets all of a collection's reports.</summary>
        Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken);
    }
}
