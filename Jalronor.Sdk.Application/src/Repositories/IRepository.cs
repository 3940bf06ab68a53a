using Jalronor.Sdk.Domain;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Repositories;

/// <summary>
/// Loads and stages aggregates. Changes become durable when the active unit of work commits —
/// repository methods never call <c>SaveChangesAsync</c> on the ambient unit of work.
/// </summary>
public interface IRepository<TAggregate> where TAggregate : class
{
    /// <summary>
    /// Generic in TId so the contract holds no single identifier type for the aggregate.
    /// </summary>
    Task<TAggregate> GetByIdAsync<TId>(TId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Only stages the aggregate; it becomes durable when the unit of work commits.
    /// </summary>
    Task AddAsync(TAggregate aggregate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous because it only marks the aggregate for deletion at commit.
    /// </summary>
    void Remove(TAggregate aggregate);

    /// <summary>
    /// Returns a materialised list, not a lazy sequence.
    /// </summary>
    Task<IReadOnlyList<TAggregate>> FindAsync(
        Specification<TAggregate> specification,
        CancellationToken cancellationToken = default);
}
