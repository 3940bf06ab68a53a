using Jalronor.Sdk.Domain;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>
/// A side effect that must commit atomically with the unit of work's own changes — an outbox
/// write, an audit entry, a cross-transport publish. The persistence implementation decides
/// where commit participants run relative to its transaction; the contract here is that they
/// run <i>inside</i> it, after the buffered aggregate changes are persisted, so a failure
/// anywhere rolls the whole unit back and nothing partially commits.
/// </summary>
public interface IUnitOfWorkParticipant
{
    /// <summary>
    /// Runs inside the unit's transaction, once it is about to commit. Reported domain events
    /// are read-only: participants stage derived work (e.g. outbox messages) rather than mutate
    /// aggregates, and anything they add commits with everything else.
    /// </summary>
    Task BeforeCommitAsync(IReadOnlyCollection<IDomainEvent> domainEvents, CancellationToken cancellationToken);
}
