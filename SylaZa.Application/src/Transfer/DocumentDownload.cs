using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Application.Transfer;

// Downloads one document from an address the user typed through the same
// `IHttpSender` as a call. Redirects are followed up to a fixed count; one
// that leaves the original scheme and authority keeps only the Accept header.
internal sealed class DocumentDownload(IHttpSender sender)
{
    private const int MaximumRedirects = 10;
    private const string Accepted = "application/json, application/yaml;q=0.9, */*;q=0.8";

    private readonly IHttpSender _sender = sender;

    // The request a download really makes: GET, the typed address with any
    // query API key added, the Accept header, and the authorization the
    // collection defines. Null when a credential cannot be carried — an
    // invalid basic user or an invalid header key name.
    public static OutgoingRequest? Request(RequestAddress address, AuthDraft auth)
    {
        IReadOnlyList<HttpHeader> headers = [new("Accept", Accepted)];

        switch (auth.Type)
        {
            case AuthType.Bearer:
                headers = Authorization.Over(
                    headers,
                    Authorization.Of(RequestAuthKind.Bearer, string.Empty, auth.Token));
                break;
            case AuthType.Basic:
                if (!RequestAuth.IsValidUser(auth.User))
                    return null;
                headers = Authorization.Over(
                    headers,
                    Authorization.Of(
                        RequestAuthKind.Basic,
                        auth.User,
                        auth.Password));
                break;
            case AuthType.ApiKey:
                // An empty key name sends no key at all rather than refusing the download.
                if (auth.KeyName.Length > 0)
                {
                    if (auth.KeyLocation is ApiKeyLocation.Query)
                    {
                        // A query key travels in the address itself, so a cross-authority redirect
                        // carries it only if the Location repeats it.
                        address = address.WithQueryParameter(auth.KeyName, auth.KeyValue);
                    }
                    else
                    {
                        if (!RequestAuth.IsValidKeyName(auth.KeyName, ApiKeyPlacement.Header))
                            return null;
                        headers = ApiKey.Over(
                            headers,
                            new HttpHeader(auth.KeyName, auth.KeyValue));
                    }
                }
                break;
        }

        return new OutgoingRequest
        {
            Method = HttpMethod.Get,
            Address = address,
            Headers = headers,
        };
    }

    // Redirects are followed one hop at a time through the sender, so each hop
    // is delivered, cancelled and capped on its own. Headers survive a
    // redirect to the same scheme, host and port; any other redirect keeps
    // only the Accept header.
    public async Task<DownloadedDocument> GetAsync(
        OutgoingRequest request,
        long maximumBytes,
        int limitMegabytes,
        CancellationToken cancellationToken)
    {
        // One linked source spans every hop, so CappedDocument can cancel the whole download once
        // the cap is passed while the caller's token still cancels it too.
        using var download = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var redirects = 0;
        while (true)
        {
            SendOutcome attempt;
            // A fresh buffer per hop, so a redirect body is never mixed into the final document's
            // bytes.
            using var document = new CappedDocument(maximumBytes, download);
            attempt = await _sender
                .SendAsync(request, new SendTransfer { Body = document }, download.Token)
                .ConfigureAwait(false);

            // Checked before the missing-response case, since a cap cancellation can leave no
            // response; the declared size also refuses a reply whose body was not read in full.
            if (document.TooLarge || attempt.Response?.Size > maximumBytes)
                return Refused(new ImportSourceRefusal
                {
                    Reason = ImportSourceRefusalReason.TooLarge,
                    LimitMegabytes = limitMegabytes,
                });

            var response = attempt.Response;
            if (response is null)
            {
                return Refused(new ImportSourceRefusal
                {
                    Reason = ImportSourceRefusalReason.Failed,
                    Failure = FailureTranslation.ToContract(
                        attempt.Failure ?? SendFailure.Other(string.Empty)),
                });
            }

            // After ten hops, or when Location is absent or unusable, the 3xx falls through and is
            // refused as an HTTP status.
            if (response.StatusCode is >= 300 and < 400 && redirects < MaximumRedirects
                && Redirected(request, response) is { } next)
            {
                request = next;
                redirects++;
                continue;
            }

            // Only 2xx and lower reach the document; any 3xx left here is refused as a redirect
            // that was not followed.
            if (response.StatusCode >= 300)
                return Refused(new ImportSourceRefusal
                {
                    Reason = ImportSourceRefusalReason.Status,
                    StatusCode = response.StatusCode,
                    ReasonPhrase = response.ReasonPhrase,
                });

            return new DownloadedDocument
            {
                Content = document.Content.ToArray(),
                ContentType = response.ContentType,
            };
        }
    }

    // A same-authority redirect keeps what the first request sent; a cross
    // authority one keeps only the method and the Accept header.
    private static OutgoingRequest? Redirected(OutgoingRequest request, ReceivedResponse response)
    {
        var location = response.Headers
            .FirstOrDefault(header => string.Equals(
                header.Name, "Location", StringComparison.OrdinalIgnoreCase));
        // A relative Location resolves against the current hop's address, not the first one, so
        // chained relative redirects compose.
        if (location is null
            || !Uri.TryCreate(request.Address.Value, location.Value, out var target)
            || !RequestAddress.TryParse(target.AbsoluteUri, out var address, out _))
        {
            return null;
        }

        // Scheme, host and port are compared case-insensitively, so http to https or a port change
        // counts as another authority.
        var same = Uri.Compare(
            request.Address.Value,
            address.Value,
            UriComponents.SchemeAndServer,
            UriFormat.Unescaped,
            StringComparison.OrdinalIgnoreCase) == 0;
        return request with
        {
            Address = address,
            Headers = same
                ? request.Headers
                : request.Headers.Where(header => string.Equals(
                    header.Name, "Accept", StringComparison.OrdinalIgnoreCase)).ToArray(),
        };
    }

    /// <summary>
    /// A refusal has no Content, which is how callers tell it from a document.
    /// </summary>
    private static DownloadedDocument Refused(ImportSourceRefusal refusal) => new()
    {
        Refusal = refusal,
    };
}

// What the downloaded bytes were, after the exchange. A document error
// response never carries a spec.
internal sealed record DownloadedDocument
{
    public byte[]? Content { get; init; }

    public string? ContentType { get; init; }

    public ImportSourceRefusal? Refusal { get; init; }
}
