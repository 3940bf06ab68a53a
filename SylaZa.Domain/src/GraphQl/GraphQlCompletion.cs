/*
 * Immutable records hold a GraphQL completion result: a start position with its options, each
 * pairing display and insert text with a kind.
 */
namespace SylaZa.Domain.GraphQl;

public sealed record GraphQlCompletion
{
    public required int Start { get; init; }

    public required IReadOnlyList<GraphQlCompletionOption> Options { get; init; }
}

public sealed record GraphQlCompletionOption
{
    public required string Label { get; init; }

    public required string Insert { get; init; }

    public required GraphQlCompletionKind Kind { get; init; }

    /// <summary>
    /// Type and Description may be null; IsDeprecated is false unless set.
    /// </summary>
    public string? Type { get; init; }

    public string? Description { get; init; }

    public bool IsDeprecated { get; init; }
}
