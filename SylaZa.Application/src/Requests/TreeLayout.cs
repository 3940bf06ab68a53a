using System.Collections.Immutable;
using System.Globalization;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>The content tree of one collection item by item: folders and requests,
/// each under the folder that holds it, the position each of its siblings keeps.</summary>
internal sealed class TreeLayout
{
    /// <summary>
    /// Children by the key of their container; the root's children sit under Guid.Empty, since
    /// KeyOf maps a null container to the default Guid.
    /// </summary>
    private readonly Dictionary<Guid, List<IContentItem>> _children = [];
    private readonly Dictionary<Guid, IContentItem> _items = [];
    /// <summary>
    /// Filled lazily by MeasureOf and never cleared, so a layout is only right for the content it
    /// was built from.
    /// </summary>
    private readonly Dictionary<Guid, (int height, int requests)> _measures = [];

    /// <summary>Lays the content out; a request contained by a folder the content
    /// does not hold is no part of it.</summary>
    public TreeLayout(CollectionContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        foreach (IContentItem item in content.Folders.Cast<IContentItem>().Concat(content.Requests))
        {
            // A later item with the same key replaces the earlier one here, yet both stay in their
            // container's child list.
            _items[item.Key] = item;

            // An item whose container the content does not hold still gets a child list under that
            // key, one no walk from the root ever reaches.
            Guid under = KeyOf(item.Container?.Value);
            if (!_children.TryGetValue(under, out List<IContentItem>? siblings))
            {
                siblings = [];
                _children[under] = siblings;
            }

            siblings.Add(item);
        }

        // Every child list is in the order the domain alone has fixed.
        foreach (List<IContentItem> siblings in _children.Values)
        {
            // Items of equal position keep no promised order, since List.Sort is not stable.
            siblings.Sort((one, other) => one.Position.CompareTo(other.Position));
        }
    }

    /// <summary>Whether the content holds the folder: the root always is; a held
    /// folder is one; an item no longer held is none.</summary>
    public bool Holds(Guid? folder) =>
        !folder.HasValue || _items.GetValueOrDefault(folder.Value) is Folder;

    /// <summary>The items of a folder, expanded folders unfolded when whole; none
    /// for an item no longer held.</summary>
    public IReadOnlyList<TreeItem> Items(Guid? folder, IReadOnlySet<Guid> expanded, bool whole)
    {
        ArgumentNullException.ThrowIfNull(expanded);

        // A folder with no children and one the content does not hold both come back as an empty
        // list.
        if (!_children.TryGetValue(KeyOf(folder), out List<IContentItem>? siblings))
        {
            return [];
        }

        var items = new TreeItem[siblings.Count];
        for (int i = 0; i < items.Length; i++)
        {
            // Anything not a Folder is cast to ApiRequest, so the content may hold only these two
            // kinds.
            items[i] = siblings[i] is Folder child
                ? FolderItem(
                    child,
                    whole || expanded.Contains(child.Id.Value)
                        ? Items(child.Id.Value, expanded, whole)
                        : [])
                : RequestItem((ApiRequest)siblings[i]);
        }

        return items;
    }

    /// <summary>The place of every item the content holds, by its key.</summary>
    public IReadOnlyDictionary<Guid, TreePlace> Places()
    {
        var places = new Dictionary<Guid, TreePlace>(_items.Count);
        // The walk starts at the root, so items under a container the content does not hold get no
        // place.
        Place(null, [], places);
        return places;
    }

    /// <summary>The places of the items given, of their whole chain of folders, and
    /// of the folders given with theirs; what the content no longer holds is none.
    /// What a change touches and what a folder's display is set by go by these.</summary>
    public IReadOnlyDictionary<Guid, TreePlace> PlacesAround(
        IEnumerable<Guid> items, IEnumerable<Guid?> folders)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(folders);

        var places = new Dictionary<Guid, TreePlace>();
        foreach (Guid key in items)
        {
            // An item whose chain runs through a folder the content does not hold has no
            // ancestors, and is passed over.
            if (!_items.ContainsKey(key) || AncestorsOf(key) is not { } ancestors)
            {
                continue;
            }

            places[key] = PlaceOf(_items[key], ancestors);
            // Entering the item itself places its whole subtree; for a request this finds no
            // children and adds nothing.
            Place(key, [.. ancestors, key], places);
        }

