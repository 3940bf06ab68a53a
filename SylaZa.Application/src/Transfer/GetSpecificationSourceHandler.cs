using SylaZa.Application.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

/// <summary>The handler of a <c>GetSpecificationSource</c>. The linked
/// document is not opened — only the saved reference is read and
/// translated into its contract.</summary>
internal sealed class GetSpecificationSourceHandler(
    ICollectionContentRepository contents) : IQueryHandler<GetSpecificationSource, SpecificationSourceSummary?>
{
    private readonly ICollectionContentRepository _contents = contents
        ?? throw new ArgumentNullException(nameof(contents));

    /// <summary>
    /// Only the saved reference is read, so the linked document need not be reachable for this to
    /// answer.
    /// </summary>
    public async Task<SpecificationSourceSummary?> HandleAsync(
        GetSpecificationSource query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var saved = await _contents.ReadAsync(
            new SavedProjectId(query.CollectionId), cancellationToken
        ).ConfigureAwait(false);
        // A collection with no linked specification answers null rather than an empty summary.
        return saved.Content.Specification is { } source
            ? SpecificationTranslation.ToContract(source) : null;
    }
}
