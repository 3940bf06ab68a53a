namespace SylaZa.Domain.GraphQl;

/// <summary>An operation definition from a parsed document — Query, Mutation or Subscription — with its variable definitions, its directives, and its whole selection set. Composed, not inherited.</summary>
public sealed record GraphQlOperation
{
    /// <summary>The operation's root type: Query, Mutation or Subscription.</summary>
    public required GraphQlOperationKind Kind { get; init; }
    /// <summary>The operation's variable definitions (<c>$name</c> bindings), or empty when declared none.</summary>
    public IReadOnlyList<GraphQlVariableDefinition> Variables { get; init; } = Array.Empty<GraphQlVariableDefinition>();
    /// <summary>The directives on the operation (the spec allows directives at operation scope), or empty when there are none.</summary>
    public IReadOnlyList<GraphQlDirectiveNode> Directives { get; init; } = Array.Empty<GraphQlDirectiveNode>();
    /// <summary>The selection set — fields, inline fragments and fragment spreads in source order — or empty for a degenerate <c>query { }</c>.</summary>
    public required IReadOnlyList<GraphQlSelection> Selections { get; init; }
}
