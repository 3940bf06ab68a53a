/*
 * Streams schedule change notifications for one collection: a scheduler subscription feeds changed
 * schedule ids into a channel, and each id read is paired with a freshly queried unseen value.
 */
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Handlers;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace SylaZa.Application.Runs;

internal sealed class WatchRunSchedulesHandler
    : IStreamQueryHandler<WatchRunSchedules, RunSchedulesChanged>
{
    private readonly RunScheduler _scheduler;

    public WatchRunSchedulesHandler(RunScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        _scheduler = scheduler;
    }

    public async IAsyncEnumerable<RunSchedulesChanged> Handle(
        WatchRunSchedules query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // Unbounded so the subscription callback's TryWrite never fails for lack of space; only
        // this iterator reads.
        var changes = Channel.CreateUnbounded<Guid?>(new UnboundedChannelOptions { SingleReader = true });
        // Subscribed before the first query so changes during it are queued; disposed when
        // enumeration stops.
        using var subscription = _scheduler.Follow(query.CollectionId, schedule => changes.Writer.TryWrite(schedule));
        // The initial item carries no ScheduleId.
        yield return new RunSchedulesChanged { Unseen = await _scheduler.UnseenAsync(query.CollectionId, cancellationToken).ConfigureAwait(false) };
        await foreach (var schedule in changes.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
        {
            yield return new RunSchedulesChanged
            {
                ScheduleId = schedule,
                Unseen = await _scheduler.UnseenAsync(query.CollectionId, cancellationToken).ConfigureAwait(false)
            };
        }
    }
}
