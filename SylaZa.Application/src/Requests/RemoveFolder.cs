using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.Requests;

/// <summary>
///     Asks for a folder, and everything it holds, to be removed from their
///     collection.
/// </summary>
/// <param name="CollectionId">The collection the folder is in.</param>
/// <param name="FolderId">The folder to remove.</param>
public sealed record RemoveFolder(Guid CollectionId, Guid FolderId)
	: ICommand<TreeChangeAnswer>;
