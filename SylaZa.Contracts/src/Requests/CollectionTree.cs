namespace SylaZa.Contracts.Requests;

/// <summary>
///     The in-memory picture of the collections folder. <see cref="Items" /> is the
///     tree the UI renders.
///     <see cref="Places" /> is the same tree kept flat by Id, for the
///     questions that are asked by id without needing the tree walked.
/// </summary>
public sealed record CollectionTree
{
    public required IReadOnlyList<TreeItem> Items { get; init; }

    /// <summary>
    /// Empty unless set, so every id lookup misses. Whoever sets Items must fill this from the same
    /// items.
    /// </summary>
    public IReadOnlyDictionary<Guid, TreePlace> Places { get; init; } =
        new Dictionary<Guid, TreePlace>();

    /// <summary>
    ///     Where an unreadable file was moved aside during the load, or null
    ///     when every file loaded cleanly.
    /// </summary>
    public string? UnreadableFileMovedTo { get; init; }
}
