using SylaZa.Contracts.Scripts;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Responses;

/// <summary>Writes the document a visualization is drawn on.</summary>
/// <param name="Visualization">The template to expand into the document.</param>
/// <param name="ErrorWords">The words the document shows for an error.</param>
public sealed record GetVisualizationDocument(ScriptVisualization Visualization, string ErrorWords) : IQuery<byte[]>;

/// <summary>Answers a request for the document a visualization is drawn on.</summary>
internal sealed class GetVisualizationDocumentHandler : IQueryHandler<GetVisualizationDocument, byte[]>
{
    /// <inheritdoc />
    public Task<byte[]> HandleAsync(GetVisualizationDocument query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        cancellationToken.ThrowIfCancellationRequested();
        // The document is returned as UTF-8 bytes.
        return Task.FromResult(System.Text.Encoding.UTF8.GetBytes(VisualizerFrame.Of(query.Visualization, query.ErrorWords)));
    }
}
