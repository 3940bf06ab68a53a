using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.OpenApi;
using JsonObject = System.Text.Json.Nodes.JsonObject;
using JsonNode = System.Text.Json.Nodes.JsonNode;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Interprets an OpenAPI schema for the features that need more than its static
/// shape: its unresolved references, its example values and its rendering as
/// plain JSON Schema.
/// </summary>
internal static class OpenApiSchemas
{
    private const int MaximumDepth = 16;

    /// <summary>
    /// Records every reference whose target could not be resolved, once each, through
    /// <paramref name="unresolved"/>, and tells whether any was found.
    /// </summary>
    public static bool Unresolved(
        IOpenApiSchema? schema,
        ICollection<string> unresolved,
        Func<BaseOpenApiReference, string> written) =>
        Unresolved(schema, unresolved, written, new HashSet<string>(StringComparer.Ordinal));

    /// <summary>
    /// Builds an example value for <paramref name="schema"/>: its own example, first named
    /// example, default or first enum value when given; otherwise the merged members of an
    /// <c>allOf</c>, the first alternative of a <c>oneOf</c> or <c>anyOf</c>, or a value
    /// made from its declared type. A schema without a type, or recursion, yields nothing.
    /// </summary>
    public static JsonNode? Example(IOpenApiSchema? schema) =>
        Example(schema, new HashSet<string>(StringComparer.Ordinal), 0);

