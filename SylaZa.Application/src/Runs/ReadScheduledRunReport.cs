/*
 * Returns one scheduled run's report as the store gives it. The collection and schedule Guids are
 * wrapped in their typed ids and passed with the start instant to the same read that the open
 * query uses. Unlike that query, it stores nothing in the run records and does not turn the report
 * into a summary.
 */
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Runs;

/// <summary>Reads one scheduled run's brief: its instant, its totals, and whether the scheduler never finished it.</summary>
public sealed record ReadScheduledRunReport(Guid CollectionId, Guid ScheduleId, DateTimeOffset Started)
    : IQuery<ScheduledRunReport>;

internal sealed class ReadScheduledRunReportHandler(IScheduledRunReports reports)
    : IQueryHandler<ReadScheduledRunReport, ScheduledRunReport>
{
    private readonly IScheduledRunReports _reports = reports
        ?? throw new ArgumentNullException(nameof(reports));

    public Task<ScheduledRunReport> HandleAsync(
        ReadScheduledRunReport query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return _reports.ReadAsync(
            new SavedProjectId(query.CollectionId),
            new RunScheduleId(query.ScheduleId),
            query.Started,
            cancellationToken);
    }
}
