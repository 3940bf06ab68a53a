namespace SylaZa.Domain.GraphQl;

/// <summary>
/// Документ — результат разбора query-строки: операции и именованные фрагменты.
/// </summary>
public sealed record GraphQlDocument
{
    /// <summary>
    /// Required, but may be empty when the parsed text holds only fragments.
    /// </summary>
    public required IReadOnlyList<GraphQlOperation> Operations { get; init; }

    /// <summary>
    /// Named fragments, referenced from operations by spread; defaults to empty.
    /// </summary>
    public IReadOnlyList<GraphQlFragment> Fragments { get; init; } = Array.Empty<GraphQlFragment>();
}