    /// <summary>
    /// Serialises a node as indented JSON; a null node is written as <c>null</c>.
    /// </summary>
    public static string Json(JsonNode? node)
    {
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, Indented))
        {
            if (node is null)
                writer.WriteNullValue();
            else
                node.WriteTo(writer);
        }

        // The writer is disposed before the buffer is read, which flushes it; reading the buffer
        // inside the block could return truncated output.
        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    /// <summary>
    /// A string value is the string itself, unquoted and unescaped, and everything
    /// else is its JSON.
    /// </summary>
    public static string Text(JsonNode? node)
    {
        if (node is null)
            return string.Empty;

        // Only a string value is returned raw, so "a\"b" comes back as a"b while 5 or true stay in
        // JSON form.
        if (node is JsonValue value && value.GetValueKind() == JsonValueKind.String)
            return value.GetValue<string>();

        return node.ToJsonString();
    }

    /// <summary>
    /// A schema serialised as a standalone JSON Schema document, with references
    /// inlined and OpenAPI-only keywords removed.
    /// </summary>
    public static string Embedded(IOpenApiSchema schema)
    {
        using var buffer = new StringWriter();
        var settings = new OpenApiJsonWriterSettings
        {
            InlineLocalReferences = true,
            InlineExternalReferences = true,
        };

        var writer = new OpenApiJsonWriter(buffer, settings);
        schema.SerializeAsV31(writer);

        return Json(AsJsonSchema(JsonNode.Parse(buffer.ToString())));
    }

    /// <summary>
    /// The OpenAPI object rendered in JSON Schema vocabulary: OpenAPI's own keywords and
    /// its extensions dropped, each member schema rendered recursively.
    /// A node still holding a reference is replaced by an empty schema.
    /// </summary>
    private static JsonNode AsJsonSchema(JsonNode node)
    {
        if (node is not JsonObject schema)
            return node.DeepClone();

        // A $ref left after inlining could not be resolved, so it becomes an empty schema, which
        // accepts any value, rather than a pointer the standalone document cannot follow.
        if (schema.ContainsKey("$ref"))
            return new JsonObject();

        var rendered = new JsonObject();
        foreach (var (key, member) in schema)
        {
            // Extension keywords starting with "x-" and the OpenAPI-only keywords have no meaning
            // in plain JSON Schema and are omitted entirely.
            if (OnlyOfOpenApi.Contains(key) || key.StartsWith("x-", StringComparison.Ordinal))
                continue;

            // Only keywords whose value is a schema, a name-to-schema map or a list of schemas are
            // rendered recursively; every other value, such as enum, const or default, is copied
            // verbatim, so an object inside it is never mistaken for a schema.
            rendered[key] = member is null
                ? null
                : SchemaKeywords.Contains(key) ? AsJsonSchema(member)
                : SchemasByName.Contains(key) && member is JsonObject named ? Each(named)
                : SchemaLists.Contains(key) && member is JsonArray list
                ? new JsonArray([.. from inner in list select inner is null ? null : AsJsonSchema(inner)])
                : member.DeepClone();
        }

        return rendered;
    }

    private static JsonObject Each(JsonObject named)
    {
        var rendered = new JsonObject();
        foreach (var (name, member) in named)
            rendered[name] = member is null ? null : AsJsonSchema(member);

        return rendered;
    }

    private static bool Unresolved(
        IOpenApiSchema? schema,
        ICollection<string> unresolved,
        Func<BaseOpenApiReference, string> written,
        HashSet<string> visited)
    {
        switch (schema)
        {
            case null:
                return false;
            case OpenApiSchemaReference { Target: null } reference:
                {
                    var address = written(reference.Reference);
                    // The same address is recorded once however often it occurs, but the result is
                    // still true at every occurrence.
                    if (!unresolved.Contains(address)) unresolved.Add(address);
                    return true;
                }
            // The empty-string fallback means every reference without a V3 address shares one key,
            // so only the first such reference found on a chain is descended into.
            case OpenApiSchemaReference reference when !visited.Add(reference.Reference.ReferenceV3 ?? string.Empty):
                // Already examining its target up the chain — a cycle, not a
                // pointer left dangling.
                return false;
            default:
                {
                    var found = false;
                    // Every branch is visited with no short-circuit, so all dangling references
                    // are collected, not just the first one found.
                    foreach (var inner in Inner(schema))
                        found |= Unresolved(inner, unresolved, written, visited);
                    return found;
                }
        }
    }

    private static IEnumerable<IOpenApiSchema> Inner(IOpenApiSchema schema) =>
        new IOpenApiSchema?[] { schema.Items, schema.AdditionalProperties, schema.Not }.OfType<IOpenApiSchema>()
            .Concat(schema.Properties?.Values ?? [])
            .Concat(schema.AllOf ?? [])
            .Concat(schema.OneOf ?? [])
            .Concat(schema.AnyOf ?? []);

    /// <summary>
    /// `visiting` holds the reference addresses currently being expanded,
    /// so a schema opened through `$ref` cannot recur, directly or mutually;
    /// `depth` bounds every other unfolding.
    /// </summary>
    private static JsonNode? Example(IOpenApiSchema? schema, HashSet<string> visiting, int depth)
    {
        // Depth grows by one for each nested schema, so a chain more than 16 schemas deep stops
        // with null at that point.
        if (schema is null || depth > MaximumDepth) return null;

        var cycle = schema is OpenApiSchemaReference reference ? reference.Reference.ReferenceV3 : null;
        // Only references are tracked; a schema reached by nesting rather than through $ref relies
        // on the depth bound instead.
        if (cycle is not null && !visiting.Add(cycle)) return null;

        try
        {
            // A stated value is used as is and its members are never filled from the declared
            // type.
            return Given(schema) ?? Made(schema, visiting, depth);
        }
        finally
        {
            // The address is released on the way out, so a schema referenced from two sibling
            // positions is expanded in both; only an active chain counts as a cycle.
            if (cycle is not null) visiting.Remove(cycle);
        }
    }

    /// <summary>
    /// A value the schema states itself: its example, first named example,
    /// default or first enum value. It outranks anything inferred.
    /// </summary>
    private static JsonNode? Given(IOpenApiSchema schema)
    {
        // Precedence follows this chain in order: example, then the first of the examples, then
        // default, then the first enum value. The value is cloned so the caller can modify or
        // re-parent it without touching the schema.
        var given = ExampleOf(schema) ?? schema.Examples?.FirstOrDefault() ?? schema.Default ?? schema.Enum?.FirstOrDefault();
        return given?.DeepClone();
    }

    private static JsonNode? ExampleOf(IOpenApiSchema schema) => schema.Example;

    private static readonly HashSet<string> OnlyOfOpenApi = new(StringComparer.Ordinal) { "xml", "example", "discriminator", "externalDocs", "nullable" };
    private static readonly HashSet<string> SchemaKeywords = new(StringComparer.Ordinal) { "items", "additionalProperties", "not", "if", "then", "else", "contains", "propertyNames", "unevaluatedProperties", "unevaluatedItems", "contentSchema" };
    private static readonly HashSet<string> SchemasByName = new(StringComparer.Ordinal) { "properties", "patternProperties", "$defs", "definitions", "dependentSchemas" };
    private static readonly HashSet<string> SchemaLists = new(StringComparer.Ordinal) { "allOf", "anyOf", "oneOf", "prefixItems" };

    private static readonly JsonWriterOptions Indented = new()
    {
        Indented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    private static JsonNode? Made(IOpenApiSchema schema, HashSet<string> visiting, int depth)
    {
        if (schema.AllOf is { Count: > 0 } all)
        {
            // A later member of the composition overrides the members set by earlier ones.
            var merged = new JsonObject();
            // Each member's example is generated fresh and then detached from its parent before
            // being re-parented, because a JsonNode can belong to only one parent; iterating a
            // ToList copy keeps removal from disturbing the enumeration.
            foreach (var alternative in all)
                if (Example(alternative, visiting, depth + 1) is JsonObject supplied)
                    foreach (var member in supplied.ToList())
                    {
                        supplied.Remove(member.Key);
                        merged[member.Key] = member.Value;
                    }

            // The schema's own declared properties are merged after the allOf members, so they
            // override same-named members from the composition; a non-object typed result is
            // dropped and only the merged members are returned.
            var typed = Typed(schema, visiting, depth);
            return typed is JsonObject typedObject ? Merged(merged, typedObject) : merged;
        }

        // When both are present, oneOf takes precedence and anyAf is ignored; only the first
        // alternative is tried, and a null result is returned without falling back to the others.
        var alternatives = schema.OneOf ?? schema.AnyOf;
        if (alternatives is { Count: > 0 })
            return Example(alternatives[0], visiting, depth + 1);

        return Typed(schema, visiting, depth);
    }

    /// <summary>
    /// Moves every member of <paramref name="from"/> into <paramref name="into"/>,
    /// overriding a member of the same name.
    /// </summary>
    private static JsonObject Merged(JsonObject into, JsonObject from)
    {
        foreach (var member in from.ToList())
        {
            from.Remove(member.Key);
            into[member.Key] = member.Value;
        }

        return into;
    }

    private static JsonNode? Typed(IOpenApiSchema schema, HashSet<string> visiting, int depth)
    {
        // A schema that lists properties but states no type is treated as an object; without
        // either, there is no value to build.
        var type = schema.Type
            ?? (schema.Properties is { Count: > 0 } ? JsonSchemaType.Object : (JsonSchemaType?)null);

        if (type is null)
            return null;

        // When several types are flagged, the first match in this order wins: object, array,
        // string, number, boolean. So a type of string or null yields a string.
        if (type.Value.HasFlag(JsonSchemaType.Object))
        {
            var instance = new JsonObject();
            var prerequisites = schema.Required ?? new HashSet<string>();

            // Only required properties are filled, so an object with no required list comes out as
            // {}.
            foreach (var (name, property) in schema.Properties ?? new Dictionary<string, IOpenApiSchema>())
                if (prerequisites.Contains(name))
                    instance[name] = Example(property, visiting, depth + 1);

            return instance;
        }

        if (type.Value.HasFlag(JsonSchemaType.Array))
        {
            // No item example — an empty array.
            return Example(schema.Items, visiting, depth + 1) is { } item ? new JsonArray(item) : new JsonArray();
        }

        if (type.Value.HasFlag(JsonSchemaType.String))
        {
            // No example given — a value of the declared format.
            return JsonValue.Create(Formatted(schema.Format));
        }

        if (type.Value.HasFlag(JsonSchemaType.Integer) || type.Value.HasFlag(JsonSchemaType.Number))
            return JsonValue.Create(0);

        return type.Value.HasFlag(JsonSchemaType.Boolean) ? JsonValue.Create(false) : null;
    }

    /// <summary>
    /// One plausible value per well-known string <c>format</c>; any other format
    /// gives an empty string.
    /// </summary>
    private static string Formatted(string? format) => format?.ToLowerInvariant() switch
    {
        "date-time" => "2026-01-01T00:00:00Z",
        "date" => "2026-01-01",
        "time" => "00:00:00",
        "uuid" => "00000000-0000-0000-0000-000000000000",
        "email" => "user@example.com",
        "uri" or "url" or "iri" => "https://example.com",
        "hostname" => "example.com",
        "ipv4" => "127.0.0.1",
        "ipv6" => "::1",
        _ => string.Empty,
    };
}
