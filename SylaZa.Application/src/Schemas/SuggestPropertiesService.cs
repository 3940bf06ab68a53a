using System.Text.Encodings.Web;
using System.Text.Json;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;

namespace SylaZa.Application.Schemas;

/// <summary>
/// Asks which keys or values the schema allows at a position of the body.
/// </summary>
public sealed record SuggestProperties(string Body, JsonPosition At, string Schema) : IQuery<BodySuggestions>;

/// <summary>
/// Works out what the body can hold at the point: the schema at the path it has been
/// written down to, the keys it could open with, and what it has already written
/// against them.
/// </summary>
internal sealed class SuggestPropertiesHandler(BodySchemas schemas) : IQueryHandler<SuggestProperties, BodySuggestions>
{
    private readonly BodySchemas _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));

    public Task<BodySuggestions> HandleAsync(SuggestProperties query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Body);
        ArgumentNullException.ThrowIfNull(query.At);
        ArgumentNullException.ThrowIfNull(query.Schema);
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Suggested(query));
    }

    /// <summary>
    /// The keys the schema allows where the body has been written to, or
    /// <c>null</c> where the editor has nothing to offer.
    /// </summary>
    private BodySuggestions Suggested(SuggestProperties query)
    {
        if (string.IsNullOrWhiteSpace(query.Schema))
        {
            return null;
        }

        JsonElement? root = _schemas.Of(query.Schema).Root;
        if (!root.HasValue)
        {
            return null;
        }

        JsonText text = new(query.Body);
        JsonCursor cursor = JsonCursor.At(query.Body, text.OffsetOf(query.At));
        if (cursor is null)
        {
            return null;
        }

        IReadOnlyList<JsonElement> subschemas = new SchemaTree(root.Value).At(cursor.Path);
        IReadOnlyList<BodySuggestion> options = cursor.IsValue ? Values(subschemas, cursor) : Properties(subschemas, cursor);
        return options.Count == 0 ? null : new BodySuggestions { Start = text.PositionOf(cursor.Start), Options = options };
    }

    /// <summary>
    /// Every key that one of the schemas allows there – the required ones first, in
    /// the order the schema asks for them – less what the body has already written
    /// down.
    /// </summary>
    private static IReadOnlyList<BodySuggestion> Properties(IReadOnlyList<JsonElement> schemas, JsonCursor cursor)
    {
        List<string> required = [];
        List<string> order = [];
        Dictionary<string, List<JsonElement>> own = new(StringComparer.Ordinal);
        foreach (JsonElement schema in schemas.Where(schema => schema.ValueKind == JsonValueKind.Object))
        {
            foreach (JsonProperty property in schema.EnumerateObject())
            {
                if (property.NameEquals("required"))
                {
                    if (property.Value.ValueKind == JsonValueKind.Array)
                    {
                        required.AddRange(property.Value.EnumerateArray()
                            .Where(name => name.ValueKind == JsonValueKind.String)
                            .Select(name => name.GetString())!);
                    }
                    continue;
                }

                if (property.NameEquals("properties"))
                {
                    if (property.Value.ValueKind == JsonValueKind.Object)
                    {
                        foreach (JsonProperty child in property.Value.EnumerateObject())
                        {
                            if (!own.TryGetValue(child.Name, out List<JsonElement> subschemas))
                            {
                                own[child.Name] = subschemas = [];
                                order.Add(child.Name);
                            }
                            subschemas.Add(child.Value);
                        }
                    }
                }
            }
        }
        HashSet<string> isRequired = required.ToHashSet(StringComparer.Ordinal);
        List<BodySuggestion> options = [];
        options.AddRange(required.Where(own.ContainsKey)
            .Concat(required.Where(name => !own.ContainsKey(name)))
            .Concat(order)
            .Distinct(StringComparer.Ordinal)
            .Where(name => !cursor.Written.Contains(name))
            .Select(name =>
            {
                IReadOnlyList<JsonElement> subschemas = own.TryGetValue(name, out List<JsonElement> ownSubschemas)
                    ? ownSubschemas
                    : [];
                return new BodySuggestion
                {
                    Label = name,
                    Insert = KeyWritten(name, cursor),
                    Type = SchemaTree.TypeOf(subschemas),
                    Description = SchemaTree.DescriptionOf(subschemas),
                    Required = isRequired.Contains(name)
                };
            }));
        return options;
    }

    /// <summary>
    /// The values the schemas allow by <c>enum</c> or <c>const</c> – only the strings,
    /// written without their opening quote, where the body is inside a string already.
    /// </summary>
    private static IReadOnlyList<BodySuggestion> Values(IReadOnlyList<JsonElement> schemas, JsonCursor cursor)
    {
        List<BodySuggestion> options = [];
        options.AddRange(schemas.SelectMany(schema =>
                (schema.TryGetProperty("enum", out JsonElement choices) && choices.ValueKind == JsonValueKind.Array
                    ? choices.EnumerateArray()
                    : Enumerable.Empty<JsonElement>()).Concat(schema.TryGetProperty("const", out JsonElement constant) ? [constant] : []))
            .Where(value => !cursor.InString || value.ValueKind == JsonValueKind.String)
            .Select(value => cursor.InString
                ? new BodySuggestion { Label = value.GetString(), Insert = InsideString(value.GetString(), cursor.Closed), IsValue = true }
                : new BodySuggestion { Label = value.GetRawText(), Insert = value.GetRawText(), IsValue = true })
            .DistinctBy(option => option.Label, StringComparer.Ordinal));
        return options;
    }

    /// <summary>
    /// The JSON key literal that opens the name – just the name, where the string
    /// the body is already in has the room.
    /// </summary>
    internal static string KeyWritten(string name, JsonCursor cursor)
    {
        if (cursor is not null && cursor.InString)
        {
            return cursor.Closed
                ? InsideString(name, true)
                : InsideString(name, false) + ": ";
        }

        return "\"" + InsideString(name, true) + "\": ";
    }

    /// <summary>
    /// The string escaped as it sits between two quotes, with the closing quote
    /// added where the string is not closed yet.
    /// </summary>
    private static string InsideString(string text, bool closed)
    {
        string inside = JsonEncodedText.Encode(text, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString();
        return closed ? inside : inside + "\"";
    }
}
