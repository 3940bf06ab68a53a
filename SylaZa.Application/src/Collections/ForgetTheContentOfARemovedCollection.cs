using SylaZa.Application.Requests;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;

/// <summary>
/// Takes away the kept content of a <see cref="CollectionDetails"/> when it is removed.
/// </summary>
/// <remarks>
/// What the entries within the collection kept of themselves goes with the collection.
/// </remarks>
internal sealed class ForgetTheContentOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly ICollectionContentRepository _contents;

    /// <summary>
    /// Initializes a new instance of the <see cref="ForgetTheContentOfARemovedCollection"/> class.
    /// </summary>
    /// <param name="contents">The kept content of a collection.</param>
    public ForgetTheContentOfARemovedCollection(ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(contents);
        _contents = contents;
    }

    /// <inheritdoc />
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        // The repository's own removal is relied on for a collection that never saved content; no
        // error is caught here, so a failed removal reaches the event's raiser.
        return _contents.RemoveAsync(domainEvent.Id, cancellationToken);
    }
}
