using SylaZa.Domain.Collections;

namespace SylaZa.Application.Collections;

/// <summary>
/// What removing a collection needs to know of its secrets — the keys, and only that.
/// </summary>
public interface ICollectionSecrets
{
    /// <summary>The keys the collection's requests declare, for sweeping them out of the vault.</summary>
    Task<IReadOnlyList<string>> KeysOfAsync(CollectionId collection, CancellationToken cancellationToken);
}
