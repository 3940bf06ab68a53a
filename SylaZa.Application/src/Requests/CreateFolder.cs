using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain.Identifiers;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Makes a folder inside a saved collection's content.</summary>
/// <param name="CollectionId">The identifier of the saved collection.</param>
/// <param name="ParentId">The identifier of the folder to make the folder in, <see langword="null">for the top level</see>.</param>
/// <param name="Name">The folder's name, stripped on both sides.</param>
public sealed record CreateFolder(Guid CollectionId, Guid? ParentId, string Name) : ICommand<TreeChangeAnswer>;

internal sealed class CreateFolderHandler(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents) : ICommandHandler<CreateFolder, TreeChangeAnswer>
{
    private readonly ContentChange _change = new(collections, contents);

    public Task<TreeChangeAnswer> HandleAsync(CreateFolder command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The identifier is made before the change so it can be reported as created. If the change
        // is refused, it is never used.
        var id = Identifier.New<FolderId>();
        // A null ParentId passes no folder, which makes the folder at the top level.
        return _change.MakeAsync(command.CollectionId, content =>
            content.CreateFolder(id, command.Name, command.ParentId is { } parent ? new FolderId(parent) : null), id.Value, cancellationToken);
    }
}
