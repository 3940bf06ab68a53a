using System.Text;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Responses;

/// <summary>The preview's document, read off the stored bodies. A body not kept gets a document
/// marked as not kept and no content.</summary>
internal sealed class GetHtmlPreviewDocumentHandler
    : IQueryHandler<GetHtmlPreviewDocument, HtmlPreviewDocument>
{
    private ResponseBodies bodies;

    public GetHtmlPreviewDocumentHandler(ResponseBodies bodies)
    {
        this.bodies = bodies;
    }

    public Task<HtmlPreviewDocument> HandleAsync(
        GetHtmlPreviewDocument query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        cancellationToken.ThrowIfCancellationRequested();
        // The body is read from offset zero; a missing page and one marked not kept both give a
        // document with no content.
        var page = this.bodies.Read(query.BodyId, 0, true);
        HtmlPreviewDocument document = page is null || !page.Kept
            ? new HtmlPreviewDocument { Kept = false }
            : new HtmlPreviewDocument { Kept = true, Content = Encoding.UTF8.GetBytes(HtmlPreview.Of(page.Text ?? string.Empty)) };
        return Task.FromResult(document);
    }
}
