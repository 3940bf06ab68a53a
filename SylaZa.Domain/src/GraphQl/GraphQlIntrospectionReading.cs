namespace SylaZa.Domain.GraphQl;

/// <summary>The outcome of reading a GraphQL server's introspected schema out of its JSON result: the introspection query that was sent, the CLIENT-SIDE <see cref="GraphQlSchema"/> it lowers into (null when the JSON declared no <c>__schema</c>), and whatever the SERVER reported only as its own GraphQL errors envelope (null otherwise) — visible, never turned into a client error. Server-reported errors are one thing, an unreadable schema is another; the two are told apart here, not into an exception.</summary>
public sealed record GraphQlIntrospectionReading
{
    /// <summary>The standard GraphQL introspection query, exactly as it was sent.</summary>
    public string Introspection { get; init; }
    /// <summary>The lowered schema, or <see langword="null"/> when the JSON carried no readable <c>__schema</c>.</summary>
    public GraphQlSchema? Schema { get; init; }
    /// <summary>The server's own <c>errors</c> envelope as pretty JSON, or <see langword="null"/> when it reported none.</summary>
    public string? Errors { get; init; }
}
