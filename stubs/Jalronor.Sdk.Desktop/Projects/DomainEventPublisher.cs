// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Reflection;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Publishes an aggregate's domain events to the <see cref="IDomainEventHandler{TEvent}"/>s of the
/// container it was resolved from: for each event, the handlers of its own type and then those of its
/// base types and interfaces, each in registration order. Events raised while handling are published
/// after. A handler that throws stops the publishing. The events are not cleared here.
/// </summary>
internal sealed class DomainEventPublisher(IServiceProvider services) : IDomainEventPublisher
{
    public async Task PublishAsync<TId>(AggregateRoot<TId> aggregate, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(aggregate);
        for (int next = 0; next < aggregate.DomainEvents.Count; next++)
        {
            IDomainEvent domainEvent = aggregate.DomainEvents[next];
            var handled = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (Type type in TypesOf(domainEvent.GetType()))
            {
                Type contract = typeof(IDomainEventHandler<>).MakeGenericType(type);
                MethodInfo handle = contract.GetMethod(nameof(IDomainEventHandler<IDomainEvent>.HandleAsync))!;
                foreach (object? handler in services.GetServices(contract))
                {
                    if (handler is not null && handled.Add(handler))
                    {
                        await ((Task)handle.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [domainEvent, cancellationToken], null)!).ConfigureAwait(false);
                    }
                }
            }
        }
    }

    /// <summary>The event's type, its base types and its interfaces that are domain events.</summary>
    private static IEnumerable<Type> TypesOf(Type type)
    {
        for (Type? each = type; each is not null && typeof(IDomainEvent).IsAssignableFrom(each); each = each.BaseType)
        {
            yield return each;
        }
        foreach (Type contract in type.GetInterfaces().Where(typeof(IDomainEvent).IsAssignableFrom))
        {
            yield return contract;
        }
    }
}
