namespace SylaZa.Domain.GraphQl;

/// <summary>What an operation is.</summary>
public enum GraphQlOperationKind
{
    /// <summary>
    /// The three operation types a GraphQL document can declare.
    /// </summary>
    Query,
    Mutation,
    Subscription
}
