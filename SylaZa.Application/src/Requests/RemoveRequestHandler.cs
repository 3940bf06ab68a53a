/*
 * Removes a request from a saved collection's content through a ContentChange, then deletes what
 * is stored outside that content for it: its auth secret, its token secret when the request used
 * OAuth2, and its GraphQL schema and kept response. The request's auth kind is read inside the
 * change delegate and used later in the callback passed as afterSaving, so that callback depends
 * on the delegate having run first.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Application.GraphQl;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Removes a request from the renromex collection, and the password the collection keeps for it.</summary>
internal sealed class RemoveRequestHandler : ICommandHandler<RemoveRequest, TreeChangeAnswer>
{
    private readonly ContentChange _change;
    private readonly SavedProjectSecrets _secrets;
    private readonly GraphQlSchemas _schemas;
    private readonly KeptResponses _responses;

    public RemoveRequestHandler(
        ISavedProjectsStore<CollectionDetails> collections,
        ICollectionContentRepository contents,
        SavedProjectSecrets secrets,
        GraphQlSchemas schemas,
        KeptResponses responses)
    {
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(schemas);
        ArgumentNullException.ThrowIfNull(responses);
        _change = new ContentChange(collections, contents);
        _secrets = secrets;
        _schemas = schemas;
        _responses = responses;
    }

    public Task<TreeChangeAnswer> HandleAsync(RemoveRequest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var collection = new SavedProjectId(command.CollectionId);
        // The auth secret's name is worked out up front, so the callback deletes it whatever auth
        // kind the request had, and even when no request with that id was found.
        var name = CollectionDetails.AuthSecretOf(new RequestId(command.RequestId));
        var withToken = false;
        return _change.MakeAsync(
            command.CollectionId,
            change: content =>
            {
                // The kind is read from the content as it stands before RemoveRequest is applied;
                // an id with no match leaves withToken false, so no token secret is deleted.
                var request = content.Requests.FirstOrDefault(request => request.Id.Value == command.RequestId);
                withToken = request != null && request.Auth.Kind == RequestAuthKind.OAuth2;
                return content.RemoveRequest(new RequestId(command.RequestId));
            },
            created: null,
            beforeSaving: null,
            afterSaving: async cancelling =>
            {
                await SecretAccess.DeleteAsync(_secrets, collection, name, cancelling).ConfigureAwait(false);
                if (withToken)
                {
                    // Only OAuth2 requests also lose this token secret.
                    await SecretAccess.DeleteAsync(_secrets, collection, CollectionDetails.AuthTokenSecretOf(new RequestId(command.RequestId)), cancelling).ConfigureAwait(false);
                }

                await _schemas.ForgetAsync(collection, new RequestId(command.RequestId), cancelling).ConfigureAwait(false);
                await _responses.ForgetAsync(collection, new RequestId(command.RequestId), cancelling).ConfigureAwait(false);
            },
            cancellationToken: cancellationToken);
    }
}
