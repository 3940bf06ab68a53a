namespace SylaZa.Domain.GraphQl;

/// <summary>What a type in a schema is, by what its definition is.</summary>
public enum GraphQlTypeKind
{
    /// <summary>
    /// The six kinds of named type a GraphQL schema can define.
    /// </summary>
    Scalar,
    Object,
    Interface,
    Union,
    Enum,
    InputObject
}
