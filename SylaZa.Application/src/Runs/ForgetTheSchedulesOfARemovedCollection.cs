using System.Diagnostics.CodeAnalysis;
using Dx = Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Runs;

/// <summary>When a collection goes, the schedules that fired it go too — no tick may find work with no home.</summary>
internal sealed class ForgetTheSchedulesOfARemovedCollection : IDomainEventHandler<Dx.SavedProjectRemoved>
{
    private readonly RunScheduler _scheduler;

    public ForgetTheSchedulesOfARemovedCollection(RunScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        _scheduler = scheduler;
    }

    /// <summary>
    /// Runs after the collection is already gone, so nothing here can undo or delay the removal.
    /// </summary>
    public async Task HandleAsync(Dx.SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        // A null schedule asks the scheduler to forget every schedule of the removed collection,
        // not one of them.
        try { await _scheduler.ForgetAsync(domainEvent.Id.Value, folders: null, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { /* best-effort cleanup */ }
    }
}
