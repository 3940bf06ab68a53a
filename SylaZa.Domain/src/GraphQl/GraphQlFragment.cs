namespace SylaZa.Domain.GraphQl;

/// <summary>Определение именованного фрагмента <c>fragment Name on TypeName { ... }</c>.</summary>
public sealed record GraphQlFragment
{
    /// <summary>
    /// Name used by fragment spreads to refer to this definition.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>Имя типа, к которому применим фрагмент (после <c>on</c>).</summary>
    public required string TypeCondition { get; init; }

    /// <summary>Координаты имени типа в исходной строке (после <c>on</c>) — для точечной подсветки ошибок.</summary>
    public required GraphQlSpan TypeConditionSpan { get; init; }

    /// <summary>
    /// Empty when the fragment has no directives; never null unless explicitly initialized so.
    /// </summary>
    public IReadOnlyList<GraphQlDirectiveNode> Directives { get; init; } = Array.Empty<GraphQlDirectiveNode>();

    /// <summary>
    /// Required; a fragment always carries its selection set, even if empty.
    /// </summary>
    public required IReadOnlyList<GraphQlSelection> Selections { get; init; }
}
