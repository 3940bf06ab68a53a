using System.Collections.Generic;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Sending;

/// <summary>
/// Everything a request can be sent with, before any of it has been named or asked for: the global set, then
/// the collection and, when told, the folder's or the request's own set over it, along with the dynamic
/// variables.
/// </summary>
/// <param name="CollectionId">The open collection; <see langword="null"/> for a request not stored in one.</param>
public sealed record GetVariablesInScope(Guid? CollectionId) : IQuery<VariablesInScope>
{
    /// <summary>The open request — its own set ends the scope; <see langword="null"/> for none.</summary>
    public Guid? RequestId { get; init; }

    /// <summary>The open folder, used when no request is given; <see langword="null"/> for a collection's own.</summary>
    public Guid? FolderId { get; init; }
}

/// <summary>
/// Reads the global set and the collection's content and answers the variables in scope over them.
/// </summary>
internal sealed class GetVariablesInScopeHandler : IQueryHandler<GetVariablesInScope, VariablesInScope>
{
    /// <summary>
    /// The dynamic variables, projected once: they exist whether or not a request uses them and depend on
    /// neither the store nor the scope.
    /// </summary>
    private static IReadOnlyList<ScopedDynamicVariable> Catalogue { get; }

    /// <summary>
    /// Built once per process and shared by every answer; the list does not change between queries.
    /// </summary>
    static GetVariablesInScopeHandler() =>
        Catalogue =
        [
            ..DynamicVariables.All.Select(variable => new ScopedDynamicVariable
            {
                Name = variable.Name,
                DescriptionKey = variable.DescriptionKey
            })
        ];

    private readonly SavedProjectSecrets _secrets;
    private readonly ICollectionContentRepository _contents;
    private readonly IGlobalVariablesRepository _globals;
    private readonly ISecretStore _store;

    /// <summary>Prepares the handler over the repositories it may read.</summary>
    public GetVariablesInScopeHandler(
        SavedProjectSecrets secrets,
        ICollectionContentRepository contents,
        IGlobalVariablesRepository globals,
        ISecretStore store)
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

    /// <inheritdoc />
    public async Task<VariablesInScope> HandleAsync(GetVariablesInScope query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Globals are read even without a collection, since they are in scope for every request.
        var globals = (await _globals.ReadAsync(cancellationToken).ConfigureAwait(false)).Globals;

        // The globals, then the collection, then the folder or the request.
        var variables = EnvironmentVariables.None();

        // Without a collection the scope is the globals alone, and any RequestId or FolderId is
        // ignored.
        if (query.CollectionId is { } id)
        {
            var tree = (await _contents.ReadAsync(new SavedProjectId(id), cancellationToken).ConfigureAwait(false)).Content;

            // A request takes precedence: when RequestId is set, FolderId is not used.
            variables = query.RequestId is { } request
                ? EnvironmentVariables.Of(_secrets, tree, request)
                : EnvironmentVariables.Within(_secrets, tree, query.FolderId is { } folder ? new FolderId(folder) : null);
        }

        // The globals are layered beneath the collection's sets here, giving the order globals,
        // collection, then folder or request.
        return new()
        {
            Variables = variables.Over(globals, _store).InScope(),
            Dynamics = Catalogue
        };
    }
}
