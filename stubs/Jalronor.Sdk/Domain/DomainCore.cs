// Stand-in for the maker's SDK (Jalronor.Sdk.Domain), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain;

/// <summary>Something that happened in the domain, raised by an aggregate.</summary>
public interface IDomainEvent
{
}

/// <summary>An object with an identity: two entities are equal when their identifiers are.</summary>
public abstract class Entity<TId>
    where TId : notnull
{
    protected Entity()
    {
    }

    protected Entity(TId id) => Id = id;

    /// <summary>The identity; derived types set it when they are built, through a constructor or an initializer.</summary>
    public TId Id { get; protected init; }

    public override bool Equals(object? obj) =>
        obj is Entity<TId> other && other.GetType() == GetType() && EqualityComparer<TId>.Default.Equals(other.Id, Id);

    public override int GetHashCode() => EqualityComparer<TId>.Default.GetHashCode(Id);
}

/// <summary>An entity that guards a consistency boundary and records the domain events it raises.</summary>
public abstract class AggregateRoot<TId> : Entity<TId>
    where TId : notnull
{
    private readonly List<IDomainEvent> _domainEvents = [];

    protected AggregateRoot()
    {
    }

    protected AggregateRoot(TId id)
        : base(id)
    {
    }

    public IReadOnlyList<IDomainEvent> DomainEvents => _domainEvents;

    protected void Raise(IDomainEvent domainEvent) => _domainEvents.Add(domainEvent);

    public void ClearDomainEvents() => _domainEvents.Clear();
}

/// <summary>A rule that an item satisfies or not.</summary>
public abstract class Specification<T>
{
    public abstract bool IsSatisfiedBy(T item);
}
