using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>
/// Deferred effects of the current unit of work — notifications that must fire only once
/// the work is durable (host features enqueue them), run IMMEDIATELY at the commit boundary
/// (after <c>SaveChangesAsync</c> succeeds, before the commit participants) or discarded on
/// rollback, scoped to the same service scope as the <see cref="IUnitOfWork"/>. Outside a
/// persistence unit of work the enqueue site is a bug, so those sites make <see cref="Enqueue"/>
/// non-optional rather than no-oping silently.
/// </summary>
public interface IAfterCommitEffects
{
    /// <summary>Queues an effect to run when the current unit of work commits; discarded on rollback.</summary>
    void Enqueue(Func<CancellationToken, Task> effect);

    /// <summary>Runs every queued effect in order (a failing effect propagates), then empties the queue. A no-op when none are queued.</summary>
    Task RunAsync(CancellationToken cancellationToken);

    /// <summary>Empties the queue without running it — the unit of work rolled back.</summary>
    void Discard();
}
