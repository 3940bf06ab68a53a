/*
 * Finds, for each listed request and folder of one collection, the variables visible there,
 * together with the same set of dynamic variables. The global environment and the collection
 * content are each read once, and every scope is built from those two snapshots. The scopes are
 * then set over the globals with the secret store and reduced to what is in scope.
 */
namespace SylaZa.Application.Sending;

using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;

internal sealed class GetVariablesInScopesHandler : IQueryHandler<GetVariablesInScopes, VariablesInScopes>
{
    private readonly SavedProjectSecrets _secrets;
    private readonly ICollectionContentRepository _contents;
    private readonly IGlobalVariablesRepository _globals;
    private readonly ISecretStore _store;

    public GetVariablesInScopesHandler(
        SavedProjectSecrets secrets,
        ICollectionContentRepository contents,
        IGlobalVariablesRepository globals,
        ISecretStore store
    )
    {
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(globals);
        ArgumentNullException.ThrowIfNull(store);
        _secrets = secrets;
        _contents = contents;
        _globals = globals;
        _store = store;
    }

    public async Task<VariablesInScopes> HandleAsync(
        GetVariablesInScopes query,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(query);
        // When both lists are empty, the method returns an empty answer before reading either
        // repository.
        if (query.Requests.Count == 0 && query.Folders.Count == 0)
        {
            return new() { OfRequests = [], OfFolders = [] };
        }
        // The globals are read before the collection content. Both reads run only once, however
        // many requests or folders are asked for.
        var environment = (await _globals.ReadAsync(cancellationToken).ConfigureAwait(false)).Globals;
        var content = (
            await _contents.ReadAsync(new(query.CollectionId), cancellationToken).ConfigureAwait(false)
        ).Content;
        // The dynamic variables are turned into an array once, and that single array is shared by
        // every entry in both result lists.
        var dynamics = DynamicVariables
            .All.Select(variable => new ScopedDynamicVariable
            {
                Name = variable.Name,
                DescriptionKey = variable.DescriptionKey,
            })
            .ToArray();
        // Each result list keeps the order of its input, and a duplicate id gives a duplicate
        // entry. A null folder id is passed on as null rather than wrapped in a FolderId.
        return new()
        {
            OfRequests =
            [
                .. query.Requests.Select(request => new VariablesInScope
                {
                    Variables = EnvironmentVariables
                        .Of(_secrets, content, request)
                        .Over(environment, _store)
                        .InScope(),
                    Dynamics = dynamics,
                }),
            ],
            OfFolders =
            [
                .. query.Folders.Select(folder => new VariablesInScope
                {
                    Variables = EnvironmentVariables
                        .Within(
                            _secrets,
                            content,
                            folder is { } id ? new FolderId(id) : null
                        )
                        .Over(environment, _store)
                        .InScope(),
                    Dynamics = dynamics,
                }),
            ],
        };
    }
}