        foreach (Guid? folder in folders)
        {
            // Climbs from the folder to the root, stopping at the root or at the first key the
            // content does not hold; a null folder, or one whose chain the content does not hold
            // whole, adds nothing.
            for (Guid? place = folder; place is { } at && _items.TryGetValue(at, out IContentItem? item) && AncestorsOf(at) is { } ancestors;
                 place = item.Container?.Value)
            {
                places[at] = PlaceOf(item, ancestors);
            }
        }

        return places;
    }

    /// <summary>The requests under a folder, every folder of theirs entered;
    /// the root's the walk of all.</summary>
    public IReadOnlyList<Guid> RequestsUnder(Guid? folder)
    {
        var requests = new List<Guid>();

        void Gather(Guid? holder)
        {
            foreach (IContentItem item in _children.GetValueOrDefault(KeyOf(holder)) ?? [])
            {
                if (item is Folder child)
                {
                    Gather(child.Id.Value);
                    continue;
                }

                // Requests come in tree order, depth first, each folder's requests where the
                // folder stands among its siblings.
                requests.Add(item.Key);
            }
        }

        Gather(folder);
        return requests;
    }

    /// <summary>The search of the tree for the text and label given: the tree the
    /// text matches, a folder whose name matches shown whole, the folders open on
    /// the way, every hit; none when the text is empty. The text is read as the
    /// culture given reads it. <paramref name="cancellationToken" /> is looked at
    /// a few hundred items apart, so an abandoned search stops.</summary>
    public TreeSearch Search(string text, RequestLabel label, CultureInfo culture, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(culture);

        var opened = new HashSet<Guid>();
        var looked = 0;

        IReadOnlyList<TreeItem> Found(Guid? folder)
        {
            var found = new List<TreeItem>();
            foreach (IContentItem item in _children.GetValueOrDefault(KeyOf(folder)) ?? [])
            {
                // Counts every item looked at across the whole recursion, so the token is checked
                // on the 256th, 512th and so on.
                if (++looked % 256 == 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (item is Folder child)
                {
                    Range? name = Find(culture, child.Name, text);
                    // A folder whose name matches is shown whole and its children are not
                    // searched, so no hit inside it is highlighted.
                    IReadOnlyList<TreeItem> inside = name is null
                        ? Found(child.Id.Value)
                        : Whole(child.Id.Value);
                    if (name is not null || inside.Count > 0)
                    {
                        opened.Add(child.Id.Value);
                        found.Add(FolderItem(child, inside) with { Highlight = name });
                    }
                }
                else if (item is ApiRequest request)
                {
                    TreeItem shown = RequestItem(request);
                    Range? hit = Find(culture, TreeLabels.LabelOf(shown, label), text);
                    // The label is matched first; only with the Name label is a match on the URL
                    // also taken, with no highlight.
                    if (hit is null && (label != RequestLabel.Name || Find(culture, request.Url, text) is null))
                    {
                        continue;
                    }

                    found.Add(shown with { Highlight = hit });
                }
            }

            return found;
        }

        IReadOnlyList<TreeItem> Whole(Guid folder)
        {
            IReadOnlyList<TreeItem> whole = Items(folder, ImmutableHashSet<Guid>.Empty, whole: true);
            Open(whole);
            return whole;
        }

        void Open(IReadOnlyList<TreeItem> items)
        {
            foreach (TreeItem item in items)
            {
                if (item.Kind == TreeItemKind.Folder)
                {
                    opened.Add(item.Id);
                    Open(item.Children);
                }
            }
        }

        // Empty text finds nothing rather than everything.
        IReadOnlyList<TreeItem> items = text.Length is 0 ? [] : Found(null);

        // Checked once more so a search cancelled after the last periodic check still throws
        // rather than returning.
        cancellationToken.ThrowIfCancellationRequested();
        return new TreeSearch { Text = text, Items = items, Opened = opened };
    }

    /// <summary>The first match of a text in another, ignoring case and diacritics;
    /// none when the text is empty or the text holds no match.</summary>
    private static Range? Find(CultureInfo culture, string text, string sought)
    {
        // An empty sought text would match at zero; returning none keeps an empty search from
        // highlighting everything.
        if (sought.Length is 0 || text.Length is 0)
        {
            return null;
        }

        int at = culture.CompareInfo.IndexOf(
            text.AsSpan(),
            sought.AsSpan(),
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace,
            out int length);
        // A zero-length match can come back when the sought text is only ignorable characters; it
        // counts as none.
        return at >= 0 && length > 0 ? new Range(at, at + length) : null;
    }

    /// <summary>
    /// The root and Guid.Empty share one key, so a folder whose key were Guid.Empty would mix with
    /// the root.
    /// </summary>
    private static Guid KeyOf(Guid? folder) => folder.GetValueOrDefault();

    private static TreeItem RequestItem(ApiRequest request) => new()
    {
        Id = request.Id.Value,
        Kind = TreeItemKind.Request,
        Name = request.Name,
        Method = MethodTranslation.ToContract(request.Method),
        Url = request.Url,
    };

    private TreeItem FolderItem(Folder folder, IReadOnlyList<TreeItem> children) => new()
    {
        Id = folder.Id.Value,
        Kind = TreeItemKind.Folder,
        Name = folder.Name,
        Children = children,
        Requests = MeasureOf(folder.Id.Value).requests,
    };

    private void Place(Guid? folder, Guid[] ancestors, Dictionary<Guid, TreePlace> places)
    {
        foreach (IContentItem item in _children.GetValueOrDefault(KeyOf(folder)) ?? [])
        {
            places[item.Key] = PlaceOf(item, ancestors);

            if (item is Folder child)
            {
                Place(child.Id.Value, [.. ancestors, child.Id.Value], places);
            }
        }
    }

    private TreePlace PlaceOf(IContentItem item, IReadOnlyList<Guid> ancestors)
    {
        (int height, int requests) = item is Folder ? MeasureOf(item.Key) : (0, 0);
        return new TreePlace
        {
            Id = item.Key,
            Kind = item is Folder ? TreeItemKind.Folder : TreeItemKind.Request,
            Name = item.Name,
            Ancestors = ancestors,
            Height = height,
            Requests = requests,
            Method = item is ApiRequest ? MethodTranslation.ToContract(((ApiRequest)item).Method) : null,
            Url = (item as ApiRequest)?.Url,
        };
    }

    /// <summary>The folders above an item, outermost first; none when one of them is a folder the
    /// content does not hold.</summary>
    private Guid[]? AncestorsOf(Guid id)
    {
        var ancestors = new List<Guid>();
        // Walks up from the item's container; the item itself is never in the list.
        for (Guid? at = _items[id].Container?.Value; at is not null; at = _items[at.Value].Container?.Value)
        {
            if (!_items.ContainsKey(at.Value))
            {
                return null;
            }

            ancestors.Add(at.Value);
        }

        // Reversed so the list runs from the outermost folder down to the item's own container.
        ancestors.Reverse();
        return [.. ancestors];
    }

    /// <summary>How many levels the folder's subtree stands, the folder itself one,
    /// and how many requests it holds at all; memoized.</summary>
    private (int height, int requests) MeasureOf(Guid folder)
    {
        if (_measures.TryGetValue(folder, out (int height, int requests) measure))
        {
            return measure;
        }

        int height = 0, requests = 0;
        foreach (IContentItem child in _children.GetValueOrDefault(folder) ?? [])
        {
            if (child is Folder inner)
            {
                (int innerHeight, int innerRequests) = MeasureOf(inner.Id.Value);
                // Height is the tallest child folder plus one; requests add nothing to height, so
                // a folder of only requests stands 1.
                height = Math.Max(height, innerHeight);
                requests += innerRequests;
            }
            else
            {
                requests++;
            }
        }

        measure = (height + 1, requests);
        _measures[folder] = measure;
        return measure;
    }
}
