/*
 * Streams each ScheduledRunEnded that the RunScheduler raises to one caller, for as long as that
 * caller keeps enumerating. Each enumeration subscribes its own handler, which queues runs into a
 * private unbounded channel, and the loop yields them in arrival order.
 */
using SylaZa.Application.Scripts;
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Handlers;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace SylaZa.Application.Runs;

/// <summary>Surfaces every scheduled call that finishes, whoever started it.</summary>
internal sealed class WatchScheduledRunsEndedHandler : IStreamQueryHandler<WatchScheduledRunsEnded, ScheduledRunEnded>
{
    private readonly RunScheduler _scheduler;

    public WatchScheduledRunsEndedHandler(RunScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        _scheduler = scheduler;
    }

    public async IAsyncEnumerable<ScheduledRunEnded> Handle(
        WatchScheduledRunsEnded query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var ended = Channel.CreateUnbounded<ScheduledRunEnded>(new UnboundedChannelOptions { SingleReader = true });
        void OnEnded(ScheduledRunEnded run) => ended.Writer.TryWrite(run);

        _scheduler.Ended += OnEnded;
        try
        {
            await foreach (var run in ended.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                yield return run;
            }
        }
        finally
        {
            // This runs when enumeration ends through cancellation or disposal, so the scheduler
            // stops holding the handler.
            _scheduler.Ended -= OnEnded;
        }
    }
}
