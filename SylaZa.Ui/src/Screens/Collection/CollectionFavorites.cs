namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// What the window remembers between openings: the folders the person had favorited,
/// and whether the favorites panel was left closed.
/// </summary>
/// <remarks>
/// It is plain state. When it is restored or pruned, folders that no longer exist are dropped.
/// </remarks>
public sealed class CollectionFavorites
{
    /// <summary>The favorite folders, ordered as the person favorited them.</summary>
    public IReadOnlyList<Guid> Ids { get; private set; } = [];

    /// <summary>Whether the panel was left closed.</summary>
    public bool Closed { get; set; }

    /// <summary>Whether the <paramref name="id"/> is a favorite folder.</summary>
    public bool Holds(Guid id) => Ids.Contains(id);

    /// <summary>Favorites the <paramref name="id"/>, appended in the order it was favorited.</summary>
    /// <returns>Whether the list changed.</returns>
    public bool Add(Guid id)
    {
        // Each folder appears at most once, so adding one that is already a favorite changes
        // nothing.
        if (Holds(id)) return false;

        // A new array is built rather than changing the current one, so a list a caller already
        // read from Ids keeps its old contents. Appending keeps the list in the order things were
        // favorited.
        Guid[] next = [.. Ids, id];
        Ids = next.AsReadOnly();
        return true;
    }

    /// <summary>Unfavorites the <paramref name="id"/>.</summary>
    /// <returns>Whether the list changed.</returns>
    public bool Remove(Guid id)
    {
        if (!Holds(id)) return false;

        var next = Ids.Where(favorite => favorite != id).ToList();
        Ids = next.AsReadOnly();
        return true;
    }

    /// <summary>
    /// Keeps only the favorite folders for which <paramref name="isThere"/> holds.
    /// </summary>
    /// <returns>Whether the list changed.</returns>
    public bool KeepWhile(Func<Guid, bool> isThere)
    {
        ArgumentNullException.ThrowIfNull(isThere);
        // isThere may run twice per folder, once here and again below, so it should give the same
        // answer both times. An empty list returns false.
        if (Ids.All(isThere)) return false;

        var kept = Ids.Where(isThere).ToList();
        Ids = kept.AsReadOnly();
        return true;
    }

    /// <summary>
    /// Restores saved favorites and the panel state, keeping only the folders for which
    /// <paramref name="isThere"/> holds.
    /// </summary>
    public void Restore(IReadOnlyList<Guid> kept, bool closed, Func<Guid, bool> isThere)
    {
        ArgumentNullException.ThrowIfNull(kept);
        ArgumentNullException.ThrowIfNull(isThere);

        // Saved order is kept. An empty saved list restores no favorites.
        var restored = kept.Where(isThere).ToList();
        Ids = restored.AsReadOnly();
        // The panel state is restored even if every folder was dropped.
        Closed = closed;
    }

    /// <summary>Clears the favorites and marks the panel as not closed.</summary>
    public void Forget()
    {
        Ids = [];
        Closed = false;
    }
}
