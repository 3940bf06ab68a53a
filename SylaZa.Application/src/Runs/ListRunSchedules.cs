/*
 * Answers the query for one collection's run schedules by passing its collection id and
 * cancellation token straight to the scheduler, which builds the summaries; the handler itself
 * only rejects a null query or scheduler.
 */
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Runs;

public sealed record ListRunSchedules(Guid CollectionId)
    : IQuery<IReadOnlyList<RunScheduleSummary>>;

internal sealed class ListRunSchedulesHandler(RunScheduler scheduler)
    : IQueryHandler<ListRunSchedules, IReadOnlyList<RunScheduleSummary>>
{
    private readonly RunScheduler _scheduler = scheduler
        ?? throw new ArgumentNullException(nameof(scheduler));

    public Task<IReadOnlyList<RunScheduleSummary>> HandleAsync(
        ListRunSchedules query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return _scheduler.ListAsync(query.CollectionId, cancellationToken);
    }
}
