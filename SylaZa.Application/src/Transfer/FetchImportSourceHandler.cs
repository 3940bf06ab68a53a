using System.Net.Http.Headers;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Transfer;

/// <summary>The handler of a <c>FetchImportSource</c>: downloads a single
/// address and recognises it as a collection by
/// <c>CollectionRecognition</c>. A failed download comes back as the shared
/// <c>DocumentDownload</c> refusal. A page is refused even when it carries a
/// machine-readable link between its content — the OpenAPI-in-a-page case
/// dies in the recognition of the page itself.</summary>
internal sealed class FetchImportSourceHandler(
    IHttpSender sender, IEnumerable<ICollectionFileReader> collections,
    IEnvironmentFileReader environments) : IQueryHandler<FetchImportSource, ImportSourceReading>
{
    private readonly IHttpSender _sender = sender
        ?? throw new ArgumentNullException(nameof(sender));
    /// <summary>
    /// The readers are copied into a list once, so the injected sequence is enumerated only here
    /// and each recognition tries them in the same order.
    /// </summary>
    private readonly IReadOnlyList<ICollectionFileReader> _collections
        = collections?.ToList() ?? throw new ArgumentNullException(nameof(collections));
    private readonly IEnvironmentFileReader _environments = environments
        ?? throw new ArgumentNullException(nameof(environments));

    public async Task<ImportSourceReading> HandleAsync(
        FetchImportSource query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The credentials travel with both the main download and every referenced document, so a
        // missing set is rejected before anything is fetched.
        ArgumentNullException.ThrowIfNull(query.Auth);
        // A typed address that does not parse is refused rather than thrown, so the caller can
        // show the reason.
        if (!RequestAddress.TryParse(query.Address, out var address, out var parseError))
            return Refused(ImportSourceRefusalReason.AddressRefused);
        var request = DocumentDownload.Request(address, query.Auth);
        // A null request means the address's scheme cannot be downloaded, which is reported apart
        // from a malformed address.
        if (request is null) return Refused(ImportSourceRefusalReason.RefusedUnsupportedScheme);
        // The download is bounded to 20 MiB and 20 seconds.
        var download = await new DocumentDownload(_sender).GetAsync(
            request, FetchImportSource.MaximumBytes, 20,
            cancellationToken).ConfigureAwait(false);
        // Without content the download's own refusal is passed through unchanged.
        if (download.Content is not { } content)
            return new ImportSourceReading { Refusal = download.Refusal };
        // Referenced documents are resolved relative to the downloaded address, with the same
        // credentials, and are given the size of the main document.
        var documents = ReferencedDocuments.OfAnAddress(
            address, query.Auth, content.Length, _sender);
        return await ReadAsync(content, download.ContentType, SourceOf(address),
                documents, cancellationToken).ConfigureAwait(false);
    }

    // The reading half, once the bytes sit in the caller's hand.
    // A page is refused before any reader is asked.
    private async Task<ImportSourceReading> ReadAsync(
        ReadOnlyMemory<byte> content, string? contentType, string source,
        ReferencedDocuments documents, CancellationToken cancellationToken)
    {
        // Only a parsable media type can mark a page; a missing or malformed content type falls
        // through to recognition.
        if (IsAPage(contentType))
            return Refused(ImportSourceRefusalReason.NotACollection);
        var reading = await CollectionRecognition.OfAsync(
            content, documents, _collections, _environments, cancellationToken
        ).ConfigureAwait(false);
        // Null means no reader recognised the bytes at all.
        if (reading is null)
            return Refused(ImportSourceRefusalReason.NotACollection);
        // A recognised but unread collection is refused as too large or as an environment when the
        // outcome says so (mapped by name); any other outcome reads as unrecognised.
        if (reading.Collection is not { } imported)
            return Refused(reading.Outcome switch
            {
                CollectionReadingOutcome.TooLarge => ImportSourceRefusalReason.TooLarge,
                CollectionReadingOutcome.AnEnvironment => ImportSourceRefusalReason.AnEnvironment,
                _ => ImportSourceRefusalReason.NotACollection
            });
        // The address is the source of the imported collection and of each of
        // its workspaces, and the hash is of exactly the bytes this downloaded;
        // both overwrite whatever the reader put into either.
        var withOrigin = imported with
        {
            Source = source, DocumentHash = DocumentHashes.Of(content),
            Workspaces = imported.Workspaces.Select(
                workspace => workspace with { Source = source })
                .ToList().AsReadOnly(),
        };
        return new ImportSourceReading { Collection = withOrigin };
    }

    private static bool IsAPage(string? contentType)
    {
        // Parameters such as a charset are ignored, so "text/html; charset=utf-8" still counts as
        // a page.
        if (!MediaTypeHeaderValue.TryParse(contentType, out var media)) return false;
        return media.MediaType is "text/html" or "application/xhtml+xml";
    }

    // The URL a project names as its source: exactly what was reached. A
    // <c>UriBuilder</c> strips any <c>user:pass@</c> the address carried, so
    // an authenticated address is never stored as a secret in the project.
    private static string SourceOf(RequestAddress address) =>
        new UriBuilder(address.Value) { UserName = string.Empty, Password = string.Empty }
            .Uri.AbsoluteUri;

    private static ImportSourceReading Refused(ImportSourceRefusalReason reason) =>
        new() { Refusal = new ImportSourceRefusal { Reason = reason } };
}
