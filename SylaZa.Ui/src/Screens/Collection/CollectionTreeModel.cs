using System.Collections.Immutable;
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// The tab's view of a collection's tree — every read folder's children and the
/// places of the items.
///
/// Children are kept per folder: a whole tree read gathers the branches of the
/// expanded folders, and a single folder's re-read patches only its own branch.
/// </summary>
internal sealed class CollectionTreeModel
{
    /// The places of the read — ids within it. Replaced wholesale on every read.
    private ImmutableDictionary<Guid, TreePlace> _places = ImmutableDictionary<Guid, TreePlace>.Empty;

    /// Children per folder; <see cref="Guid.Empty"/> is the root pseudo-folder.
    private ImmutableDictionary<Guid, IReadOnlyList<TreeItem>> _branches = ImmutableDictionary<Guid, IReadOnlyList<TreeItem>>.Empty;

    public bool Read { get; private set; }

    /// The read's unreadable-file folder placement (null = the collection's own folder).
    public string? UnreadableFileMovedTo { get; private set; }

    public IReadOnlyList<TreeItem> Root => BranchOf(null) ?? [];

    /// Every place of the read, keyed by id.
    public IReadOnlyDictionary<Guid, TreePlace> Places => _places;

    /// True when the root holds nothing.
    public bool IsEmpty => Root.Count == 0;

    /// Takes a whole collection tree: the places and the root branch, and gathers
    /// the branches of every expanded folder from the items the tree carries.
    public void Take(CollectionTree tree, IReadOnlySet<Guid> expanded)
    {
        ArgumentNullException.ThrowIfNull(tree);
        ArgumentNullException.ThrowIfNull(expanded);
        var branches = ImmutableDictionary.CreateBuilder<Guid, IReadOnlyList<TreeItem>>();
        Gather(branches, null, tree.Items, expanded);
        // A whole read replaces every branch; folders not expanded lose theirs until re-read.
        _branches = branches.ToImmutable();
        // Reuses the immutable dictionary when the tree already holds one, copying only otherwise.
        _places = tree.Places as ImmutableDictionary<Guid, TreePlace>
            ?? ImmutableDictionary.ToImmutableDictionary(tree.Places);
        UnreadableFileMovedTo = tree.UnreadableFileMovedTo;
        Read = true;
    }

    /// Takes one folder's branch re-read — its children and the branches of any
    /// expanded descendants among them.
    public void Take(TreeBranch branch, IReadOnlySet<Guid> expanded)
    {
        ArgumentNullException.ThrowIfNull(branch);
        ArgumentNullException.ThrowIfNull(expanded);
        // Starts from the held branches, so other folders' branches survive; descendants not
        // expanded keep any old branch.
        var branches = _branches.ToBuilder();
        Gather(branches, branch.Folder, branch.Items, expanded);
        _branches = branches.ToImmutable();
    }

    /// Takes a tree change answer: the changed branches and new places, merged into
    /// what is already read. Absent lists mean no change of that shape.
    public void Take(TreeChangeAnswer answer)
    {
        ArgumentNullException.ThrowIfNull(answer);
        if (answer.Branches is { } branches)
        {
            var builder = _branches.ToBuilder();
            foreach (TreeBranch branch in branches)
            {
                // Each changed branch replaces that folder's list as given, without gathering
                // descendants.
                builder[KeyOf(branch.Folder)] = branch.Items;
            }

            _branches = builder.ToImmutable();
        }

        if (answer.Places is { } places)
        {
            // New places overwrite by id; places absent from the answer keep their old values.
            _places = _places.SetItems(places);
        }
    }

    /// A folder's current children, or null when not read.
    public IReadOnlyList<TreeItem>? BranchOf(Guid? folder) => _branches.GetValueOrDefault(KeyOf(folder));

    /// The unread expanded folders among a set of expanded ids, in no defined
    /// order, at most two of them.
    public IReadOnlyList<Guid> UnreadAmong(IReadOnlySet<Guid> expanded)
    {
        ArgumentNullException.ThrowIfNull(expanded);
        const int bound = 2;
        var unread = new List<Guid>(bound);
        foreach (Guid id in expanded)
        {
            // Skips folders whose branch is already held and ids no longer read as folders, such
            // as deleted ones.
            if (_branches.ContainsKey(id) || Find(id) is not { Kind: TreeItemKind.Folder })
            {
                continue;
            }

            unread.Add(id);
            // Stops at two, so a caller reads at most two branches per call and asks again for the
            // rest.
            if (unread.Count == bound)
            {
                break;
            }
        }

        return unread;
    }

    /// One place of the read; null when not there (deleted).
    public TreePlace? Find(Guid id) => _places.GetValueOrDefault(id);

    /// The chain of places from the root child down to the place itself, resolved
    /// against the current places; null when a piece is not there any more.
    public TreePlace[]? PathTo(Guid id)
    {
        TreePlace? self = Find(id);
        if (self is null)
        {
            return null;
        }

        // One slot per ancestor plus one for the place itself, which goes last.
        var chain = new TreePlace[self.Ancestors.Count + 1];
        for (int index = 0; index < self.Ancestors.Count; index++)
        {
            TreePlace? place = Find(self.Ancestors[index]);
            if (place is null)
            {
                // Any ancestor missing from the current places makes the whole chain unusable.
                return null;
            }

            chain[index] = place;
        }

        chain[^1] = self;
        return chain;
    }

    /// True when the place is the folder itself or lies inside it.
    public bool IsIn(Guid id, Guid folder) => id == folder || (Find(id)?.Ancestors.Contains(folder) ?? false);

    /// Whether the place may move into `folder` — null means the collection's own
    /// folder. Only a folder moving into another folder is checked: neither into
    /// itself or its own descendants nor where it would pass the nesting limit.
    public bool CanMove(Guid id, Guid? folder)
    {
        TreePlace? place = Find(id);
        if (place is null)
        {
            // A place that is no longer read, for example one deleted, can never move.
            return false;
        }

        // Non-folders and moves to the collection's own folder are always allowed once the place
        // exists.
        if (place.Kind != TreeItemKind.Folder || folder is not { } target)
        {
            return true;
        }

        TreePlace? destination = Find(target);
        return destination is not null
               && !IsIn(target, id)
               && destination.Depth + 1 + place.Height <= TreeItemLimits.MaximumDepth;
    }

    private static Guid KeyOf(Guid? folder) => folder ?? Guid.Empty;

    /// Places the children for a folder (null for the root) and the expanded
    /// descendants'. The items of each branch carry no children of their own.
    private static void Gather(
        ImmutableDictionary<Guid, IReadOnlyList<TreeItem>>.Builder branches,
        Guid? folder,
        IReadOnlyList<TreeItem> items,
        IReadOnlySet<Guid> expanded)
    {
        var children = new TreeItem[items.Count];
        for (int index = 0; index < children.Length; index++)
        {
            TreeItem item = items[index];
            // Children are stripped so a branch never nests its own children; they live only under
            // their folder's key.
            children[index] = item.Children.Count == 0 ? item : item with { Children = [] };
            // Only expanded folders get a branch; a collapsed folder's carried children are
            // dropped.
            if (item.Kind == TreeItemKind.Folder && expanded.Contains(item.Id))
            {
                Gather(branches, item.Id, item.Children, expanded);
            }
        }

        // The root is stored under Guid.Empty, the same key BranchOf uses for null.
        branches[KeyOf(folder)] = children;
    }
}
