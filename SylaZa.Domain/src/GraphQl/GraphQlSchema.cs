/*
 * Parses a GraphQL introspection `__schema` JSON object into a schema model and answers lookups
 * against it. FromIntrospection checks the outer shape, then passes each array item through the
 * private readers (TypeOf, FieldOf, InputValueOf, EnumValueOf, DirectiveOf, ReferenceOf). Items
 * those readers reject come back as null and are filtered out, so they are dropped rather than
 * failing the whole parse. The constructor builds an ordinal name index from the parsed types,
 * which Type, RootOf and Overlap query, while Types keeps the same entries in document order.
 * StringOf and Items turn missing or mistyped properties into null or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SylaZa.Domain.GraphQl;

/// <summary>A query document schema as the server introspects it.</summary>
public sealed class GraphQlSchema
{
    /// <summary>
    /// Case-sensitive name index over the parsed types, built once in the constructor and read by
    /// Type.
    /// </summary>
    private readonly Dictionary<string, GraphQlNamedType> _types;

    /// <summary>Wires a schema from its introspected parts.</summary>
    private GraphQlSchema(IEnumerable<GraphQlNamedType> types)
    {
        // When two types share a name, GroupBy keeps input order, so the first one in the list is
        // the one indexed; later duplicates stay only in Types.
        _types = types
            .GroupBy(type => type.Name, StringComparer.Ordinal)
            .ToDictionary(
                named => named.Key,
                named => named.First(),
                StringComparer.Ordinal
            );
    }

    /// <summary>Every type the schema declares, scalars and introspection included.</summary>
    public required IReadOnlyList<GraphQlNamedType> Types { get; init; }

    /// <summary>The query root type.</summary>
    public string QueryType { get; init; }

    /// <summary>The mutation root type, when the schema declares one.</summary>
    public string MutationType { get; init; }

    /// <summary>The subscription root type, when the schema declares one.</summary>
    public string SubscriptionType { get; init; }

    /// <summary>Every directive the schema declares, protocol directives included.</summary>
    public IReadOnlyList<GraphQlDirective> Directives { get; init; } = System.Array.Empty<GraphQlDirective>();

    /// <summary>How many types a user would want to see, without the introspection types.</summary>
    public int TypeCount => Types.Count(type => !type.IsIntrospection);

    /// <summary>Reads a <c>__schema</c> object, returning <c>null</c> when the value is not one.</summary>
    public static GraphQlSchema FromIntrospection(System.Text.Json.JsonElement schema)
    {
        // Only a non-object value or a missing or non-array types property yields null; a missing
        // directives list or missing root just leaves that part empty or null.
        if (schema.ValueKind != JsonValueKind.Object
            || !schema.TryGetProperty("types", out var types)
            || types.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        // Entries TypeOf cannot read become null, and OfType removes them, so parsed holds only
        // well-formed named types.
        var parsed = Items(schema, "types")
            .Select(TypeOf)
            .OfType<GraphQlNamedType>()
            .ToList();

        // The same parsed list feeds both the index and Types, so lookups and enumeration see
        // identical entries; Types is required and must be set here.
        var result = new GraphQlSchema(parsed)
        {
            Types = parsed,
            QueryType = RootOf(schema, "queryType"),
            MutationType = RootOf(schema, "mutationType"),
            SubscriptionType = RootOf(schema, "subscriptionType"),
            Directives = Items(schema, "directives")
                .Select(DirectiveOf)
                .OfType<GraphQlDirective>()
                .ToList(),
        };

        return result;
    }

    /// <summary>Looks a type up by name, case-sensitively as the grammar requires.</summary>
    public GraphQlNamedType Type(string name) =>
        name is not null && _types.TryGetValue(name, out var named) ? named : null;

    /// <summary>Resolves a root by operation kind against the schema's declared roots.</summary>
    public GraphQlNamedType RootOf(GraphQlOperationKind kind) =>
        Type(kind switch
        {
            GraphQlOperationKind.Mutation => MutationType,
            GraphQlOperationKind.Subscription => SubscriptionType,
            _ => QueryType,
        });

    /// <summary>Looks a directive up by name.</summary>
    public GraphQlDirective Directive(string name) =>
        Directives.FirstOrDefault(directive => string.Equals(directive.Name, name, StringComparison.Ordinal));

    /// <summary>Whether two composite types can describe the same position.</summary>
    public bool Overlap(GraphQlNamedType one, GraphQlNamedType other)
    {
        ArgumentNullException.ThrowIfNull(one);
        ArgumentNullException.ThrowIfNull(other);

        // Equal names overlap regardless of kind; otherwise the object sets are intersected, e.g.
        // an interface with possible types A and B overlaps object B because ObjectsOf(B) is {B}.
        return string.Equals(one.Name, other.Name, StringComparison.Ordinal)
            || ObjectsOf(one).Overlaps(ObjectsOf(other));
    }

    /// <summary>The object types a composite type can describe.</summary>
    private HashSet<string> ObjectsOf(GraphQlNamedType type) =>
        type.Kind == GraphQlTypeKind.Object
            ? new HashSet<string>([type.Name], StringComparer.Ordinal)
            : new HashSet<string>(type.PossibleTypes, StringComparer.Ordinal);

    /// <summary>
    /// Root entries are objects carrying a name, such as {"name":"Query"}; a JSON null or absent
    /// root gives null, which Type then maps to null.
    /// </summary>
    private static string RootOf(JsonElement schema, string name) =>
        schema.TryGetProperty(name, out var root) && root.ValueKind == JsonValueKind.Object
            ? StringOf(root, "name")
            : null;

    private static GraphQlNamedType TypeOf(JsonElement type)
    {
        // A named type needs both a string name and one of the six kinds KindOf knows; wrapper
        // kinds like LIST or NON_NULL fall through and the entry is dropped.
        if (type.ValueKind != JsonValueKind.Object
            || StringOf(type, "name") is not { } name
            || KindOf(StringOf(type, "kind")) is not { } kind)
        {
            return null;
        }

        var named = new GraphQlNamedType
        {
            Kind = kind,
            Name = name,
            Description = StringOf(type, "description"),
            Fields = Items(type, "fields").Select(FieldOf).OfType<GraphQlField>().ToList(),
            InputFields = Items(type, "inputFields").Select(InputValueOf).OfType<GraphQlInputValue>().ToList(),
            EnumValues = Items(type, "enumValues").Select(EnumValueOf).OfType<GraphQlEnumValue>().ToList(),
            Interfaces = Items(type, "interfaces").Select(item => StringOf(item, "name")).OfType<string>().ToList(),
            PossibleTypes = Items(type, "possibleTypes").Select(item => StringOf(item, "name")).OfType<string>().ToList(),
        };
        return named;
    }

    /// <summary>
    /// Unknown or null kind strings map to null so TypeOf can reject the entry.
    /// </summary>
    private static GraphQlTypeKind? KindOf(string kind) =>
        kind switch
        {
            "SCALAR" => GraphQlTypeKind.Scalar,
            "OBJECT" => GraphQlTypeKind.Object,
            "INTERFACE" => GraphQlTypeKind.Interface,
            "UNION" => GraphQlTypeKind.Union,
            "ENUM" => GraphQlTypeKind.Enum,
            "INPUT_OBJECT" => GraphQlTypeKind.InputObject,
            _ => null,
        };

    private static GraphQlField FieldOf(JsonElement field)
    {
        // A field is kept only when it has a name and ReferenceOf can resolve its type down to a
        // named leaf.
        if (StringOf(field, "name") is not { } name || ReferenceOf(field) is not { } type)
        {
            return null;
        }

        // IsDeprecated is true only for a JSON true; a missing, false or null value all read as
        // false.
        var built = new GraphQlField
        {
            Name = name,
            Type = type,
            Arguments = Items(field, "args").Select(InputValueOf).OfType<GraphQlInputValue>().ToList(),
            Description = StringOf(field, "description"),
            IsDeprecated = field.TryGetProperty("isDeprecated", out var deprecated) && deprecated.ValueKind == JsonValueKind.True,
            DeprecationReason = StringOf(field, "deprecationReason"),
        };
        return built;
    }

    /// <summary>
    /// The default value is kept as the string text introspection supplies; a non-string default
    /// becomes null.
    /// </summary>
    private static GraphQlInputValue InputValueOf(JsonElement value) =>
        StringOf(value, "name") is not { } name || ReferenceOf(value) is not { } type
            ? null
            : new GraphQlInputValue
            {
                Name = name,
                Type = type,
                Description = StringOf(value, "description"),
                DefaultValue = StringOf(value, "defaultValue"),
            };

    private static GraphQlEnumValue EnumValueOf(JsonElement value) =>
        StringOf(value, "name") is not { } name
            ? null
            : new GraphQlEnumValue
            {
                Name = name,
                Description = StringOf(value, "description"),
                IsDeprecated = value.TryGetProperty("isDeprecated", out var deprecated) && deprecated.ValueKind == JsonValueKind.True,
                DeprecationReason = StringOf(value, "deprecationReason"),
            };

    private static GraphQlDirective DirectiveOf(JsonElement directive)
    {
        // A directive needs only a name; description, args and locations may all be absent.
        if (StringOf(directive, "name") is not { } name)
        {
            return null;
        }

        // Locations keep only string items, so any other value in that array is skipped.
        return new GraphQlDirective
        {
            Name = name,
            Description = StringOf(directive, "description"),
            Arguments = Items(directive, "args").Select(InputValueOf).OfType<GraphQlInputValue>().ToList(),
            Locations = Items(directive, "locations")
                .Where(item => item.ValueKind == JsonValueKind.String)
                .Select(item => item.GetString())
                .ToList(),
        };
    }

    /// <summary>
    /// Reads the GraphQL type notation out of a <c>type</c> object, where list
    /// and non-null are not names but wrappers around one.
    /// </summary>
    private static GraphQlTypeReference ReferenceOf(JsonElement owner)
    {
        // With no type object on the owner, the caller drops the field or input value.
        if (!owner.TryGetProperty("type", out var type) || type.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // Collects wrappers from outermost to innermost as the ofType chain is walked.
        var around = new List<string>();
        var cursor = type;

        // The walk stops after 16 wrappers, and a chain that has not reached a named leaf by then
        // yields null.
        for (var depth = 0; depth < 16 && cursor.ValueKind == JsonValueKind.Object; depth++)
        {
            switch (StringOf(cursor, "kind"))
            {
                case "NON_NULL":
                    around.Add("!");
                    break;
                case "LIST":
                    around.Add("]");
                    break;
                default:
                    // Any kind other than the two wrappers is treated as the named leaf, which
                    // must carry a string name.
                    if (StringOf(cursor, "name") is not { } name)
                    {
                        return null;
                    }

                    // Example: NON_NULL of LIST of OBJECT User gives around ["!","]"], Wrap turns
                    // that into "[User]!" and Name stays "User".
                    return new GraphQlTypeReference { Written = Wrap(name, around), Name = name };
            }

            // A missing ofType makes cursor a default element whose kind is not Object, so the
            // loop ends and null is returned.
            cursor = cursor.TryGetProperty("ofType", out var inner) ? inner : default;
        }

        return null;
    }

    private static string Wrap(string name, List<string> around)
    {
        var written = name;

        // Wrapping runs from the innermost wrapper outwards: for ["!","]"], index 1 gives
        // "[User]", then index 0 gives "[User]!".
        for (var index = around.Count - 1; index >= 0; index--)
        {
            written = around[index] == "]" ? $"[{written}]" : $"{written}!";
        }

        return written;
    }

    /// <summary>
    /// An absent, null or non-array property yields an empty sequence, so callers can select over
    /// it without checks.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement owner, string name) =>
        owner.TryGetProperty(name, out var items) && items.ValueKind == JsonValueKind.Array
            ? items.EnumerateArray()
            : System.Array.Empty<JsonElement>();

    /// <summary>
    /// The kind check comes first because TryGetProperty throws on non-object elements; numbers,
    /// booleans and JSON null all read as null.
    /// </summary>
    private static string StringOf(JsonElement owner, string name) =>
        owner.ValueKind == JsonValueKind.Object
            && owner.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
}
