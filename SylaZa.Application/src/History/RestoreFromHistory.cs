using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.History;

/// <summary>
/// Restores a sent request into the collection's tree, optionally under a folder.
/// </summary>
/// <param name="CollectionId">The receiving collection.</param>
/// <param name="EntryId">The history id of the sent request.</param>
/// <param name="FolderId">The destination folder, or <c>null</c> for the collection root.</param>
public sealed record RestoreFromHistory(
    Guid CollectionId,
    Guid EntryId,
    Guid? FolderId) : ICommand<TreeChangeAnswer>;
