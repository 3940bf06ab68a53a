using System.Collections.Generic;

namespace SylaZa.Domain.GraphQl;

/// <summary>
/// One node of a query document: a field, a named fragment, an inline fragment
/// or a spread. Selections read top to bottom, indented by nesting.
/// </summary>
public sealed record GraphQlSelection
{
    /// <summary>Which of the four node kinds this is.</summary>
    public required GraphQlSelectionKind Kind { get; init; }

    /// <summary>
    /// The field or fragment name; <c>null</c> exactly on an inline fragment.
    /// </summary>
    public string Name { get; init; }

    /// <summary>Where in the source text this node was parsed from.</summary>
    public required GraphQlSpan Span { get; init; }

    /// <summary>The node's arguments, in document order.</summary>
    public IReadOnlyList<GraphQlArgumentNode> Arguments { get; init; } = System.Array.Empty<GraphQlArgumentNode>();

    /// <summary>The node's directives, in document order.</summary>
    public IReadOnlyList<GraphQlDirectiveNode> Directives { get; init; } = System.Array.Empty<GraphQlDirectiveNode>();

    /// <summary>The selections this node opens onto; empty on every leaf.</summary>
    public IReadOnlyList<GraphQlSelection> Selections { get; init; } = System.Array.Empty<GraphQlSelection>();
}

/// <summary>A range of text, from start to end.</summary>
public readonly record struct GraphQlSpan(int Start, int End);
