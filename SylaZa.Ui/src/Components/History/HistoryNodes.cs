using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Application.History;
using SylaZa.Contracts.Requests;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;
using SylaZa.Contracts.History;
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Ui.Components.History;

/// <summary>
/// The panel's tree, kept per collection. A node the new layout carries
/// over unchanged keeps its value - the same reference - and each collection's
/// cache survives switches, so reading it again hands the tree the values it
/// already shows and it redraws nothing; a node that changed, or one the cache
/// dropped, is the freshly made one.
/// </summary>
internal sealed class HistoryNodes
{
    /// <summary>
    /// The cache may be reached from more than one thread, so every read and write of the
    /// dictionaries holds this lock.
    /// </summary>
    private readonly Lock _gate = new();
    private readonly Dictionary<Guid, Dictionary<Guid, Node>> _collections = [];

    /// <summary>
    /// Read back for an unchanged entry, or built by the make function and
    /// remembered.
    /// </summary>
    public TreeItem Of(
        Guid collection, HistoryEntry<SentSummary> entry, string hint,
        RequestLabel label, Func<TreeItem> make)
    {
        lock (_gate)
        {
            if (!_collections.TryGetValue(collection, out var nodes))
            {
                nodes = [];
                _collections[collection] = nodes;
            }

            // Reuse needs the entry, hint and label all equal; any difference rebuilds the node,
            // so a stale rendering is never handed back.
            if (nodes.TryGetValue(entry.Id, out var cached)
                && cached.Entry == entry && cached.Hint == hint && cached.Label == label)
            {
                return cached.Item;
            }

            var item = make();

            // A rebuilt node replaces the cached one under the same entry id, so each id holds at
            // most one node.
            nodes[entry.Id] = new Node(entry, hint, label, item);

            return item;
        }
    }

    /// <summary>
    /// Drops every entry the collection's layout no longer carries, so the
    /// cache stays bounded by what is laid out rather than by everything read.
    /// </summary>
    public void Keep(Guid collection, IReadOnlySet<Guid> kept)
    {
        lock (_gate)
        {
            // A collection never passed to Of has nothing to drop.
            if (!_collections.TryGetValue(collection, out var nodes))
            {
                return;
            }

            // The keys are copied to a list first, because removing from a dictionary while
            // enumerating it throws.
            foreach (var id in nodes.Keys.Where(id => !kept.Contains(id)).ToList())
            {
                nodes.Remove(id);
            }
        }
    }

    /// <summary>One row: the entry it shows, its rendering inputs, and the node.</summary>
    private sealed record Node(
        HistoryEntry<SentSummary> Entry,
        string Hint,
        RequestLabel Label,
        TreeItem Item);
}
