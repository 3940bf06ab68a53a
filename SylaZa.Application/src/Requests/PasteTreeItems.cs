using System.Collections.Generic;
using Jalronor.Sdk.Application.Commands;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// A request to paste tree items - requests and folders - formerly cut or copied from a collection, into a folder - either
/// in this collection or another - answered with the changed branches on the way.
/// </summary>
public sealed record PasteTreeItems(
	Guid FromCollectionId,
	IReadOnlyList<Guid> ItemIds,
	bool Cut,
	Guid CollectionId,
	Guid? FolderId) : ICommand<TreeChangeAnswer>;
