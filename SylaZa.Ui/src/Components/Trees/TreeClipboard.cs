using Jalronor.Sdk.Desktop.Confirmations;

namespace SylaZa.Ui.Components.Trees;

/// <summary>
///     The tree's clipboard - what's been cut or copied, for moving or copying somewhere else.
/// </summary>
/// <remarks>
///     Registered as a scoped service. It remembers the collection the items were cut or copied out of, and whether
///     they were cut or copied.
/// </remarks>
internal sealed class TreeClipboard
{
    /// <summary>
    ///     The collection the items are to be cut or copied out of.
    /// </summary>
    public Guid? Collection
    {
        get;
        private set;
    }

    /// <summary>
    ///     Whether it's to be cut out of it - moving them - rather than copied.
    /// </summary>
    public bool IsCut
    {
        get;
        private set;
    }

    /// <summary>
    ///     Whether there're no items held, so there's nothing to be pasted.
    /// </summary>
    public bool IsEmpty => Items.Count == 0;

    /// <summary>
    ///     The items, in the order they were cut or copied in.
    /// </summary>
    public IReadOnlyList<Guid> Items
    {
        get;
        private set;
    } = [];

    /// <summary>
    ///     Cuts some items out of a collection - to be pasted somewhere else, as to be moved there.
    /// </summary>
    /// <param name="collection">The collection the items are in.</param>
    /// <param name="items">The items, that're to be cut.</param>
    public void Cut(Guid collection, IReadOnlyList<Guid> items) => Keep(collection, items, true);

    /// <summary>
    ///     Copies some items out of a collection - to be pasted somewhere else, as to be copied there.
    /// </summary>
    /// <param name="collection">The collection the items are in.</param>
    /// <param name="items">The items, that're to be copied.</param>
    public void Copy(Guid collection, IReadOnlyList<Guid> items) => Keep(collection, items, false);

    /// <summary>
    ///     Lets go of anything that's been cut or copied.
    /// </summary>
    public void Clear() => Keep(collection: null, items: [], false);

    /// <summary>
    ///     Keeps what's been cut or copied, and where from.
    /// </summary>
    /// <param name="collection">The collection the items are in, if there're any.</param>
    /// <param name="items">The items cut or copied, or none.</param>
    /// <param name="cut">Whether it's to be cut out of it rather than copied.</param>
    private void Keep(Guid? collection, IReadOnlyList<Guid> items, bool cut)
    {
        // A null list throws before anything is changed, so the clipboard is never left half
        // updated.
        ArgumentNullException.ThrowIfNull(items);

        // All three values are replaced together; a new cut or copy drops whatever was held
        // before, even from another collection.
        Collection = collection;
        // The items are copied into a new list, so changes the caller makes to its own list later
        // are not seen here.
        Items = [..items];
        IsCut = cut;
    }

    /// <summary>
    ///     Which of a collection's items have been cut and are waiting to be pasted somewhere else.
    /// </summary>
    /// <param name="collection">The collection to be showing the items of.</param>
    /// <returns>The items that've been cut out of it - none if they were copied, or came from another collection.</returns>
    public IReadOnlyList<Guid> CutIn(Guid collection) =>
        IsCut && Collection == collection ? Items : [];
}
