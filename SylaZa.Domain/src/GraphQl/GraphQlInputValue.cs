namespace SylaZa.Domain.GraphQl;

/// <summary>Внутренний вид <c>__InputValue</c>: аргумент или input-поле.</summary>
public sealed record GraphQlInputValue
{
    public required string Name { get; init; }

    /// <summary>
    /// Full type reference, including NonNull and List wrappers, which IsRequired inspects.
    /// </summary>
    public required GraphQlTypeReference Type { get; init; }

    public string? Description { get; init; }

    /// <summary>
    /// Kept as the raw default-value text from introspection, not a parsed value.
    /// </summary>
    public string? DefaultValue { get; init; }

    /// <summary>NonNull без default-значения — обязательный аргумент или поле input-объекта.</summary>
    public bool IsRequired => Type.IsNonNull && DefaultValue is null;
}
