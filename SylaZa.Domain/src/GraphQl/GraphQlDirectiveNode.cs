namespace SylaZa.Domain.GraphQl;

/// <summary>
/// AST-узел директивы, использованной в документе (<c>@skip</c>, <c>@include</c>, кастомная).
/// Структурно отличается от <see cref="GraphQlDirective"/>, который описывает definition в schema —
/// этот узел — экземпляр директивы в текущем query/operation.
/// </summary>
public sealed record GraphQlDirectiveNode
{
    /// <summary>Имя директивы без ведущего <c>@</c> (например, <c>skip</c>, <c>myDirective</c>).</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Covers the directive in the source query text, used to point errors at the exact usage.
    /// </summary>
    public required GraphQlSpan Span { get; init; }

    /// <summary>Аргументы директивы (если есть).</summary>
    public IReadOnlyList<GraphQlArgumentNode> Arguments { get; init; } = Array.Empty<GraphQlArgumentNode>();
}
