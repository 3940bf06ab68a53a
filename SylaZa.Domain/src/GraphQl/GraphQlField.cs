namespace SylaZa.Domain.GraphQl;

/// <summary>
/// Внутренний вид <c>__Field</c> introspection-типа. Используется в <see cref="GraphQlTypeDefinition"/> для
/// каждого поля (root Query/Mutation/Subscription у OBJECT/INTERFACE).
/// </summary>
public sealed record GraphQlField
{
    /// <summary>
    /// Field name as reported by introspection, matched against selections in the query.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>Полная type-reference на возвращаемое значение (с NonNull/List обёртками).</summary>
    public required GraphQlTypeReference Type { get; init; }

    /// <summary>Аргументы field'а.</summary>
    public IReadOnlyList<GraphQlInputValue> Arguments { get; init; } = Array.Empty<GraphQlInputValue>();

    /// <summary>
    /// Null when the schema gives no description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// When true, DeprecationReason may still be null if the server gave no reason.
    /// </summary>
    public bool IsDeprecated { get; init; }

    public string? DeprecationReason { get; init; }
}
