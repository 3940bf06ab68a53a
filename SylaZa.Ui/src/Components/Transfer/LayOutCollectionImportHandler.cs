using System.Globalization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Application.Transfer;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>Builds the response of <see cref="LayOutCollectionImport" />: the host tree, the
/// captured calls chosen, and whether credentials ride in them.</summary>
internal sealed class LayOutCollectionImportHandler : IQueryHandler<LayOutCollectionImport, CollectionImportLayout>
{
    /// <summary>The prefix of a host row's key, so a host's key never reads as a call's.</summary>
    private const string HostPrefix = "host:";

    /// <summary>
    /// Lays out either one workspace of a collection or the captured calls grouped by host; the
    /// query's changes are replayed over fresh defaults on every call, so nothing is kept between
    /// layouts.
    /// </summary>
    public Task<CollectionImportLayout> HandleAsync(
        LayOutCollectionImport query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Read);

        var read = query.Read;

        // With several workspaces, the import shows the one the query names; an index the file
        // never carried, or none at all, shows none.
        if (read.Workspaces.Count > 1)
        {
            var at = query.Workspace;
            // A missing index, a negative one or one past the last workspace all give an empty
            // response rather than a throw.
            var live = at is { } shown and >= 0 && shown < read.Workspaces.Count
                ? read.Workspaces[shown]
                : null;
            return Task.FromResult(Counted(live));
        }

        // A single-workspace file with no captured calls is shown as the collection itself; any
        // captured call switches to the host tree.
        return Task.FromResult(read.Calls.Count == 0 ? Counted(read) : Captured(query));
    }

    /// <summary>A captured call's row key: its place in the file.</summary>
    internal static string CallKey(int at) => at.ToString(CultureInfo.InvariantCulture);

    /// <summary>The response of a shown collection: its folders, requests and variables. With no
    /// collection shown, the response is empty.</summary>
    private static CollectionImportLayout Counted(ImportedCollection? shown) => shown is null
        ? new CollectionImportLayout()
        : new CollectionImportLayout { Shown = shown, Folders = shown.Folders, Requests = shown.Requests, Variables = shown.Variables };

    /// <summary>
    /// Every call starts checked, keyed by its place in the file; ticks are then replayed in order,
    /// so a later change overrides an earlier one over the same keys.
    /// </summary>
    private static CollectionImportLayout Captured(LayOutCollectionImport query)
    {
        var calls = query.Read.Calls;
        var hosts = HostsOf(calls);
        var checkedKeys = new HashSet<string>(Enumerable.Range(0, calls.Count).Select(CallKey), StringComparer.Ordinal);
        var changed = new HashSet<string>(StringComparer.Ordinal);

        foreach (var change in query.Changes)
        {
            if (change.Checks)
            {
                Check(change, hosts, calls, checkedKeys);
            }
            else
            {
                // A change that is not about ticks only opens or closes rows, so it lands in the
                // expanded set, not the checked one.
                change.ApplyTo(changed);
            }
        }

        var children = new List<TreeItem>(hosts.Count);
        var chosen = new List<int>();
        var credentials = false;

        foreach (var (host, ids) in hosts)
        {
            var rows = new List<TreeItem>(ids.Count);

            foreach (var id in ids)
            {
                var call = calls[id];
                // With static calls ignored they get no row and can never be chosen, even while
                // their key stays checked.
                if (!query.IgnoreStatic || !call.Static)
                {
                    rows.Add(new TreeItem { Key = CallKey(id), Label = call.Request.Name, Hint = call.Response?.StatusCode.ToString(CultureInfo.InvariantCulture) });
                    if (checkedKeys.Contains(CallKey(id)))
                    {
                        chosen.Add(id);
                        // One chosen call carrying credentials is enough to flag the whole import.
                        credentials |= call.CarriesCredentials;
                    }
                }
            }

            // A host whose calls were all hidden gets no row, which also keeps FirstOffered from
            // reading an empty child list.
            if (rows.Count > 0)
            {
                children.Add(new TreeItem { Key = HostPrefix + host, Label = host, Icon = "nodes/folder", Children = rows });
            }
        }

        // The collection is built only from the chosen, shown calls, in host order then file order
        // within a host.
        var response = Counted(query.Read.Capturing(chosen, query.WithResponses)) with
        {
            Hosts = TreeRows.Of([.. children.OrderBy(FirstOffered)], changed, checkedKeys),
            NothingChosen = chosen.Count == 0,
            CarriesCredentials = credentials,
        };
        return response;
    }

    /// <summary>A host's first captured call: the order a client offered them in, kept whole.</summary>
    private static int FirstOffered(TreeItem item) => int.Parse(item.Children![0].Key, CultureInfo.InvariantCulture);

    /// <summary>The hosts of the calls in file order, each with the calls that went to it.</summary>
    private static List<(string Host, List<int> Calls)> HostsOf(IReadOnlyList<CapturedCall> calls)
    {
        var hosts = new List<(string Host, List<int> Calls)>();
        // Hosts are matched without regard to case, so "Api.example" and "api.example" share a row
        // under the spelling seen first.
        var at = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (var id = 0; id < calls.Count; id++)
        {
            if (!at.TryGetValue(calls[id].Host, out var host))
            {
                host = hosts.Count;
                at[calls[id].Host] = host;
                hosts.Add((calls[id].Host, []));
            }

            hosts[host].Calls.Add(id);
        }

        return hosts;
    }

    /// <summary>Carries a check box change over the hosts it touched: a host whose shown calls are
    /// now all checked or all unchecked takes that over every call it carries; otherwise each shown
    /// call takes its own box.</summary>
    private static void Check(
        TransferTreeChange change,
        List<(string Host, List<int> Calls)> hosts,
        IReadOnlyList<CapturedCall> calls,
        HashSet<string> checkedKeys)
    {
        // Every host is checked against the change, not only the one whose row was clicked, so one
        // change can move several hosts.
        foreach (var (_, ids) in hosts)
        {
            var keys = ids.Where(at => !change.IgnoreStatic || !calls[at].Static).Select(CallKey).ToList();
            // A host whose boxes read the same in what was shown and what was told was untouched
            // and keeps its state.
            if (keys.All(key => change.Shown.Contains(key) == change.Told.Contains(key)))
            {
                continue;
            }
            if (keys.All(change.Told.Contains))
            {
                // All shown calls ticked also ticks the host's hidden static calls, so they stay
                // checked when static calls are shown again.
                checkedKeys.UnionWith(ids.Select(CallKey));
            }
            else if (!keys.Any(change.Told.Contains))
            {
                checkedKeys.ExceptWith(ids.Select(CallKey));
            }
            else
            {
                // A mixed host takes each shown box as told and leaves its hidden calls as they
                // were.
                checkedKeys.ExceptWith(keys.Where(key => !change.Told.Contains(key)));
                checkedKeys.UnionWith(keys.Where(change.Told.Contains));
            }
        }
    }
}
