using Jalronor.Sdk.Desktop.Sessions;
using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Sessions;

/* What the running copy keeps between starts: every tab open and which of
   them is showing, the collections the arborescence has expanded,
   the branch last picked, the command menu's mode, and the favorites
   sidebar's shut state. */
public sealed record RenromexSession
{
    /// <summary>
    /// A null here stands for an unset list; callers only ever see it through Favorites.
    /// </summary>
    private readonly IReadOnlyList<Guid>? favorites;

    /* A collection's scope key: its id in the standard dashed form. */
    public static string ScopeOf(Guid collection) => collection.ToString("D");

    /* The tabs and which of them is showing, in the SDK's vocabulary. */
    public required EditorSession<RenromexTab> Editor { get; init; }

    /* Compared position by position. */
    public IReadOnlyList<Guid> Expanded
    {
        get => expanded;
        init => expanded = value;
    }
    /// <summary>
    /// Starts empty, so a session built without Expanded compares and hashes as holding no
    /// collections.
    /// </summary>
    private readonly IReadOnlyList<Guid> expanded = Array.Empty<Guid>();

    /* The branch last picked, whichever kind. */
    public Guid? Selected { get; init; }

    /* The command menu's mode. */
    public RequestLabel RequestLabel { get; init; }

    /* The sidebar's favorites, in the order named; none when unset. */
    public IReadOnlyList<Guid> Favorites
    {
        // A null list reads as empty, so a session with favorites unset equals and hashes like one
        // with an empty list.
        get => favorites ?? Array.Empty<Guid>();
        init => favorites = value;
    }

    /* Whether the favorites block is shut; off by default. */
    public bool FavoritesClosed { get; init; }

    /* Equality compares the lists by their contents, not their references. */
    public bool Equals(RenromexSession? other) =>
        other is not null
        && Editor.Equals(other.Editor)
        && Expanded.SequenceEqual(other.Expanded)
        && Selected == other.Selected
        && RequestLabel == other.RequestLabel
        && Favorites.SequenceEqual(other.Favorites)
        && FavoritesClosed == other.FavoritesClosed;

    /// <summary>
    /// Must agree with Equals. The lists are hashed element by element rather than by reference, so
    /// two sessions with equal contents hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Editor);
        hash.Add(Selected);
        hash.Add(RequestLabel);
        hash.Add(FavoritesClosed);
        // Order counts here as in SequenceEqual, so the same ids in another order give another
        // hash.
        foreach (var id in Expanded)
            hash.Add(id);
        foreach (var id in Favorites)
            hash.Add(id);
        return hash.ToHashCode();
    }

    /* A new running copy's, with a fresh editor session. */
    public static RenromexSession Fresh { get; } = new() { Editor = EditorSession<RenromexTab>.Fresh };
}
