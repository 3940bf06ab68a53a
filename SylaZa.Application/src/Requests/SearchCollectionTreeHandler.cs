using System.Globalization;

namespace SylaZa.Application.Requests;

/// <summary>
/// Performs <see cref="SearchCollectionTree"/>: reads the collection's content and
/// asks its tree which rows match.
/// </summary>
internal sealed class SearchCollectionTreeHandler(ICollectionContentRepository contents)
    : Jalronor.Sdk.Application.Handlers.IQueryHandler<SearchCollectionTree, SylaZa.Contracts.Requests.TreeSearch>
{
    private readonly ICollectionContentRepository _contents = contents ?? throw new ArgumentNullException(nameof(contents));

    /// <inheritdoc />
    public async Task<SylaZa.Contracts.Requests.TreeSearch> HandleAsync(
        SearchCollectionTree query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // Text is required because it is trimmed below.
        ArgumentNullException.ThrowIfNull(query.Text);

        // Only Content is searched here; MovedAside is not looked at.
        var read =
            await _contents.ReadAsync(new Jalronor.Sdk.Desktop.Projects.SavedProjectId(query.CollectionId), cancellationToken).ConfigureAwait(false);

        // Matched over the rows exactly as the tree draws them.
        return new TreeLayout(read.Content).Search(query.Text.Trim(), query.Label, CultureInfo.CurrentCulture, cancellationToken);
    }
}
