using System.Collections.Immutable;
using Microsoft.AspNetCore.Components;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// Turns collection items into tree nodes.
/// </summary>
/// <remarks>
/// This is a per-screen cache. Once a node has been built, it's handed back as
/// the same instance until the data underneath it changes, so the tree has a
/// stable identity to diff against instead of a fresh value on every render.
/// Carry one of these across renders; throw it away when the screen's state resets.
/// </remarks>
internal sealed class CollectionTreeNodes
{
    /// <summary>The key the favorites section is pinned under.</summary>
    public const string FavoritesKey = "favorites";

    /// <summary>What keeps a favorite's key clear of the item it points at.</summary>
    private const string FavoritePrefix = "favorite:";

    /// <summary>Nothing loaded in yet.</summary>
    private static readonly IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> NoChildren =
        Array.Empty<Jalronor.Sdk.Ui.Components.Trees.TreeItem>();

    /// <summary>Draws the leading marker for each node.</summary>
    private readonly Func<TreeItem, RenderFragment> _before;

    /// <summary>The favorites section built last time.</summary>
    private (string favorite, IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>? children,
        Jalronor.Sdk.Ui.Components.Trees.TreeItem node)? _group;

    /// <summary>Nodes already built, per item and whether it is waiting to be cut.</summary>
    private readonly Dictionary<(Guid, bool), (TreeItem Item, RequestLabel Label,
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>? Children,
        Jalronor.Sdk.Ui.Components.Trees.TreeItem Node)> _made = new();

    /// <summary>Folders already laid out, with the children each was built over.</summary>
    private readonly Dictionary<Guid, IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>> _laidOut = new();

    /// <summary>Nodes already built inside a favorites section, per key.</summary>
    private readonly Dictionary<string, (TreeItem Item, bool Muted, RequestLabel Label,
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>? Children,
        Jalronor.Sdk.Ui.Components.Trees.TreeItem Node)> _favoritesMade = new(StringComparer.Ordinal);

    /// <summary>The favorites folders the person has opened, as their paths.</summary>
    private IReadOnlySet<string> _favoritesExpanded = ImmutableHashSet<string>.Empty;

    /// <summary>Creates an empty cache.</summary>
    /// <param name="before">Draws the leading marker for each node.</param>
    public CollectionTreeNodes(Func<TreeItem, RenderFragment> before)
    {
        // Every request node calls this delegate, so it is checked once here rather than on every
        // build.
        ArgumentNullException.ThrowIfNull(before);
        _before = before;
    }

    /// <summary>The key a node is shown under.</summary>
    /// <param name="id">The item the node stands for.</param>
    public static string KeyOf(Guid id) => id.ToString();

    /// <summary>
    /// The key a node shows under inside the favorites section.
    /// </summary>
    /// <param name="favorite">The favorite the section is for.</param>
    /// <remarks>
    /// A tree expects each key once, so an item shown again under a favorite
    /// gets a key of its own.
    /// </remarks>
    public static string FavoriteKeyOf(Guid favorite) =>
        $"{FavoritePrefix}{favorite}";

    /// <summary>
    /// The key a node shows under inside the favorites section.
    /// </summary>
    /// <param name="favorite">The favorite the section is for.</param>
    /// <param name="item">The item the node stands for.</param>
    public static string FavoriteKeyOf(Guid favorite, Guid item) =>
        item == favorite ? FavoriteKeyOf(favorite) :
        $"{FavoritePrefix}{favorite}:{item}";

    /// <summary>Whether a key belongs to the favorites section.</summary>
    /// <param name="key">The key to test.</param>
    public static bool IsInTheFavorites(string? key) =>
        key is FavoritesKey || key?.StartsWith(FavoritePrefix, StringComparison.Ordinal) == true;

    /// <summary>The item a key stands for, or <c>null</c> when it isn't one.</summary>
    /// <param name="key">A key from a previous build.</param>
    /// <remarks>
    /// Inside the favorites section the last item in the key is the item. The
    /// first one names the favorite that exposed it.
    /// </remarks>
    public static Guid? IdOf(string? key) =>
        key is null ? null :
        key.StartsWith(FavoritePrefix, StringComparison.Ordinal)
            ? Guid.TryParse(key.AsSpan(key.LastIndexOf(':') + 1), out var at) ? at : null
            : Guid.TryParse(key, out var id) ? id : null;

