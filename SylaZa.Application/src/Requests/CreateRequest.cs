using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain.Identifiers;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Makes a request inside a saved collection's content.</summary>
/// <param name="CollectionId">The identifier of the saved collection.</param>
/// <param name="FolderId">The identifier of the folder to make the request in, <see langword="null">for the top level</see>.</param>
/// <param name="Name">The request's name, stripped on both sides.</param>
public sealed record CreateRequest(Guid CollectionId, Guid? FolderId, string Name) : ICommand<TreeChangeAnswer>;

internal sealed class CreateRequestHandler(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents) : ICommandHandler<CreateRequest, TreeChangeAnswer>
{
    private readonly ContentChange _change = new(collections, contents);

    public Task<TreeChangeAnswer> HandleAsync(CreateRequest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The identifier is made up front and reported as created when the request is saved. A
        // refused change leaves it unused.
        var id = Identifier.New<RequestId>();
        // A null FolderId passes no folder, which places the request at the top level.
        return _change.MakeAsync(command.CollectionId, content =>
            content.CreateRequest(id, command.Name, command.FolderId is { } folder ? new FolderId(folder) : null), id.Value, cancellationToken);
    }
}
