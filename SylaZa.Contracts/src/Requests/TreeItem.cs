namespace SylaZa.Contracts.Requests;

// One branch of the request tree as the tree renders it: id, kind, name, the request's method and
// URL, its child branches, how many requests it holds, and where in the name a search matched it.
public sealed record TreeItem
{
    public required Guid Id { get; init; }

    public required TreeItemKind Kind { get; init; }

    public required string Name { get; init; }

    public RequestMethod Method { get; init; }

    public string Url { get; init; } = "";

    // The branch's own children.
    public IReadOnlyList<TreeItem> Children { get; init; } = [];

    // How many requests the branch holds, and the range of Name the tree's search matched, if any.
    public int Requests { get; init; }

    /// <summary>
    /// Null when the search did not match this item's name; otherwise a range into Name, so it must
    /// fit Name's length.
    /// </summary>
    public Range? Highlight { get; init; }
}
