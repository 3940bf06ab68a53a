namespace SylaZa.Domain.GraphQl;

/// <summary>One named GraphQL type from an introspected schema: its kind and name, and then — per kind — whichever of its detail an object or interface has (<see cref="Fields"/>), an input object (<see cref="InputFields"/>), an enum (<see cref="EnumValues"/>), an interface's implementers or a union's members (<see cref="PossibleTypes"/>), and a type that IMPLEMENTS interfaces (<see cref="Interfaces"/>). The per-kind lists default to empty where a kind carries no such detail. Composed, not inherited.</summary>
public sealed record GraphQlNamedType
{
    /// <summary>The <c>__typename</c> meta-field, selectable on any composite type.</summary>
    public const string TypeNameField = "__typename";
    /// <summary>
    /// Per-kind predicates below depend on this; a kind outside Scalar, Enum, Object, Interface,
    /// Union or InputObject is neither leaf, composite nor input.
    /// </summary>
    public required GraphQlTypeKind Kind { get; init; }
    /// <summary>
    /// Compared ordinally by Field lookups elsewhere; a leading double underscore marks the type as
    /// an introspection meta-type, so __Type and __Schema are filtered by name alone.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// Optional; null when the schema gave no description, so callers should not assume an empty
    /// string.
    /// </summary>
    public string? Description { get; init; }
    /// <summary>An object or interface's fields (arguments included), or empty for a kind that carries none.</summary>
    public IReadOnlyList<GraphQlField> Fields { get; init; } = Array.Empty<GraphQlField>();
    /// <summary>An input object's fields, or empty for a kind that carries none.</summary>
    public IReadOnlyList<GraphQlInputValue> InputFields { get; init; } = Array.Empty<GraphQlInputValue>();
    /// <summary>An enum's values, or empty for a kind that carries none.</summary>
    public IReadOnlyList<GraphQlEnumValue> EnumValues { get; init; } = Array.Empty<GraphQlEnumValue>();
    /// <summary>The interfaces an object or interface implements, as their names.</summary>
    public IReadOnlyList<string> Interfaces { get; init; } = Array.Empty<string>();
    /// <summary>For an interface: its implementing types. For a union: its member types. Empty otherwise.</summary>
    public IReadOnlyList<string> PossibleTypes { get; init; } = Array.Empty<string>();

    /// <summary>True for a scalar or an enum — the types a selection can END on, with no sub-selection of their own.</summary>
    public bool IsLeaf => Kind is GraphQlTypeKind.Scalar or GraphQlTypeKind.Enum;

    /// <summary>True for a type a selection must go DOWN through — an object, an interface or a union — carrying a braced sub-selection of its own.</summary>
    public bool IsComposite => Kind is GraphQlTypeKind.Object or GraphQlTypeKind.Interface or GraphQlTypeKind.Union;

    /// <summary>True for a type an ARGUMENT may be built from rather than a selection — a scalar, an enum or an input object.</summary>
    public bool IsInput => Kind is GraphQlTypeKind.Scalar or GraphQlTypeKind.Enum or GraphQlTypeKind.InputObject;

    /// <summary>The field a type's selection may descend through to, by exact (case-sensitive) name; null when the type has no such field.</summary>
    public GraphQlField? Field(string name) =>
        Fields.FirstOrDefault(field => string.Equals(field.Name, name, StringComparison.Ordinal));

    /// <summary><see langword="true"/> for an introspection meta-type — one whose name begins <c>__</c>, as <c>__Type</c>/<c>__Schema</c>/<c>__Directive</c> do.</summary>
    public bool IsIntrospection => Name.StartsWith("__", StringComparison.Ordinal);
}
