using SylaZa.Application.History;
using SylaZa.Domain.History;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Responses;

/// <summary>What can said of a body that can be exported as a file — named for the address when it names one, for the content type and the disposition.</summary>
public sealed record ResponseBodyFile
{
    /// <summary>The file name the export suggests.</summary>
    public required string Name { get; init; }

    /// <summary>Writes the body into the stream the surface saved it into.</summary>
    public required Func<Stream, CancellationToken, Task> Write { get; init; }
}

/// <summary>A page of a kept body, the one a pinned tab cannot keep in memory.</summary>
public sealed record ResponseBodyPage
{
    /// <summary>Whether the body is kept at all.</summary>
    public required bool Kept { get; init; }

    /// <summary>The page as text, decoded from the bytes the body holds; <c>null</c> when it could not be.</summary>
    public string? Text { get; init; }

    /// <summary>True once the bytes run out, whatever the limit this page asked for.</summary>
    public bool Last { get; init; }
}

/// <summary>Saves a kept body as a file, the last one of the request or one out of its history.</summary>
/// <param name="CollectionId">The collection the request belongs to.</param>
/// <param name="RequestId">The request.</param>
/// <param name="ResponseId">The last response, or the history entry when the body is read out of the history.</param>
public sealed record SaveResponseBody(Guid CollectionId, Guid RequestId, Guid ResponseId) : IQuery<ResponseBodyFile?>
{
    /// <summary>The entry out of that request's history rather than its last response.</summary>
    public bool FromHistory { get; init; }

    /// <summary>The name the body goes under when it names none.</summary>
    public required string Unnamed { get; init; }
}

/// <summary>Writes a kept body as a file, to whatever stream the caller opens.</summary>
internal sealed class SaveResponseBodyHandler : IQueryHandler<SaveResponseBody, ResponseBodyFile?>
{
    private const string ContentDisposition = "Content-Disposition";

    private const string ContentType = "Content-Type";

    private readonly KeptResponses _responses;

    private readonly IDispatcher _dispatcher;

    public SaveResponseBodyHandler(KeptResponses responses, IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(responses);
        ArgumentNullException.ThrowIfNull(dispatcher);

        _responses = responses;
        _dispatcher = dispatcher;
    }

    public async Task<ResponseBodyFile?> HandleAsync(SaveResponseBody query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentException.ThrowIfNullOrWhiteSpace(query.Unnamed);

        return query.FromHistory
            ? await OfTheHistoryAsync(query, cancellationToken).ConfigureAwait(false)
            : await OfTheLastAsync(query, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The file a body goes under, the disposition's name first, then the address's last segment.</summary>
    internal static string NameOf(KeptResponse response, string unnamed)
    {
        // The disposition wins over the address: it is the name the server meant this body to have.
        string? named = SuggestedFileName.FromContentDisposition(HeaderOf(response, ContentDisposition))
            ?? LastSegmentOf(response.Address)
            ?? unnamed;

        // The content type gives the name its extension when the chosen name lacks one fitting it;
        // a kept content type is preferred over the raw header.
        return SuggestedFileName.From(named, response.ContentType ?? HeaderOf(response, ContentType));
    }

    private async Task<ResponseBodyFile?> OfTheLastAsync(SaveResponseBody query, CancellationToken ct)
    {
        SavedProjectId collection = new(query.CollectionId);
        RequestId request = new(query.RequestId);

        // A response replaced in the meantime takes its body with it; nothing is saved then.
        KeptResponse? response = await _responses.ReadAsync(collection, request, ct).ConfigureAwait(false);

        // An id mismatch means the request has been sent again since the caller saw this response,
        // so the body on disk belongs to another response. An empty body yields no file rather
        // than an empty one.
        if (response is null || response.Id != query.ResponseId || response.Body.IsEmpty)
        {
            return null;
        }

        return new ResponseBodyFile
        {
            Name = NameOf(response, query.Unnamed),

            // The body is read inside the write, straight into the stream the surface opened.
            Write = async (Stream destination, CancellationToken token) =>
            {
                // The body is opened only when the surface writes, which may be after the response
                // has been replaced; a missing body then fails the write instead of writing
                // nothing.
                Stream body = await _responses.ReadBodyAsync(collection, request, token).ConfigureAwait(false)
                    ?? throw new FileNotFoundException("The response is no longer kept on the machine.");

                // The body stream is disposed even when the copy fails or is cancelled.
                await using (body.ConfigureAwait(false))
                {
                    await body.CopyToAsync(destination, token).ConfigureAwait(false);
                }
            },
        };
    }

    private async Task<ResponseBodyFile?> OfTheHistoryAsync(SaveResponseBody query, CancellationToken ct)
    {
        string scope = RenromexHistory.ScopeOf(query.CollectionId);

        HistoryEntry<SentRequest>? entry = await _dispatcher
            .QueryAsync(new GetHistoryEntry<SentRequest>(scope, query.ResponseId), ct)
            .ConfigureAwait(false);

        // A history entry without a response, or whose body was never attached, has nothing to
        // save.
        if (entry?.Item is not { Response: { } response } || !entry.HasAttachment)
        {
            return null;
        }

        // Attachment zero of the "sends" kind holds the body; it comes back as the whole byte
        // array, so the write below needs no further read.
        byte[]? body = (byte[]?)await _dispatcher
            .QueryAsync(new GetHistoryAttachment("sends", scope, entry.Id, 0), ct)
            .ConfigureAwait(false);

        // A missing or zero-length attachment is treated like no body at all.
        if (body is not { Length: > 0 })
        {
            return null;
        }

        return new ResponseBodyFile
        {
            Name = NameOf(response, query.Unnamed),
            Write = (Stream destination, CancellationToken token) => destination.WriteAsync(body, token).AsTask(),
        };
    }

    /// <summary>
    /// Header names compare case-insensitively, as HTTP defines them; when a header repeats, the
    /// first one wins.
    /// </summary>
    private static string? HeaderOf(KeptResponse response, string name) =>
        response.Headers.FirstOrDefault(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

    private static string? LastSegmentOf(string address)
    {
        // Relative or malformed addresses give no name, so the caller falls back to the unnamed
        // name.
        if (!Uri.TryCreate(address, UriKind.Absolute, out Uri? uri))
        {
            return null;
        }

        string? segment = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        // Escapes are undone so "my%20file.txt" is saved as "my file.txt".
        string? named = segment is null ? null : Uri.UnescapeDataString(segment);

        // A segment that decodes to only whitespace is as good as none.
        return string.IsNullOrWhiteSpace(named) ? null : named;
    }
}
