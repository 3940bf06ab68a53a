using Jalronor.Sdk.Domain;

using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.DomainEvents;

/// <summary>
/// Dispatches the domain events raised by an aggregate to their registered handlers (all
/// matching handlers, in registration order). Does not clear the events — that happens
/// when the unit of work commits successfully. Handlers may mutate the aggregate; events
/// they raise are dispatched recursively.
/// </summary>
public interface IDomainEventPublisher
{
    /// <summary>
    /// Aggregates of any identifier type are accepted, so one publisher serves all of them.
    /// </summary>
    Task PublishAsync<TId>(AggregateRoot<TId> aggregate, CancellationToken cancellationToken = default);
}
