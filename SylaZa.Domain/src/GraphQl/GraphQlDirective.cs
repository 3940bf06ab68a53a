namespace SylaZa.Domain.GraphQl;

/// <summary>Внутренний вид <c>__Directive</c> introspection.</summary>
public sealed record GraphQlDirective
{
    public required string Name { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so consumers can enumerate arguments without a
    /// null check.
    /// </summary>
    public IReadOnlyList<GraphQlInputValue> Arguments { get; init; } = Array.Empty<GraphQlInputValue>();

    /// <summary>Список из <c>DirectiveLocation</c> enum (QUERY, MUTATION, FIELD, ...).</summary>
    public IReadOnlyList<string> Locations { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Null when the schema gives no description.
    /// </summary>
    public string? Description { get; init; }
}
