using System.Linq;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Trees;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// Lays a request list out for one pick of a run: its rows, how many requests it holds,
/// and which of them the pick leaves out of its checks. What the shown picks changed since
/// the last time is applied to the open and checked keys before the rows are laid.
/// </summary>
[NotCountedAsFeature]
public sealed record LayOutRunRequests(IReadOnlyList<SylaZa.Contracts.Requests.TreeItem> Items) : IQuery<RunRequestsLayout>
{
    /// <summary>The requests this pick leaves out of its checks.</summary>
    public IReadOnlySet<Guid> LeftOut { get; init; } = new HashSet<Guid>();

    /// <summary>What the shown picks changed since the last time this asked, with each
    /// change's before and after. Empty at the first opening and for a pick alone.</summary>
    public IReadOnlyList<RunRequestsChange> Changes { get; init; } = [];
}

internal sealed class LayOutRunRequestsHandler : IQueryHandler<LayOutRunRequests, RunRequestsLayout>
{
    public Task<RunRequestsLayout> HandleAsync(LayOutRunRequests query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var requests = new List<Guid>();
        var folders = new HashSet<string>(StringComparer.Ordinal);
        var nodes = NodesOf(query.Items, requests, folders);

        // A request is on this pick's checks unless the pick leaves it out.
        var picked = requests.Where(request => !query.LeftOut.Contains(request));
        // Keys are the ids as strings, the same tags the tree rows carry.
        var checkedKeys = picked.Select(KeyOf).ToHashSet(StringComparer.Ordinal);

        // Every folder starts open; the changes the shown picks made are then applied to
        // the open keys or to the checked ones.
        var open = new HashSet<string>(folders, StringComparer.Ordinal);

        foreach (var change in query.Changes)
        {
            // Each change lands in one set only: the checked keys when it is about checks,
            // otherwise the open folders.
            Apply(change, change.Checks ? checkedKeys : open);
        }

        var rows = TreeRows.Of(nodes, open, checkedKeys);

        // Left out is recounted from the checked keys after the changes, so it can differ from
        // query.LeftOut.
        var leftOut = requests.Where(request => !checkedKeys.Contains(KeyOf(request))).ToHashSet();

        return Task.FromResult(new RunRequestsLayout
        {
            Rows = rows,
            Requests = requests.Count,
            Checked = requests.Count - leftOut.Count,
            LeftOut = leftOut,
        });
    }

    /// <summary>Adds the keys a change told that it no longer shows, and removes the keys it
    /// shows that it never told.</summary>
    private static void Apply(RunRequestsChange change, HashSet<string> keys)
    {
        // Keys in Told but not Shown are added; keys in Shown but not Told are removed; keys in
        // both or neither stay as they are.
        foreach (var key in change.Told)
        {
            if (!change.Shown.Contains(key))
            {
                keys.Add(key);
            }
        }

        foreach (var key in change.Shown)
        {
            if (!change.Told.Contains(key))
            {
                keys.Remove(key);
            }
        }
    }

    /// <summary>The tree's shape in tree items, with each item's key the id it was read
    /// with. The folders go in too, under their own keys, and are gathered in their own set;
    /// the request ids come in a second list, so only the requests among them are counted and
    /// left out.</summary>
    private static TreeItem[] NodesOf(
        IReadOnlyList<SylaZa.Contracts.Requests.TreeItem> items,
        List<Guid> requests,
        HashSet<string> folders)
    {
        var nodes = new TreeItem[items.Count];

        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];

            if (item.Kind == TreeItemKind.Folder)
            {
                // Folders are only gathered and opened, never counted as requests.
                folders.Add(KeyOf(item.Id));

                nodes[index] = new TreeItem
                {
                    Key = KeyOf(item.Id),
                    Label = item.Name,
                    Icon = "nodes/folder",
                    Children = NodesOf(item.Children, requests, folders),
                };
            }
            else
            {
                requests.Add(item.Id);

                nodes[index] = new TreeItem
                {
                    Key = KeyOf(item.Id),
                    Label = item.Name,
                    Before = item.Method is { } method ? RunTreeLayout.MethodOf(method) : null,
                };
            }
        }

        return nodes;
    }

    /// <summary>The tree's own tag for one id, so a request the run named by id resolves to its
    /// own row.</summary>
    private static string KeyOf(Guid id) => id.ToString();
}
