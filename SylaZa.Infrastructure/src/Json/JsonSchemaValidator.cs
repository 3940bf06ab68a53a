/*
 * Validates JSON documents against JSON Schema text with the Json.Schema library, keeping up to
 * eight built schemas in a most-recently-used list keyed by the exact schema text. Hold finds or
 * builds a schema under a lock. Read parses and builds it, storing any failure as the schema's
 * unusable verdict. Held evaluates documents and turns each error into a SchemaFailure that
 * carries a pointer into the schema's own document. Inspect and Evaluate both go through Hold, so
 * a schema checked and then used is found already built while it stays cached.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using SylaZa.Application.Schemas;
using JsonSchema = Json.Schema.JsonSchema;

namespace SylaZa.Infrastructure.Json;

public sealed class JsonSchemaValidator : IJsonSchemaValidator
{
    public JsonSchemaValidator() : this(() => { })
    {
    }

    /// <summary>
    /// The action runs at the start of every schema build, before parsing, and not on a cache hit.
    /// </summary>
    internal JsonSchemaValidator(Action read)
    {
        ArgumentNullException.ThrowIfNull(read);
        _read = read;
    }

    /// <summary>
    /// Capacity of the cache: inserting a ninth schema evicts the least recently used one from the
    /// end.
    /// </summary>
    public const int MostKept = 8;
    private readonly Action _read;
    private readonly Lock _gate = new();
    /// <summary>
    /// Most recently used first; each entry pairs the exact schema text with its build or its
    /// failure.
    /// </summary>
    private readonly LinkedList<(string Text, Held Held)> _kept = new();
    
    /// <summary>
    /// Unusable schemas are cached too, so bad schema text is not rebuilt on each call while it
    /// stays among the kept eight.
    /// </summary>
    public SchemaFailure? Inspect(string schema) => Hold(schema).Unusable;

    public IReadOnlyList<SchemaFailure> Evaluate(string document, string schema)
    {
        ArgumentNullException.ThrowIfNull(document);

        IHeldSchema held = Hold(schema);
        // A schema that failed to build reports nothing here; its failure comes from Inspect or
        // from Hold's Unusable instead.
        if (held.Unusable is not null)
        {
            return [];
        }

        try
        {
            using JsonDocument json = JsonDocument.Parse(document);
            return held.Evaluate(json.RootElement);
        }
        catch (JsonException)
        {
            // A document that does not load cannot describe itself, and JSON
            // syntax is not this validator's concern.
            return [];
        }
    }

    public IHeldSchema Hold(string schema)
    {
        ArgumentNullException.ThrowIfNull(schema);

        using (_gate.EnterScope())
        {
            for (LinkedListNode<(string Text, Held Held)>? node = _kept.First; node is not null; node = node.Next)
            {
                // Reference equality is a quick hit for the same string instance; otherwise the
                // texts must match ordinally, so a whitespace difference builds a separate entry.
                if (!ReferenceEquals(node.Value.Text, schema) && !string.Equals(node.Value.Text, schema, StringComparison.Ordinal))
                {
                    continue;
                }

                // Moves the hit to the front: with A, B, C kept, holding C leaves C, A, B.
                _kept.Remove(node);
                _kept.AddFirst(node.Value);
                return node.Value.Held;
            }
        }

        // The build runs outside the lock.
        Held built = Read(schema);

        // After the insert, entries beyond MostKept are dropped from the end, where the least
        // recently used sit.
        using (_gate.EnterScope())
        {
            _kept.AddFirst((schema, built));
            while (_kept.Count > MostKept)
            {
                _kept.RemoveLast();
            }
        }

        return built;
    }

    private Held Read(string schema)
    {
        _read();

        JsonElement root;
        try
        {
            using JsonDocument retired = JsonDocument.Parse(schema);
            // Clone copies the root out of the document's pooled memory so it outlives the using
            // block; Held keeps it to resolve schema locations.
            root = retired.RootElement.Clone();
        }
        catch (JsonException failure)
        {
            // Text that is not JSON has no structure to point into, so keyword and location stay
            // empty.
            return new Held(null, default, new SchemaFailure
            {
                Keyword = string.Empty,
                Message = failure.Message,
                Location = string.Empty
            });
        }

        try
        {
            // A fresh registry for each build keeps what one schema registers from being seen by
            // another build.
            return new Held(JsonSchema.Build(root, new() { SchemaRegistry = new() }), root, null);
        }
        catch (global::Json.Schema.JsonSchemaException failure)
        {
            // Build reports one failure and not which keyword it sat on. What
            // satisfies it is declared by the schema's own dialect, so name it
            // against that and the location of whichever keyword declines it.
            return new Held(null, default, new SchemaFailure
            {
                Keyword = string.Empty,
                Message = failure.Message,
                Location = WrongIn(root)
            });
        }
        catch (JsonException failure)
        {
            return new Held(null, default, new SchemaFailure
            {
                Keyword = string.Empty,
                Message = failure.Message,
                Location = string.Empty
            });
        }
    }

    // The schema location of a result, as a pointer into this schema's own
    // document. Tokens the document does not carry are skipped.
    private static string LocationIn(JsonElement schema, global::Json.Schema.EvaluationResults result)
    {
        // SchemaLocation is an absolute URI whose fragment holds the JSON Pointer, so
        // '#/properties/a~1b' becomes '/properties/a~1b'.
        string reference = Uri.UnescapeDataString(result.SchemaLocation.Fragment.TrimStart('#'));

        StringBuilder location = new();
        JsonElement at = schema;
        foreach (string token in reference.Length == 0 ? [] : reference.TrimStart('/').Split('/'))
        {
            // Pointer decoding replaces '~1' before '~0', so 'a~01' decodes to 'a~1' and not 'a/'.
            string decoded = token.Replace("~1", "/", StringComparison.Ordinal).Replace("~0", "~", StringComparison.Ordinal);

            if (at.ValueKind == JsonValueKind.Object && at.TryGetProperty(decoded, out JsonElement child))
            {
                at = child;
            }
            else if (at.ValueKind != JsonValueKind.Array || !int.TryParse(decoded, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index >= at.GetArrayLength())
            {
                continue;
            }
            else
            {
                at = at[index];
            }

            // The escaped token is appended, so the result stays a valid pointer; a token the
            // document lacks drops out instead.
            location.Append('/').Append(token);
        }

        return location.ToString();
    }

    /// <summary>
    /// List output flattens nested results into Details, each result with its own errors and
    /// locations.
    /// </summary>
    private static readonly global::Json.Schema.EvaluationOptions Listed = new() { OutputFormat = global::Json.Schema.OutputFormat.List };

    // The deepest failure the schema's own meta-schema reports, as a pointer
    // into the schema. Without a known meta-schema the $schema keyword itself
    // is named.
    private static string WrongIn(JsonElement root)
    {
        // A $schema that is absent or not a string, or a root that is not an object, passes null,
        // which MetaSchemaOf reads as 2020-12.
        JsonSchema? dialect = MetaSchemaOf(root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$schema", out JsonElement declared) && declared.ValueKind == JsonValueKind.String ? declared.GetString() : null);
        if (dialect is null)
        {
            return "/$schema";
        }

        // Evaluating the schema as an instance of its meta-schema gives instance locations that
        // are pointers into the schema itself.
        global::Json.Schema.EvaluationResults evaluation = dialect.Evaluate(root, Listed);

        // Deepest means most slashes: failures at '' and '/properties/x' pick '/properties/x'. The
        // sort is stable, so a tie keeps the earlier result, and with no failing result the answer
        // is empty.
        return new[] { evaluation }.Concat(evaluation.Details ?? [])
            .Where(result => result.Errors is { Count: > 0 })
            .Select(result => result.InstanceLocation.ToString())
            .OrderByDescending(location => location.Count(character => character == '/'))
            .FirstOrDefault() ?? string.Empty;
    }

    // The $schema keyword: a URI with or without a trailing '#' is the same
    // dialect. No $schema means 2020-12; an unknown dialect has no meta-schema.
    private static JsonSchema? MetaSchemaOf(string? dialect) => dialect?.TrimEnd('#') switch
    {
        null => global::Json.Schema.MetaSchemas.Draft202012,
        var id when id == global::Json.Schema.MetaSchemas.Draft202012Id.OriginalString.TrimEnd('#') => global::Json.Schema.MetaSchemas.Draft202012,
        var id when id == global::Json.Schema.MetaSchemas.Draft201909Id.OriginalString.TrimEnd('#') => global::Json.Schema.MetaSchemas.Draft201909,
        var id when id == global::Json.Schema.MetaSchemas.Draft7Id.OriginalString.TrimEnd('#') => global::Json.Schema.MetaSchemas.Draft7,
        var id when id == global::Json.Schema.MetaSchemas.Draft6Id.OriginalString.TrimEnd('#') => global::Json.Schema.MetaSchemas.Draft6,
        _ => null
    };

    /// <summary>
    /// Read sets exactly one of built and unusable; root is kept only alongside a successful build.
    /// </summary>
    private sealed class Held(JsonSchema? built, JsonElement root, SchemaFailure? unusable) : IHeldSchema
    {
        public SchemaFailure? Unusable { get; } = unusable;

        public IReadOnlyList<SchemaFailure> Evaluate(JsonElement document)
        {
            if (built is null)
            {
                return [];
            }

            // The top-level result comes first, then each detail; Errors maps each keyword to its
            // message, and Distinct relies on SchemaFailure's own equality.
            global::Json.Schema.EvaluationResults evaluation = built.Evaluate(document, Listed);

            // One failure per keyword each result names, without duplicates.
            return [.. new[] { evaluation }.Concat(evaluation.Details ?? [])
                .Where(result => result.Errors is not null)
                .SelectMany(result => result.Errors!.Select(error => new SchemaFailure
                {
                    Keyword = error.Key,
                    Message = error.Value,
                    Location = result.InstanceLocation.ToString(),
                    SchemaLocation = LocationIn(root, result)
                }))
                .Distinct()];
        }
    }
}
