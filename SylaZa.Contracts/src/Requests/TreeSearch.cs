namespace SylaZa.Contracts.Requests;

// What building a filtered listing produced: the search text, the matching items, and the ids of
// the folders shown opened.
public sealed record TreeSearch
{
    public required string Text { get; init; }

    public required IReadOnlyList<TreeItem> Items { get; init; }

    /// <summary>
    /// A set, so each opened folder id appears at most once.
    /// </summary>
    public required IReadOnlySet<Guid> Opened { get; init; }
}