    /// <summary>Builds the nodes for a tree.</summary>
    /// <param name="model">The collection being shown.</param>
    /// <param name="expanded">The ids of the folders the person has opened.</param>
    /// <param name="cut">The ids waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    public IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> Of(CollectionTreeModel model,
        IReadOnlySet<Guid> expanded, IReadOnlyList<Guid> cut, RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(expanded);
        ArgumentNullException.ThrowIfNull(cut);

        // The walk starts at the root, which is never muted itself; muting comes only from ids in
        // cut.
        return LaidOut(model, null, expanded, cut, label, false);
    }

    /// <summary>Builds the shallow nodes for a flat result list.</summary>
    public IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> Of(TreeSearch search,
        IReadOnlyList<Guid> cut, RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(search);
        ArgumentNullException.ThrowIfNull(cut);
        return Found(search.Items, cut, label, false);
    }

    /// <summary>
    /// Drops every node built so far.
    /// </summary>
    public void Forget() { _made.Clear(); _laidOut.Clear(); _favoritesMade.Clear(); _group = null; _favoritesExpanded = ImmutableHashSet<string>.Empty; }

    /// <summary>
    /// Builds, or hands back unchanged, the favorites section pinned above the tree, with the keys
    /// shown open inside it; <c>null</c> when no favorite is in the collection any more.
    /// </summary>
    /// <param name="model">The collection being shown.</param>
    /// <param name="favorites">The favorite ids, in the order they were added.</param>
    /// <param name="open">Whether the section itself is open.</param>
    /// <param name="title">What the section is titled.</param>
    /// <param name="expanded">The ids of the opened folders.</param>
    /// <param name="cut">The ids waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    public (Jalronor.Sdk.Ui.Components.Trees.TreeItem Root, IReadOnlySet<string> Opened)? FavoritesOf(
        CollectionTreeModel model, IReadOnlyList<Guid> favorites, bool open, string title,
        IReadOnlySet<Guid> expanded, IReadOnlyList<Guid> cut, RequestLabel label)
    {
        var keys = new HashSet<string>(StringComparer.Ordinal);
        var shown = new List<Jalronor.Sdk.Ui.Components.Trees.TreeItem>(favorites.Count);
        foreach (var favorite in favorites)
        {
            // The item is read from the branch of its parent, where the model keeps it.
            if (model.Find(favorite) is not { } place) continue;
            var parent = place.Ancestors.Count > 0 ? place.Ancestors[^1] : (Guid?)null;
            if (model.BranchOf(parent)?.FirstOrDefault(item => item.Id == favorite) is not { } found) continue;
            shown.Add(FavoriteNode(model, favorite, found, cut.Contains(favorite), expanded, cut, label, keys));
        }

        if (shown.Count == 0)
        {
            _group = null;
            return null;
        }

        if (open) keys.Add(FavoritesKey);
        // The same children, title and node come back while every favorite node is the same
        // instance, so the tree sees an unchanged section.
        var children = _group is { children: { } before } && before.SequenceEqual(shown, ReferenceEqualityComparer.Instance)
            ? before
            : shown;
        var node = _group is { } kept && kept.favorite == title && ReferenceEquals(kept.children, children)
            ? kept.node
            : new Jalronor.Sdk.Ui.Components.Trees.TreeItem { Key = FavoritesKey, Label = title, Icon = "nodes/star", Children = children };
        _group = (title, children, node);
        if (!keys.SetEquals(_favoritesExpanded)) _favoritesExpanded = keys;
        return (node, _favoritesExpanded);
    }

    /// <summary>Builds, or hands back unchanged, one node inside a favorites section.</summary>
    /// <param name="favorite">The favorite the section is for.</param>
    /// <param name="item">The item the node stands for.</param>
    /// <param name="muted">Whether <paramref name="item"/> is waiting to be cut.</param>
    /// <param name="expanded">The ids of the opened folders.</param>
    /// <param name="cut">The ids waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    /// <param name="keys">Collects the key of each folder shown open.</param>
    Jalronor.Sdk.Ui.Components.Trees.TreeItem FavoriteNode(CollectionTreeModel model, Guid favorite, TreeItem item,
        bool muted, IReadOnlySet<Guid> expanded, IReadOnlyList<Guid> cut, RequestLabel label, HashSet<string> keys)
    {
        var key = FavoriteKeyOf(favorite, item.Id);
        var made = _favoritesMade.TryGetValue(key, out var m) ? m : default;
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>? children = null;
        Jalronor.Sdk.Ui.Components.Trees.TreeItem? parent = null;
        if (item.Kind == TreeItemKind.Folder)
        {
            // A folder always gets a non-null list, even when closed or empty, so that it is built
            // as a folder rather than as a request node.
            children = NoChildren;
            if (expanded.Contains(item.Id))
            {
                // Only folders that are open are recorded, under their favorites key rather than
                // their id.
                keys.Add(key);
                if (model.BranchOf(item.Id) is { } under)
                {
                    var shown = new Jalronor.Sdk.Ui.Components.Trees.TreeItem[under.Count];
                    for (var i = 0; i < shown.Length; i++)
                    {
                        shown[i] = FavoriteNode(model, favorite, under[i],
                            muted || cut.Contains(under[i].Id), expanded, cut, label, keys);
                    }

                    // Handing back the earlier list when every child is the same instance keeps
                    // the ReferenceEquals test below true, so an unchanged favorites folder comes
                    // back as the same node and its parents can be reused in turn.
                    children = made.Children is not null && made.Children.SequenceEqual(shown, ReferenceEqualityComparer.Instance)
                        ? made.Children
                        : shown;
                }
            }
        }

        // Reuse needs the same item, the same muting and the very same children list; when
        // children and made.Children are both null it also needs the same label, since a folder's
        // label is its name alone.
        if (made.Node is not null &&
            made.Item == item && made.Muted == muted &&
            (children is not null || made.Label == label) &&
            ReferenceEquals(made.Children, children))
        {
            return made.Node;
        }

        parent = children is null
            ? RequestNode(item, muted, label) with { Key = key }
            : new Jalronor.Sdk.Ui.Components.Trees.TreeItem
            {
                Key = key,
                Label = item.Name,
                Icon = "nodes/folder",
                Muted = muted,
                Children = children
            };
        // Favorites entries are keyed by string so the same item can be cached once per favorite
        // it appears under.
        _favoritesMade[key] = (item, muted, label, children, parent);
        return parent;
    }

    /// <summary>Builds, or hands back unchanged, one folder's children.</summary>
    /// <param name="model">The collection being shown.</param>
    /// <param name="folder">The folder, or <c>null</c> for the root.</param>
    /// <param name="expanded">The ids of the folders the person has opened.</param>
    /// <param name="cut">The ids waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    /// <param name="muted">Whether the whole branch is waiting to be cut.</param>
    IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> LaidOut(CollectionTreeModel model, Guid? folder,
        IReadOnlySet<Guid> expanded, IReadOnlyList<Guid> cut, RequestLabel label, bool muted)
    {
        // A folder the model has no branch for is laid out as empty.
        var items = model.BranchOf(folder) ?? [];
        var nodes = new Jalronor.Sdk.Ui.Components.Trees.TreeItem[items.Count];
        // The root has no id, so it is cached under Guid.Empty.
        var key = folder ?? Guid.Empty;
        var cached = _laidOut.GetValueOrDefault(key);
        var same = cached?.Count == nodes.Length;
        for (var i = 0; i < nodes.Length; i++)
        {
            var item = items[i];
            // Muting flows down: once a folder is waiting to be cut, everything under it is dimmed
            // too, whether or not its own id is in cut.
            var branchMuted = muted || cut.Contains(item.Id);
            nodes[i] = item.Kind == TreeItemKind.Folder
                ? NodeOf(item, branchMuted, label,
                    expanded.Contains(item.Id) && model.BranchOf(item.Id) is not null
                        ? LaidOut(model, item.Id, expanded, cut, label, branchMuted)
                        : NoChildren)
                : NodeOf(item, branchMuted, label, null);
            // The cached list is reused only if it has the same length and every slot holds the
            // very same node. One rebuilt child anywhere means a fresh array, which in turn
            // changes the parent folder's node.
            same = same && ReferenceEquals(cached![i], nodes[i]);
        }

        if (same)
        {
            // Returning the cached array rather than the new one is what lets NodeOf see
            // ReferenceEquals children for an unchanged folder and hand back its old node.
            return cached!;
        }

        _laidOut[key] = nodes;
        return nodes;
    }

    /// <summary>Builds the nodes for a flat result list, one level deep.</summary>
    /// <param name="items">The matched items, already ordered and framed.</param>
    /// <param name="cut">The ids waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    /// <param name="muted">Whether the whole branch is waiting to be cut.</param>
    IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> Found(IReadOnlyList<TreeItem> items,
        IReadOnlyList<Guid> cut, RequestLabel label, bool muted)
    {
        var nodes = new Jalronor.Sdk.Ui.Components.Trees.TreeItem[items.Count];
        for (var i = 0; i < nodes.Length; i++)
        {
            var item = items[i];
            var branchMuted = muted || cut.Contains(item.Id);
            // Search results are built fresh every call with no caching. Folders recurse over the
            // children the search supplies rather than over the model, and their key is the plain
            // item key.
            nodes[i] = item.Kind != TreeItemKind.Folder
                ? RequestNode(item, branchMuted, label) with { Highlight = item.Highlight }
                : new Jalronor.Sdk.Ui.Components.Trees.TreeItem
                {
                    Key = KeyOf(item.Id), Label = item.Name, Highlight = item.Highlight,
                    Icon = "nodes/folder", Muted = branchMuted,
                    Children = Found(item.Children, cut, label, branchMuted)
                };
        }

        return nodes;
    }

    /// <summary>Builds one node, reusing the previous one when nothing has changed.</summary>
    /// <param name="item">What the node stands for.</param>
    /// <param name="muted">Whether it is waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    /// <param name="children">The children a folder was laid out with, <c>null</c> for anything else.</param>
    Jalronor.Sdk.Ui.Components.Trees.TreeItem NodeOf(TreeItem item, bool muted, RequestLabel label,
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>? children)
    {
        // The cache is keyed by id and muting together, so cutting and then un-cutting an item
        // finds its earlier node again. An entry whose item no longer matches counts as absent.
        var made = _made.TryGetValue((item.Id, muted), out var m) && m.Item == item
            ? m : default;
        // A folder's node has no title from the label, so a label change only forces a rebuild
        // when children is null; folders are judged by their children list alone.
        if (made.Node is not null && (children is not null || made.Label == label) &&
            ReferenceEquals(made.Children, children))
        {
            return made.Node;
        }

        var node = children is null
            ? RequestNode(item, muted, label)
            : new Jalronor.Sdk.Ui.Components.Trees.TreeItem
            {
                Key = KeyOf(item.Id),
                Label = item.Name,
                Icon = "nodes/folder",
                Muted = muted,
                Children = children
            };
        _made[(item.Id, muted)] = (item, label, children, node);
        return node;
    }

    /// <summary>Builds a node for an item that has no children to lay out.</summary>
    /// <param name="item">What the node stands for.</param>
    /// <param name="muted">Whether it is waiting to be cut.</param>
    /// <param name="label">What a request is titled after.</param>
    Jalronor.Sdk.Ui.Components.Trees.TreeItem RequestNode(TreeItem item, bool muted, RequestLabel label) => new()
    {
        Key = KeyOf(item.Id),
        Label = TreeLabels.LabelOf(item, label),
        Title = TreeLabels.TitleOf(item, label),
        Before = _before(item),
        Muted = muted
    };
}
