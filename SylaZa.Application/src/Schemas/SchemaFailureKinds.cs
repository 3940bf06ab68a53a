using System.Text.Json;
using SylaZa.Contracts.Schemas;

namespace SylaZa.Application.Schemas;

// Reads a schema failure into the kind the pad reports, what the failing keyword
// says must hold there, and, for a type mismatch, the type that was found.
internal static class SchemaFailureKinds
{
    public static (BodyDiagnosticKind Kind, IReadOnlyList<string> Allowed, string? Received) Read(SchemaFailure failure, JsonElement instance, JsonElement schema)
    {
        var value = JsonPointers.Resolve(instance, failure.Location);
        // The keyword's value is read from the schema object at SchemaLocation. It stays null when
        // that location is not an object or does not carry the keyword.
        var keyword = JsonPointers.Resolve(schema, failure.SchemaLocation)
                          is { ValueKind: JsonValueKind.Object } at
                      && failure.Keyword.Length > 0 && at.TryGetProperty(failure.Keyword, out var found)
            ? found
            : (JsonElement?)null;

        var (kind, allowed) = KindOf(failure, keyword, value);
        // The received type is given only for a type mismatch, and only when a value is found at
        // the failure's location.
        return (kind, allowed, kind == BodyDiagnosticKind.Type && value is { } present ? TypeOf(present) : null);
    }

    /// <summary>
    /// Each arm needs the keyword's value in the expected shape. A keyword that is missing or
    /// misshapen falls through to Other with nothing allowed.
    /// </summary>
    private static (BodyDiagnosticKind, IReadOnlyList<string>) KindOf(SchemaFailure failure, JsonElement? keyword, JsonElement? value) => (failure.Keyword, keyword) switch
    {
        ("required", { ValueKind: JsonValueKind.Array } required) => (BodyDiagnosticKind.Required, Missing(required, value)),
        ("type", { ValueKind: JsonValueKind.String } allowed) => (BodyDiagnosticKind.Type, new[] { allowed.GetString()! }),
        ("type", { ValueKind: JsonValueKind.Array } allowed) => (BodyDiagnosticKind.Type, allowed.EnumerateArray().Select(each => each.ToString()).ToList()),
        ("enum", { ValueKind: JsonValueKind.Array } members) => (BodyDiagnosticKind.Enum, members.EnumerateArray().Select(each => each.GetRawText()).ToList()),
        ("const", { } expected) => (BodyDiagnosticKind.Const, new[] { expected.GetRawText() }),
        ("minimum", { } limit) => (BodyDiagnosticKind.Minimum, new[] { limit.GetRawText() }),
        ("maximum", { } limit) => (BodyDiagnosticKind.Maximum, new[] { limit.GetRawText() }),
        ("minLength", { } limit) => (BodyDiagnosticKind.MinLength, new[] { limit.GetRawText() }),
        ("maxLength", { } limit) => (BodyDiagnosticKind.MaxLength, new[] { limit.GetRawText() }),
        ("pattern", { ValueKind: JsonValueKind.String } pattern) => (BodyDiagnosticKind.Pattern, new[] { pattern.GetString()! }),
        ("", _) when IsOfExtraProperties(failure.SchemaLocation) && JsonPointers.Segments(failure.Location) is [.., var name] => (BodyDiagnosticKind.AdditionalProperty, new[] { name }),
        _ => (BodyDiagnosticKind.Other, Array.Empty<string>()),
    };

    // The names a required list asks for that the value does not carry.
    private static IReadOnlyList<string> Missing(JsonElement required, JsonElement? value) => required
        .EnumerateArray()
        .Where(name => name.ValueKind == JsonValueKind.String)
        .Select(name => name.GetString()!)
        .Where(name => value is not { ValueKind: JsonValueKind.Object } present || !present.TryGetProperty(name, out _))
        .ToList();

    // A failure on additionalProperties or unevaluatedProperties is against the object
    // itself — the member is additional to anything it declared — so the member it
    // names is the last segment of the instance pointer.
    private static bool IsOfExtraProperties(string schemaLocation) => JsonPointers.Segments(schemaLocation) is [.., { } keyword]
        && (keyword == "additionalProperties" || keyword == "unevaluatedProperties");

    /// <summary>
    /// A number with no fractional part is reported as "integer", so 3.0 reads as integer. A number
    /// too large for decimal reads as "number".
    /// </summary>
    private static string TypeOf(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => "object",
        JsonValueKind.Array => "array",
        JsonValueKind.String => "string",
        JsonValueKind.Number => value.TryGetDecimal(out var number) && decimal.Truncate(number) == number ? "integer" : "number",
        JsonValueKind.True or JsonValueKind.False => "boolean",
        _ => "null",
    };
}
