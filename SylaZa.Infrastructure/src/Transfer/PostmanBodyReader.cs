/*
 * Maps a Postman request's body object onto a BodyDraft by dispatching on its mode. Raw text is
 * classed as JSON, XML or plain text. Urlencoded and formdata rows are copied. A file body keeps
 * its source path, and a GraphQL body keeps its query and variables as text. An absent, non-object
 * or disabled body, or an unknown mode, yields BodyDraft.None, and only the binary content type is
 * read from the renromex block.
 */
using SylaZa.Contracts.Requests;

using System.Text.Json;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads a Postman <c>body</c> object into a <see cref="BodyDraft"/>.
/// </summary>
internal static class PostmanBodyReader
{
    /// <summary>Maps a request's Postman body block. Never returns <see langword="null"/>.</summary>
    public static BodyDraft Read(JsonElement request, JsonElement? renromex)
    {
        // A body counts as absent when the member is missing or is not an object, or when its
        // disabled flag is true.
        if (PostmanJson.Property(request, "body") is not { ValueKind: JsonValueKind.Object } body
            || PostmanJson.IsTrue(body, "disabled"))
        {
            return BodyDraft.None;
        }

        return PostmanJson.Text(body, "mode") switch
        {
            "raw" => Raw(body),
            "urlencoded" => new BodyDraft
            {
                Type = BodyType.Form,
                Form = PostmanCollectionReader.Rows(body, "urlencoded"),
            },
            "formdata" => new BodyDraft { Type = BodyType.Multipart, Multipart = Parts(body) },
            "file" => new BodyDraft
            {
                Type = BodyType.Binary,
                BinaryPath = PostmanJson.Property(body, "file") is { } file ? PostmanJson.Text(file, "src") ?? string.Empty : string.Empty,
                BinaryContentType = renromex is { } a && PostmanJson.Text(a, "binaryContentType") is { Length: > 0 } ct
                    ? ct : BodyDraft.None.BinaryContentType,
            },
            "graphql" => new BodyDraft
            {
                Type = BodyType.GraphQl,
                GraphQlQuery = PostmanJson.Property(body, "graphql") is { } gql ? PostmanJson.Text(gql, "query") ?? string.Empty : string.Empty,
                GraphQlVariables = PostmanJson.Property(body, "graphql") is { } gvars ? Variables(gvars) : string.Empty,
            },
            _ => BodyDraft.None,
        };
    }

    /// <summary>
    /// Maps a raw body. <c>options.raw.language</c> is authoritative; without it, detect JSON or XML.
    /// </summary>
    private static BodyDraft Raw(JsonElement body)
    {
        var text = PostmanJson.Text(body, "raw") ?? string.Empty;
        // The language is read only when both options and options.raw exist; otherwise it stays
        // null, which makes Raw(text, language) fall back to detecting the content.
        var language = PostmanJson.Property(body, "options") is { } options
            && PostmanJson.Property(options, "raw") is { } raw
                ? PostmanJson.Text(raw, "language") : null;

        return Raw(text, language);
    }

    /// <summary>
    /// Detection runs only when language is null, so any other stated language, such as
    /// "javascript", goes straight to Text. With no language, "  {\"a\":1}" becomes Json, "{oops"
    /// fails to parse and becomes Text, and "&lt;?xml ..." becomes Xml in any letter case.
    /// </summary>
    internal static BodyDraft Raw(string text, string? language) => language switch
    {
        "json" => new BodyDraft { Type = BodyType.Json, Json = text },
        "xml" => new BodyDraft { Type = BodyType.Xml, Xml = text },
        null when IsJson(text) => new BodyDraft { Type = BodyType.Json, Json = text },
        null when text.TrimStart().StartsWith("<?xml", StringComparison.OrdinalIgnoreCase)
            => new BodyDraft { Type = BodyType.Xml, Xml = text },
        _ => new BodyDraft { Type = BodyType.Text, Text = text },
    };

    private static bool IsJson(string text)
    {
        var trimmed = text.TrimStart();
        // The prefix check keeps scalar JSON such as "42" or "\"x\"" as plain text and skips
        // parsing text that cannot be an object or array.
        if (!trimmed.StartsWith('{') && !trimmed.StartsWith('['))
        {
            return false;
        }

        try
        {
            // The parse only validates the text; the document is disposed at once and nothing from
            // it is kept.
            using var _ = JsonDocument.Parse(trimmed);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>GraphQL variables may be an object; the draft keeps them as JSON text.</summary>
    internal static string Variables(JsonElement graphql)
        => PostmanJson.Property(graphql, "variables") is { } vars
            ? vars.ValueKind switch
            {
                JsonValueKind.Object or JsonValueKind.Array => vars.GetRawText(),
                JsonValueKind.String => vars.GetString() ?? string.Empty,
                _ => string.Empty,
            }
            : string.Empty;

    /// <summary>
    /// Entries that are not objects are dropped, so the row count can be smaller than the formdata
    /// array.
    /// </summary>
    private static IReadOnlyList<MultipartRow> Parts(JsonElement body)
        => PostmanJson.Array(body, "formdata")
            .Where(part => part.ValueKind == JsonValueKind.Object)
            .Select(part =>
            {
                // Any type other than "file", including a missing type, makes a text row whose
                // value comes from "value" rather than "src".
                var file = PostmanJson.Text(part, "type") == "file";
                return new MultipartRow
                {
                    Name = PostmanJson.Text(part, "key") ?? string.Empty,
                    Value = file ? SourceOf(part) : PostmanJson.Text(part, "value") ?? string.Empty,
                    Enabled = !PostmanJson.IsTrue(part, "disabled"),
                    Kind = file ? MultipartRowKind.File : MultipartRowKind.Text,
                    ContentType = PostmanJson.Text(part, "contentType") is { Length: > 0 } ct ? ct : null,
                    Description = PostmanJson.Text(part, "description") ?? string.Empty,
                };
            })
            .ToList();

    /// <summary>
    /// src may be a single value or an array; for an array, the first entry that TextOf turns into
    /// a string is used, and an empty or unreadable src gives an empty string.
    /// </summary>
    private static string SourceOf(JsonElement part)
        => PostmanJson.Property(part, "src") is { } src
            ? src.ValueKind == JsonValueKind.Array
                ? src.EnumerateArray().Select(PostmanJson.TextOf).OfType<string>().FirstOrDefault() ?? string.Empty
                : PostmanJson.TextOf(src) ?? string.Empty
            : string.Empty;
}
