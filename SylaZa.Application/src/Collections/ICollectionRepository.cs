using SylaZa.Domain.Collections;

namespace SylaZa.Application.Collections;

/// <summary>
/// The collections as a whole — the one place the catalogue lives.
/// </summary>
public interface ICollectionRepository
{
    /// <summary>Reads the catalogue.</summary>
    Task<StoredCollections> ListAsync(CancellationToken cancellationToken);

    /// <summary>Adds a collection.</summary>
    Task AddAsync(Collection collection, CancellationToken cancellationToken);

    /// <summary>Replaces one already held; <c>false</c> if no such collection is held.</summary>
    Task<bool> ReplaceAsync(Collection collection, CancellationToken cancellationToken);

    /// <summary>Takes one from the catalogue; <c>false</c> if none was held.</summary>
    Task<bool> RemoveAsync(CollectionId collection, CancellationToken cancellationToken);
}
