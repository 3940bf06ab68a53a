/*
 * Serves one page of a schedule's runs by forwarding the collection id, schedule id, starting
 * position and count unchanged to the scheduler.
 */
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Runs;

/// <summary>A page of the scheduled runs for one schedule.</summary>
public sealed record ListScheduledRuns(Guid CollectionId, Guid ScheduleId, int From, int Count)
    : IQuery<ScheduledRunsPage>;

internal sealed class ListScheduledRunsHandler(RunScheduler scheduler)
    : IQueryHandler<ListScheduledRuns, ScheduledRunsPage>
{
    private readonly RunScheduler _scheduler = scheduler
        ?? throw new ArgumentNullException(nameof(scheduler));

    public Task<ScheduledRunsPage> HandleAsync(
        ListScheduledRuns query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // From and Count are not checked or clamped here, so whatever paging rules apply are those
        // of ListRunsAsync.
        return _scheduler.ListRunsAsync(
            query.CollectionId, query.ScheduleId, query.From, query.Count, cancellationToken);
    }
}
