using System.Text.Json;

namespace SylaZa.Application.Schemas;

// Walks a schema by pointer, following what an author would: into the member a square
// is declared under, into an allOf, anyOf or oneOf, through an internal $ref; and reads
// back what a schema says of what it expects there.
internal sealed class SchemaTree
{
    private readonly JsonElement _root;

    public SchemaTree(JsonElement root) => _root = root;

    // Expanded, so that a constraint declared where the document joins the store is the
    // one a square under "data" still arrives with.
    public IReadOnlyList<JsonElement> At(IReadOnlyList<object> path)
    {
        // Each level keeps every schema reached through $ref and the allOf, anyOf and oneOf lists,
        // so a constraint declared anywhere along those paths is still seen.
        var schemas = Expanded(_root);
        foreach (var segment in path)
        {
            schemas = schemas
                .SelectMany(schema => ChildOf(schema, segment))
                .SelectMany(Expanded).ToList();
        }

        return schemas;
    }

    private static IEnumerable<JsonElement> ChildOf(JsonElement schema, object segment)
    {
        if (schema.ValueKind != JsonValueKind.Object)
            yield break;

        if (segment is string name)
        {
            if (schema.TryGetProperty("properties", out var properties)
                && properties.ValueKind == JsonValueKind.Object
                && properties.TryGetProperty(name, out var property))
            {
                yield return property;
            }
            else if (schema.TryGetProperty("additionalProperties", out var rest) && rest.ValueKind == JsonValueKind.Object)
            {
                yield return rest;
            }
        }
        else
        {
            // Any segment that is not a string must be a boxed int; any other type throws here.
            var index = (int)segment;
            if (schema.TryGetProperty("prefixItems", out var prefix) && prefix.ValueKind == JsonValueKind.Array
                && index < prefix.GetArrayLength())
            {
                yield return prefix[index];
            }
            else if (schema.TryGetProperty("items", out var items))
            {
                if (items.ValueKind == JsonValueKind.Object)
                    yield return items;
                else if (items.ValueKind == JsonValueKind.Array && index < items.GetArrayLength())
                    yield return items[index];
            }
        }
    }

    // Sixteen steps deep: enough to follow references without looping on one that
    // refers back to itself.
    private const int Deepest = 16;

    private IReadOnlyList<JsonElement> Expanded(JsonElement schema)
    {
        var found = new List<JsonElement>();
        Expand(schema, found, 0);
        return found;
    }

    private void Expand(JsonElement schema, List<JsonElement> found, int depth)
    {
        // Depth counts every step through $ref and the combinator lists, so content deeper than
        // Deepest is dropped without any error.
        if (schema.ValueKind != JsonValueKind.Object || depth > Deepest)
            return;

        found.Add(schema);
        if (schema.TryGetProperty("$ref", out var reference)
            && reference.GetString() is { } pointer && pointer.StartsWith('#')
            && JsonPointers.Resolve(_root, pointer) is { } target)
        {
            Expand(target, found, depth + 1);
        }

        foreach (var group in new[] { "allOf", "anyOf", "oneOf" })
        {
            if (schema.TryGetProperty(group, out var options) && options.ValueKind == JsonValueKind.Array)
            {
                foreach (var option in options.EnumerateArray())
                    Expand(option, found, depth + 1);
            }
        }
    }

    /// <summary>
    /// Only the first schema that declares a type is used, so the order from Expanded decides when
    /// several disagree.
    /// </summary>
    public static string? TypeOf(IReadOnlyList<JsonElement> schemas) => schemas
        .Select(schema => schema.TryGetProperty("type", out var type) ? (JsonElement?)type : null)
        .FirstOrDefault(type => type is not null) switch
    {
        { ValueKind: JsonValueKind.String } type => type.GetString(),
        { ValueKind: JsonValueKind.Array } type => string.Join(" | ", type.EnumerateArray().Select(each => each.ToString()!)),
        _ => null,
    };

    public static string? DescriptionOf(IReadOnlyList<JsonElement> schemas) => schemas
        .Select(schema => schema.TryGetProperty("description", out var description) && description.ValueKind == JsonValueKind.String ? description.GetString() : null)
        .FirstOrDefault(description => !string.IsNullOrWhiteSpace(description));
}
