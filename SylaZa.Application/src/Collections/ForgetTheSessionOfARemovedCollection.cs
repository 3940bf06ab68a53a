using SylaZa.Contracts.Sessions;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Sessions;

namespace SylaZa.Application.Collections;

/// <summary>
/// A responder that takes away the session of a <see cref="CollectionDetails"/> when it is removed.
/// </summary>
/// <remarks>
/// The editors of those windows are gone now, so the cascades that were only working to keep
/// a session as it faded are only working at storing the nothing they say.
/// </remarks>
internal sealed class ForgetTheSessionOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly IEditorSessionStore<RenromexSession> _sessions;

    /// <summary>
    /// Initializes a new instance of the <see cref="ForgetTheSessionOfARemovedCollection"/> class.
    /// </summary>
    /// <param name="sessions">The recorded open editors.</param>
    public ForgetTheSessionOfARemovedCollection(IEditorSessionStore<RenromexSession> sessions)
    {
        ArgumentNullException.ThrowIfNull(sessions);
        _sessions = sessions;
    }

    /// <inheritdoc />
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        return ForgetAsync(_sessions, domainEvent.Id.Value, cancellationToken);
    }

    /// <summary>
    /// Takes away the session of a collection.
    /// </summary>
    /// <param name="sessions">The recorded open editors.</param>
    /// <param name="collection">The identifier of the collection whose session is to be taken away.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    internal static async Task ForgetAsync(IEditorSessionStore<RenromexSession> sessions,
                                           Guid collection,
                                           CancellationToken cancellationToken)
    {
        // The scope is derived from the collection identifier, so only the session entries of that
        // one collection are taken out.
        var scope = RenromexSession.ScopeOf(collection);

        try
        {
            // The store is updated through a function of the kept sessions, so other collections'
            // sessions stay as they were; the returned result is not needed.
            _ = await sessions.UpdateAsync(kept => kept.Without(scope), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // If the recorded sessions cannot be taken away, then nothing has been lost that would not go with the next one.
        }
    }
}
