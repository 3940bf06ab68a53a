namespace SylaZa.Contracts.Requests;

// Where something sits in the tree: what it is, and the folders holding it, outermost first (empty
// at the very top). Parent is the innermost of those folders, Depth how many there are. Method and
// Url only mean anything for a request.
public sealed record TreePlace
{
    public required Guid Id { get; init; }

    public required TreeItemKind Kind { get; init; }

    public required string Name { get; init; }

    public required IReadOnlyList<Guid> Ancestors { get; init; }

    public int Height { get; init; }

    public int Requests { get; init; }

    public RequestMethod Method { get; init; }

    public string Url { get; init; }

    /// <summary>
    /// Ancestors [A, B] gives Parent B and Depth 2, while an empty list gives a null Parent and
    /// Depth 0.
    /// </summary>
    public Guid? Parent => Ancestors.Count is 0 ? null : Ancestors[^1];

    public int Depth => Ancestors.Count;
}
