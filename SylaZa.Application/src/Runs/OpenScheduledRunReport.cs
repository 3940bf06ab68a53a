/*
 * Opens a stored scheduled run. It reads the run's report by collection, schedule and start
 * instant, stores the run's steps in the run records under the caller's run id, and returns a
 * summary that gives the number of steps rather than the steps themselves. A missing report yields
 * null and leaves the records untouched.
 */
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Runs;

/// <summary>Reads one scheduled run's report and records its steps so the regular compare and drill verbs reach it.</summary>
public sealed record OpenScheduledRunReport(
    Guid CollectionId,
    Guid ScheduleId,
    DateTimeOffset Started,
    Guid RunId)
    : IQuery<OpenedRunReport?>;

internal sealed class OpenScheduledRunReportHandler(
    IScheduledRunReports reports, RunRecords records)
    : IQueryHandler<OpenScheduledRunReport, OpenedRunReport?>
{
    private readonly IScheduledRunReports _reports = reports
        ?? throw new ArgumentNullException(nameof(reports));
    private readonly RunRecords _records = records
        ?? throw new ArgumentNullException(nameof(records));

    public async Task<OpenedRunReport?> HandleAsync(
        OpenScheduledRunReport query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The Guids are wrapped in the typed ids the report store takes, and Started picks which
        // run of the schedule to read.
        var run = await _reports
            .ReadAsync(
                new SavedProjectId(query.CollectionId),
                new RunScheduleId(query.ScheduleId),
                query.Started,
                cancellationToken)
            .ConfigureAwait(false);
        if (run is null)
        {
            return null;
        }

        // The steps are stored before the summary is built, so by the time a caller receives a
        // result, its RunId already leads to those steps in the records.
        _records.Put(query.RunId, run.Steps);
        return new OpenedRunReport
        {
            Started = run.Started,
            Ended = run.Ended,
            Interrupted = run.Interrupted,
            Steps = run.Steps.Count,
            Totals = run.Totals,
            Refusal = run.Refusal
        };
    }
}
