using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>
/// A per-dispatch transactional boundary: buffers aggregate changes (through its
/// persistence implementation) until <see cref="SaveChangesAsync"/> commits them
/// atomically. One instance spans a single command dispatch; the dispatcher is
/// scope-bound, so nested dispatches share the outer unit rather than forking a second one.
/// </summary>
public interface IUnitOfWork : IAsyncDisposable
{
    /// <summary>
    /// Persists every buffered change in a single atomic write. Idempotent: a clean unit is a
    /// no-op (after the commit participants run), and a unit already committed returns without
    /// effect — so an explicit call inside a handler (to observe a generated key) followed by
    /// the dispatch boundary's call is safe. A unit that has faulted or rolled back throws
    /// <c>StateMismatchException</c> rather than silently discarding its buffered changes.
    /// </summary>
    Task SaveChangesAsync(CancellationToken cancellationToken);

    /// <summary>Discards pending changes without persisting. No-op once the unit has committed.</summary>
    Task RollbackAsync(CancellationToken cancellationToken = default);
}
