using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Runs;

/// <summary>
/// Updates the trigger rows of every run under the collection's period schedules.
/// </summary>
[NotCountedAsFeature]
public sealed record SeeScheduledRuns(Guid CollectionId) : ICommand;

/// <summary>
/// Handles <see cref="SeeScheduledRuns"/>.
/// </summary>
internal sealed class SeeScheduledRunsHandler : ICommandHandler<SeeScheduledRuns>
{
    private readonly RunScheduler _scheduler;

    public SeeScheduledRunsHandler(RunScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(scheduler);

        _scheduler = scheduler;
    }

    /// <summary>
    /// Only the collection id is passed on; the scheduler refreshes every schedule of that
    /// collection.
    /// </summary>
    public Task HandleAsync(SeeScheduledRuns command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        return _scheduler.SeeAsync(command.CollectionId, cancellationToken);
    }
}
