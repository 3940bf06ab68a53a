using System.Collections.Immutable;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// A request for the tree branch to show in a collection's navigation tree, for a folder or the collection's top level.
/// </summary>
public sealed record GetTreeBranch(Guid CollectionId, Guid? FolderId) : IQuery<TreeBranch>
{
	/// <summary>
	/// The folders to show expanded; empty by default.
	/// </summary>
	public IReadOnlySet<Guid> Expanded { get; init; } = ImmutableHashSet<Guid>.Empty;

	/// <summary>
	/// Whether to show the container whole; false by default.
	/// </summary>
	public bool Whole { get; init; }
}

/// <summary>
/// A tree-branch request.
/// </summary>
internal sealed class GetTreeBranchHandler(ICollectionContentRepository contents) : IQueryHandler<GetTreeBranch, TreeBranch>
{
	private readonly ICollectionContentRepository _contents = contents ?? throw new ArgumentNullException(nameof(contents));

	/// <inheritdoc/>
	public async Task<TreeBranch> HandleAsync(GetTreeBranch query, CancellationToken cancellationToken)
	{
		// Expanded is checked too because an init accessor can set it to null, and the layout
		// reads it.
		ArgumentNullException.ThrowIfNull(query);
		ArgumentNullException.ThrowIfNull(query.Expanded);

		StoredContent reading = await _contents.ReadAsync(new SavedProjectId(query.CollectionId), cancellationToken).ConfigureAwait(false);
		// The branch is built from the collection content as stored now, so it reflects the last
		// saved change.
		TreeLayout layout = new(reading.Content);
		return new TreeBranch
		{
			Folder = query.FolderId,
			Items = layout.Holds(query.FolderId) ? layout.Items(query.FolderId, query.Expanded, query.Whole) : [],
		};
	}
}
