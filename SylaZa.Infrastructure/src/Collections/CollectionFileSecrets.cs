using SylaZa.Application.Collections;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Domain.Collections;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// The secrets a collection's file holds for it, read out of the file that holds the collection.
/// </summary>
/// <remarks>
/// Nothing here parses JSON. Each key is named by the same helper that names it where the secret is read,
/// so it is the same key in every place.
/// </remarks>
public sealed class CollectionFileSecrets : ICollectionSecrets
{
    private readonly ICollectionContentRepository _contents;

    /// <param name="contents">The repository every collection's content is read through.</param>
    public CollectionFileSecrets(ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(contents);
        _contents = contents;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> KeysOfAsync(CollectionId collection, CancellationToken cancellationToken)
    {
        // A failure to read the content propagates; no keys are produced for a collection that
        // cannot be read.
        StoredContent content = await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

        var keys = new List<string>();
        // One key per request and one per environment, requests first, in stored order; duplicates
        // are not removed.
        keys.AddRange(content.Content.Requests.Select(request => RequestSecrets.AuthOf(collection, request.Id)));
        keys.AddRange(
            content.Content.Environments.Select(environment => EnvironmentSecrets.Of(collection, environment.Id)));

        return keys;
    }
}
