/*
 * Sends HTTP requests for a script in one of two ways. SendAsync reads a JSON description the
 * script wrote and fills in its `{{name}}` placeholders. It checks each part through a
 * ScriptRequest, builds an OutgoingRequest, and sends it with the collection's cookie jar.
 * RunAsync finds a saved request of the collection by id or by folder path and hands its id to the
 * chain. Both return a ScriptSent whose line records the request as sent and any response, with
 * bodies cut for display; the failure helpers turn a send failure into text.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SylaZa.Application.Cookies;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Cookies;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Scripts;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Scripts;

// A script's sending: a request the script wrote itself as JSON, or a saved
// request of the collection named by its id or its path.
internal sealed partial class ScriptSending(
    IHttpSender sender,
    CookieJars cookies,
    ICollectionContentRepository contents,
    Guid? collection,
    ScriptChain chain)
{
    // `variable` resolves the name inside a `{{name}}`; an unresolved one is kept as written.
    public async Task<ScriptSent> SendAsync(string written, Func<string, string> variable, CancellationToken cancellationToken)
    {
        // A placeholder whose resolver returns null is left as its whole match. For example, `{{
        // host }}/x` asks for `host` and, if that gives `api`, becomes `api/x`.
        string Resolve(string text) => VariableName().Replace(text, found => variable(found.Groups[1].Value.Trim()) ?? found.Value);
        // Placeholders are resolved only after parsing, so a resolved value cannot change the JSON
        // structure.
        var (method, url, rows, body) = Read(written);
        // The draft starts as an empty GET. Each part is then applied through the same checks, in
        // order: method, URL, headers, body. The first refusal stops the send and names what it
        // refused.
        var working = new ScriptRequest(new RequestDraft { Method = RequestMethod.Get, Url = string.Empty }, false);
        // The line keeps the method as written but the URL already resolved, so a refused send
        // still reports what was attempted.
        var line = new ScriptSentRequest { Method = method, Url = Resolve(url) };
        if (working.Set("method", method) is { } methodRefusal) return ScriptSent.Refused(methodRefusal, method, line);
        if (working.Set("url", line.Url) is { } urlRefusal) return ScriptSent.Refused(urlRefusal, line.Url, line);
        foreach (var (name, value) in rows)
        {
            var resolved = Resolve(name);
            // Header names and values are resolved separately, and each row is added in the order
            // written.
            if (working.ChangeHeader("add", resolved, Resolve(value)) is { } clash) return ScriptSent.Refused(clash, resolved, line);
        }
        BodyDraft? bodyIn = null;
        switch (body)
        {
            // Raw text goes through the same `body` setter as any other change. A form or
            // multipart body is built here instead and replaces the applied body below. Any other
            // mode, or no body at all, leaves the body as applied.
            case ("raw", var text, _):
                if (working.Set("body", Resolve(text)) is { } refusal) return ScriptSent.Refused(refusal, string.Empty, line);
                break;
            case ("urlencoded", _, { } fields):
                bodyIn = new BodyDraft { Type = BodyType.Form, Form = [.. fields.Select(pair => new RequestRow { Name = Resolve(pair.name), Value = Resolve(pair.value), Enabled = true })] };
                break;
            case ("formdata", _, { } parts):
                bodyIn = new BodyDraft { Type = BodyType.Multipart, Multipart = [.. parts.Select(pair => new MultipartRow { Name = Resolve(pair.name), Value = Resolve(pair.value), Enabled = true })] };
                break;
        }
        // A form or multipart body is swapped in after Applied, so it overrides whatever body the
        // draft ended with.
        RequestDraft applied = working.Applied(new RequestDraft { Method = RequestMethod.Get, Url = string.Empty });
        if (bodyIn is not null) applied = applied with { Body = bodyIn };
        RequestBody requestBody = BodyTranslation.ToDomain(applied.Body);
        // The size check runs on the translated body, before any cookies are read or anything is
        // sent.
        if (requestBody.TooLarge)
            return ScriptSent.Refused("BodyTooLarge", string.Empty, line);
        MethodTranslation.TryToDomain(applied.Method, out var sentMethod, out _);
        RequestAddress.TryParse(applied.Url, out var where, out _);
        var headers = applied.Headers.Select(header => new HttpHeader(header.Name, header.Value)).ToList();
        // When the body computes its own content type, every Content-Type the script set is
        // dropped, so only the computed one is sent.
        if (requestBody.ComputesContentType) headers.RemoveAll(header => IsContentType(header.Name));
        // An implied type is added only when no Content-Type is present. For example, a header
        // `content-type: text/plain` keeps its value, because IsContentType ignores case.
        if (requestBody.ImpliedContentType is { } implied && !headers.Any(header => IsContentType(header.Name)))
            headers.Add(new HttpHeader("Content-Type", implied));
        // Without a collection there is no jar. A jar that is read but disabled is neither
        // attached nor updated.
        CookieJar? jar = collection is { } chosen ? await cookies.ReadAsync(new SavedProjectId(chosen), cancellationToken).ConfigureAwait(false) : null;
        var outgoing = new OutgoingRequest
        {
            Method = sentMethod!,
            Address = where!,
            Headers = headers,
            Body = requestBody,
            Cookies = jar is { Enabled: true } ? jar : null,
        };
        // The body is read up to 10 MiB.
        SendOutcome sent = await sender.SendAsync(outgoing,
            new SendTransfer { MostRead = 10 * 1024 * 1024 }, cancellationToken).ConfigureAwait(false);
        // Received cookies are stored without the script's token, so a cancellation that arrives
        // after the send still keeps the cookies the server set.
        if (collection is { } responses && jar is { Enabled: true } && sent.Cookies.Count > 0)
            await cookies.ReceiveAsync(new SavedProjectId(responses), sent.Cookies, CancellationToken.None).ConfigureAwait(false);
        // The line is rebuilt from the outgoing request, so it shows the headers and body that
        // were actually sent.
        var line2 = LineOf(outgoing, null);
        if (sent.Response is { } response)
            return ScriptSent.Answered(response, Answered(line2, response));
        // A send with neither a response nor a failure is reported as an Other failure with empty
        // text.
        return ScriptSent.Failed(sent.Failure ?? SendFailure.Other(string.Empty), line2);
    }

    // The saved request named by its id or its collection-relative path
    // (`folder/name`), sent through the chain one hop deeper.
    public async Task<ScriptSent> RunAsync(string path, CancellationToken cancellationToken)
    {
        // The depth limit is checked first, so an over-deep chain is refused even when the path
        // would not be found.
        if (chain is { Depth: >= ScriptRules.MaximumChainDepth })
            return ScriptSent.Refused("ChainTooDeep", path);
        // Without a chain or a collection nothing can be looked up, so this is reported the same
        // way as a path that matches no request.
        if (chain is null || collection is not { } collectionValue)
            return ScriptSent.Refused("RequestNotFound", path);
        StoredContent stored = await contents.ReadAsync(new SavedProjectId(collectionValue), cancellationToken).ConfigureAwait(false);
        if (stored.Content is not { } found || Find(found, path) is not { } request)
            return ScriptSent.Refused("RequestNotFound", path);
        // The reported path is recomputed from the collection, so a request found by its UUID is
        // still shown by its folder path.
        var saved = PathOf(found, request);
        ChainedSend chained = await chain.Run(request.Id.Value, cancellationToken).ConfigureAwait(false);
        OutgoingRequest? sent = chained.Outgoing;
        // When the chain produced no outgoing request, the line falls back to the saved method and
        // URL.
        ScriptSentRequest line = sent is null
            ? new ScriptSentRequest { Method = request.Method.Name, Url = request.Url, Saved = saved }
            : LineOf(sent, saved);
        // A send counts as answered only when the answer has a response and the chain also returns
        // the received response.
        if (chained.Answer.Response is not null && chained.Response is { } received)
            return ScriptSent.Answered(received, Answered(line, received), chained.Secrets);
        // The subject keeps the reason, host, port and message as plain words. The message uses
        // the script-facing wording, taking Message over Detail when both are set.
        if (chained.Answer.Failure is { } gone)
            return new ScriptSent { Refusal = "SendFailed", Subject = FailureText(gone.Reason.ToString(), gone.Host, gone.Port, gone.Message ?? gone.Detail), Message = FailureMessage(gone.Reason.ToString(), gone.Host, gone.Port, gone.Message ?? gone.Detail), Line = line with { Failure = gone }, Secrets = chained.Secrets };
        return new ScriptSent
        {
            Refusal = "RequestRefused",
            Subject = saved,
            Line = line with
            {
                Refusal = chained.Answer.Script?.Problem ?? new ScriptProblem
                {
                    Kind = ScriptProblemKind.Refused,
                    Refusal = ScriptChangeRefusal.RequestRefused,
                    Subject = saved,
                },
            },
            Secrets = chained.Secrets,
        };
    }

    // Exactly one `{{name}}` shape; the name inside is trimmed before it is resolved.
    [GeneratedRegex(@"\{\{([^{}]+)\}\}")]
    private static partial Regex VariableName();

    // The request's containing folders, then its own name, joined by slashes.
    private static string PathOf(CollectionContent content, ApiRequest request) =>
        string.Join('/', content.FoldersAround(request.Folder).Select(folder => folder.Name).Append(request.Name));

    // The path the script SEARCHES FOR — a UUID naming the request exactly, or
    // the path `PathOf` emits (a leading or trailing slash is tolerated).
    private static ApiRequest? Find(CollectionContent content, string path)
    {
        // A path that parses as a GUID is matched only by id, never by name.
        if (Guid.TryParse(path, out var id))
            return content.Requests.FirstOrDefault(request => request.Id.Value == id);
        // For example, ` /api/get/ ` becomes `api/get`. Matching is ordinal and case-sensitive,
        // and when two requests share a path the first one wins.
        var sought = path.Trim().Trim('/');
        return content.Requests.FirstOrDefault(request => string.Equals(PathOf(content, request), sought, StringComparison.Ordinal));
    }

    // The request AS SENT; `Saved` is the path the script named the request by.
    private static ScriptSentRequest LineOf(OutgoingRequest outgoing, string? saved) => new()
    {
        Method = outgoing.Method.Name,
        Url = outgoing.Address.ToString(),
        RequestHeaders = [.. outgoing.Headers.Select(header => new ResponseHeader { Name = header.Name, Value = header.Value })],
        RequestBody = Shown(TextOf(outgoing.Body)),
        Saved = saved,
    };

    /// <summary>
    /// Shows the body as text. Form fields are percent-encoded, so `a` set to `x y` becomes
    /// `a=x%20y`. Multipart parts become one `name: value` line each.
    /// </summary>
    private static string TextOf(RequestBody body) => body.Kind switch
    {
        RequestBodyKind.Form => string.Join('&', body.SentFields.Select(field => Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value))),
        RequestBodyKind.Multipart => string.Join('\n', body.SentParts.Select(part => part.Name + ": " + part.Value)),
        _ => body.SentText,
    };

    /// <summary>
    /// The response body is decoded as UTF-8 whatever charset the server declared, then cut by
    /// Shown.
    /// </summary>
    private static ScriptSentRequest Answered(ScriptSentRequest line, SylaZa.Domain.Sending.ReceivedResponse response) => line with
    {
        StatusCode = response.StatusCode,
        ReasonPhrase = response.ReasonPhrase,
        Duration = response.Duration,
        ResponseHeaders = [.. response.Headers.Select(header => new ResponseHeader { Name = header.Name, Value = header.Value })],
        ResponseBody = Shown(Encoding.UTF8.GetString(response.Body.Span)),
    };

    // A text longer than 65536 characters is cut and ends in an ellipsis.
    private static string Shown(string text) =>
        text.Length <= ScriptRules.MaximumShownSentBody ? text : string.Concat(text.AsSpan(0, ScriptRules.MaximumShownSentBody), "…");

    // The error message a script sees for a failed send.
    internal static string FailureMessage(string reason, string? host, int? port, string? message)
    {
        // The port is formatted with the invariant culture. Without a host there is no target, so
        // the host-specific cases below are skipped.
        var target = host is null ? null : port is { } number ? string.Create(CultureInfo.InvariantCulture, $"{host}:{number}") : host;
        // The specific cases come before the message. For example, ConnectionRefused with
        // `localhost` and port 8080 gives `connect ECONNREFUSED localhost:8080`. HostNotFound
        // without a host falls back to the message, and if that is blank, to FailureText.
        return reason switch
        {
            "HostNotFound" when host is not null =>
                $"getaddrinfo ENOTFOUND {host}",
            "ConnectionRefused" when target is not null =>
                $"connect ECONNREFUSED {target}",
            "TimedOut" when target is not null =>
                $"connect ETIMEDOUT {target}",
            "TimedOut" => "ETIMEDOUT",
            "Cancelled" => "aborted",
            _ when !string.IsNullOrWhiteSpace(message) => message!,
            _ => FailureText(reason, host, port, null),
        };
    }

    // The reason, the host and port, and the message, joined by spaces;
    // never the URL, the headers, or the body.
    internal static string FailureText(string reason, string? host, int? port, string? message) =>
        string.Join(' ', new[] { reason, host is null ? null : port is { } number ? string.Create(CultureInfo.InvariantCulture, $"{host}:{number}") : host, message }.Where(part => !string.IsNullOrWhiteSpace(part)));

    /// <summary>
    /// Missing properties, and properties that are not strings, read as empty strings. A body is
    /// returned only when `body` is a JSON object; otherwise it is null and no body is set.
    /// </summary>
    private static (string method, string url, List<(string name, string value)> rows, (string mode, string raw, List<(string name, string value)> pairs)? body) Read(string written)
    {
        // Every value is copied out as a string before the document is disposed on return.
        using var document = JsonDocument.Parse(written);
        var root = document.RootElement;
        string Text(JsonElement owner, string name) => owner.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : string.Empty;
        (string mode, string raw, List<(string name, string value)> pairs)? body = null;
        if (root.TryGetProperty("body", out var bodyElement) && bodyElement.ValueKind == JsonValueKind.Object)
            body = (Text(bodyElement, "mode"), Text(bodyElement, "raw"), Pairs(bodyElement, "pairs"));
        return (Text(root, "method"), Text(root, "url"), Pairs(root, "header"), body);
    }

    /// <summary>
    /// Each row is an array of name and value. Rows with any other length are skipped, and a JSON
    /// null in either position becomes an empty string.
    /// </summary>
    internal static List<(string name, string value)> Pairs(JsonElement owner, string name)
    {
        if (!owner.TryGetProperty(name, out var rows) || rows.ValueKind != JsonValueKind.Array) return [];
        return [.. rows.EnumerateArray()
            .Where(pair => pair.GetArrayLength() == 2)
            .Select(pair => (pair[0].GetString() ?? string.Empty, pair[1].GetString() ?? string.Empty))];
    }

    /// <summary>
    /// Header names are compared ignoring case, as HTTP treats them.
    /// </summary>
    private static bool IsContentType(string name) => string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase);
}
