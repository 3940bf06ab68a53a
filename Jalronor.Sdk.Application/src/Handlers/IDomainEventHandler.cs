using Jalronor.Sdk.Domain;

using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Handlers;

/// <summary>
/// Handles a domain event raised by an aggregate. Events are dispatched to every
/// registered handler of their runtime type (covariantly: a handler for an interface, a
/// base type, or an event declared by a shared module receives events of its derived
/// types), in registration order. Dispatch is fail-fast — a handler that throws faults
/// the unit of work's save, which rolls back. Handlers may mutate the aggregate (that's
/// what most are for); events they raise are dispatched recursively.
/// </summary>
public interface IDomainEventHandler<in TEvent> where TEvent : IDomainEvent
{
    /// <summary>
    /// Throwing here faults the unit of work's save, so failures must be real and not merely logged
    /// conditions.
    /// </summary>
    Task HandleAsync(TEvent domainEvent, CancellationToken cancellationToken);
}
