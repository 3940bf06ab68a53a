using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Runs;

/// <summary>Reads only the head of a data file so the panel can show the first rows without loading the whole file.</summary>
public sealed record PreviewIterationData(string Path) : IQuery<IterationDataPreview>;

/// <summary>
/// The row limit is fixed here and is not taken from the query.
/// </summary>
internal sealed class PreviewIterationDataHandler(IterationDataReader reader)
    : IQueryHandler<PreviewIterationData, IterationDataPreview>
{
    private readonly IterationDataReader _reader = reader
        ?? throw new ArgumentNullException(nameof(reader));

    public Task<IterationDataPreview> HandleAsync(
        PreviewIterationData query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // A blank path is rejected before the reader is reached, so whitespace never opens a file.
        ArgumentException.ThrowIfNullOrWhiteSpace(query.Path);

        // Five rows at most are previewed; a file with fewer rows returns what it has.
        return _reader.PreviewAsync(query.Path, RunLimits.PreviewDataRows, cancellationToken);
    }
}
