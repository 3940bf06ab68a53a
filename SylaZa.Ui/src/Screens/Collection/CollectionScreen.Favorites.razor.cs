using SylaZa.Contracts.History;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Sessions;
using SylaZa.Application.History;
using SylaZa.Application.Layout;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Application.Sending;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>The collection page. Its arrangement is this one's, not the main window's: its own tree and editors,
/// its own tabs and its own tool windows, and a set-aside area of its own off to the side under the narrow
/// layout, just as the main window has one.</summary>
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>The context menu of a place in the favorites: a folder offers what a folder of the tree offers,
    /// anything else can be opened; both can be taken out of the favorites again.</summary>
    private IReadOnlyList<PopupCell> FavoriteMenuLines(TreePlace item)
    {
        if (item.Kind is not TreeItemKind.Folder)
        {
            return
            [
                new PopupLine { Key = OpenLine, Label = Text["Collection_Open"], Icon = "general/openNewTab" },
                new PopupSeparator(),
                FavoriteMenuLine(item.Id),
            ];
        }

        return
        [
            new PopupLine { Key = NewRequestLine, Label = Text["Collection_NewRequest"], Icon = "general/add" },
            new PopupLine { Key = NewFolderLine, Label = Text["Collection_NewFolder"], Icon = "nodes/folder" },
            RunMenuLine,
            new PopupSeparator(),
            FavoriteMenuLine(item.Id),
        ];
    }

    private bool ChooseFavoriteLine(string key, TreePlace? target)
    {
        switch (key)
        {
            // A line with no target falls through to default and isn't handled here.
            case FavoriteLine when target is not null:
                Favorite(target.Id);
                return true;
            case UnfavoriteLine when target is not null:
                Unfavorite(target.Id);
                return true;
            default:
                return false;
        }
    }

    private void Favorite(Guid id)
    {
        // A place that is already a favorite is not added again and triggers no redraw.
        if (_favorites.Add(id))
        {
            FavoritesChanged();
        }
    }

    /// <summary>Takes a place out of the favorites; a selection on it or inside it among the favorites is
    /// dropped with it.</summary>
    private void Unfavorite(Guid id)
    {
        // A place that isn't a favorite changes nothing.
        if (!_favorites.Remove(id))
        {
            return;
        }

        // The ":" keeps a favorite whose key merely starts with the same characters from matching.
        // Only this favorite and the places under it lose the selection.
        if (_treeState.SelectedKey is { } selected &&
            (selected == CollectionTreeNodes.FavoriteKeyOf(id) ||
             selected.StartsWith(CollectionTreeNodes.FavoriteKeyOf(id) + ":", StringComparison.Ordinal)))
        {
            _treeState.Select(null);
        }

        FavoritesChanged();
    }

    private void FavoritesChanged()
    {
        LayOutTheTree();
        SessionChanged();
    }

    /// <summary>Drops the favorites that are no longer in the collection, and reads the branches of the
    /// expanded favorite folders that haven't been read yet.</summary>
    private async Task KeepTheFavoritesThereAsync()
    {
        // The session is marked changed only when the call reports a change, not on every check.
        if (_favorites.KeepWhile(favorite => Find(favorite) is not null))
        {
            SessionChanged();
        }

        var expanded = _treeState.Expanded;

        foreach (var favorite in _favorites.Ids)
        {
            // A favorite is drawn from its folder's branch, so that branch is read even while the
            // folder is closed in the tree.
            if (Find(favorite) is { Ancestors: [.., var folder] } && _model.BranchOf(folder) is null)
            {
                var model = _model;
                model.Take(await Dispatcher.QueryAsync(new GetTreeBranch(Id, folder) { Expanded = expanded }), expanded);
            }

            // Only expanded folder favorites whose branch hasn't been read yet are queried, so
            // each await here reads a branch that is actually missing.
            if (expanded.Contains(favorite) && _model.BranchOf(favorite) is null &&
                Find(favorite) is { Kind: TreeItemKind.Folder })
            {
                // The model is captured before the await, so the branch goes into the model that
                // asked for it even if the field is replaced meanwhile.
                var model = _model;
                var branch = await Dispatcher.QueryAsync(new GetTreeBranch(Id, favorite) { Expanded = expanded });
                model.Take(branch, expanded);
            }
        }
    }

    private void RestoreTheFavorites(IReadOnlyList<Guid> kept, bool closed) =>
        _favorites.Restore(kept, closed, favorite => Find(favorite) is not null);

    private void ForgetTheFavorites() => _favorites.Forget();

    /// <summary>The nodes of the tree with the favorites on top, and the keys expanded among them; the last
    /// result is handed out again as long as nothing it was built from has changed.</summary>
    private (IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> Nodes, IReadOnlySet<string> Expanded) WithTheFavorites(
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> nodes, IReadOnlyList<Guid> cut)
    {
        if (TreeNodes.FavoritesOf(_model, _favorites.Ids, !_favorites.Closed, Text["Collection_Favorites"].Value,
                _treeState.Expanded, cut, _requestLabel) is not { } favorites)
        {
            // With no favorites to show, the cache is dropped, so a later root is never compared
            // against a stale one.
            _withTheFavorites = null;
            return (nodes, _treeState.ExpandedKeys);
        }

        var (root, opened) = favorites;

        // Reuse the last result only while all four inputs are the very same instances. Any change
        // to the favorites, the nodes or the expanded keys must arrive as a new instance for this
        // check to see it.
        if (_withTheFavorites is { } kept &&
            ReferenceEquals(kept.Item1, root) &&
            ReferenceEquals(kept.Item2, nodes) &&
            ReferenceEquals(kept.Item3, _treeState.ExpandedKeys) &&
            ReferenceEquals(kept.Item4, opened))
        {
            return (kept.Item5, kept.Item6);
        }

        // This is a copy, so the favorites' opened keys never leak into the tree state's own set.
        // Ordinal, to match the keys compared elsewhere.
        var expanded = new HashSet<string>(_treeState.ExpandedKeys, StringComparer.Ordinal);
        expanded.UnionWith(opened);
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> all = [root, .. nodes];
        _withTheFavorites = (root, nodes, _treeState.ExpandedKeys, opened, all, expanded);
        return (all, expanded);
    }

    /// <summary>Takes the keys the tree expanded and collapsed back into the folders kept open, and whether the
    /// favorites themselves are closed.</summary>
    private void ExpandWithTheFavorites(IReadOnlySet<string> keys, IReadOnlySet<string> drawn)
    {
        var expanded = new HashSet<Guid>(_treeState.Expanded);

        foreach (var key in keys)
        {
            // A key the tree now has but didn't draw was just expanded. Keys that map to no id are
            // skipped.
            if (!drawn.Contains(key) && CollectionTreeNodes.IdOf(key) is { } opened)
            {
                expanded.Add(opened);
            }
        }

        foreach (var key in drawn)
        {
            // A key that was drawn but is no longer among the tree's keys was just collapsed.
            if (!keys.Contains(key) && CollectionTreeNodes.IdOf(key) is { } collapsed)
            {
                expanded.Remove(collapsed);
            }
        }

        // The favorites root is the only key with this name. When it is missing from the tree's
        // keys, the favorites are closed - unless the root was not drawn at all, as with no
        // favorites yet, when nothing opened or shut it.
        var closed = drawn.Contains("favorites") || keys.Contains("favorites")
            ? !keys.Contains("favorites")
            : _favorites.Closed;

        if (closed != _favorites.Closed)
        {
            _favorites.Closed = closed;
            SessionChanged();
        }

        // When no folder changed, the tree is still laid out again, so a change to the favorites'
        // own open state gets drawn.
        if (expanded.SetEquals(_treeState.Expanded))
        {
            LayOutTheTree();
            return;
        }

        _treeState.ExpandFolders(expanded);
    }

    private void HistoryChanged()
    {
        // The version is raised so anything keyed on it knows the history changed.
        _historyVersion++;
        DrawTheHistory();
    }

    private Guid? ShownFromTheHistory => Current?.FromHistory?.Entry;

    /// <summary>Puts a sent request back into the collection and opens it; an entry gone from the history
    /// only redraws the history.</summary>
    private async Task RestoreFromTheHistoryAsync(Guid entry)
    {
        var sent = await Dispatcher.QueryAsync(new GetSentEntry(Id, entry));

        // An entry already gone from the history only refreshes the history list.
        if (sent is null)
        {
            HistoryChanged();
            return;
        }

        var answer = await Dispatcher.SendAsync(new RestoreFromHistory(Id, entry, sent.Summary.FolderId));

        // No created id means the restore failed; the user is told, and nothing is opened.
        if (answer.CreatedId is not { } created)
        {
            Notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Kind = NotificationKind.Error,
                Title = Text["Collection_History_NotRestored"],
            });
            return;
        }

        // The tree is read again before selecting, so the key of the restored request exists in
        // it.
        await ReadTheTreeAsync();
        _treeState.Select(KeyOf(created));
        await OpenAsync(created);
    }

    private async Task CopyFromTheHistoryAsync(Guid entry)
    {
        var sent = await Dispatcher.QueryAsync(new GetSentEntry(Id, entry));

        if (sent is null)
        {
            HistoryChanged();
            return;
        }

        await CopyAsync(sent.Summary.RequestId, sent.Draft, RequestCopy.Curl);
    }

    private void AskToClearTheHistory() => _clearingHistory = true;

    internal async Task ClearTheHistoryAsync()
    {
        // The confirmation is closed before the send, so it doesn't stay up while the history is
        // cleared.
        _clearingHistory = false;
        await Dispatcher.SendAsync(new ClearHistory("sends", RenromexHistory.ScopeOf(Id)));
        HistoryChanged();
    }

    /// <summary>
    /// A name that is empty or only whitespace falls back to the address.
    /// </summary>
    private static string NameOf(SentSummary sent) =>
        string.IsNullOrWhiteSpace(sent.Name) ? sent.Address : sent.Name;

    private PopupLine RequestLabelMenuLine => new()
    {
        Key = RequestLabelLine,
        Label = Text["Collection_ShowRequestsBy"],
        Children =
        [
            new PopupLine
            {
                Key = ByPathLine,
                Label = Text["Collection_ShowRequestsBy_Path"],
                Checked = _requestLabel is RequestLabel.Path,
                Group = RequestLabelLine,
            },
            new PopupLine
            {
                Key = ByNameLine,
                Label = Text["Collection_ShowRequestsBy_Name"],
                Checked = _requestLabel is RequestLabel.Name,
                Group = RequestLabelLine,
            },
        ],
    };

    private async Task<bool> ChooseRequestLabelLineAsync(string key)
    {
        switch (key)
        {
            case ByPathLine:
                await ShowTheRequestsByAsync(RequestLabel.Path);
                return true;
            case ByNameLine:
                await ShowTheRequestsByAsync(RequestLabel.Name);
                return true;
            default:
                return false;
        }
    }

    private async Task ShowTheRequestsByAsync(RequestLabel label)
    {
        // Choosing the label already in use changes nothing and writes no session.
        if (_requestLabel == label)
        {
            return;
        }

        _requestLabel = label;
        LayOutTheTree();
        DrawTheHistory();
        SessionChanged();

        // A running search is run again, so its results are labelled the new way.
        if (Searching)
        {
            await SearchNowAsync();
        }
    }

    [Inject]
    private IJSRuntime Scripts { get; set; } = default!;

    /// <summary>Where the arrangement is kept: this collection's own, or the main window's when this collection has
    /// none yet. They start out the same, and stop being the same the moment the user arranges this one.</summary>
    private string ArrangementScope => RenromexWindowLayout.ScopeOf(Session.Open?.Id ?? Id);

    private bool IsToolWindowOpen => _frame?.Arrangement?.PositionOf("collection").IsOpen ?? true;

    /// <summary>The chosen share of the response's own area.</summary>
    internal double ResponseShare => _frame?.Arrangement?.SplitOf("response") ?? 0.5;

    /// <summary>The response's own size in that area, in pixels.</summary>
    internal int ResponseSizeIn(int group) => PixelsOf(ResponseShare, group);

    /// <summary>Looking at it, so only while the area it lives in has been measured; until then the share is
    /// left to do the size, as it is the default.</summary>
    internal int? ResponseSizeDeclaredIn(int group) =>
        AreaOf(group) > 0 ? ResponseSizeIn(group) : null;

    /// <summary>Kept above the editor's own minimum so the response and the versions under it both get room.
    /// A smaller limit would be asked for, by that same share adding up to something else the moment the
    /// tabs are shorter than the rows in them, and the two would fight over it.</summary>
    internal global::Jalronor.Sdk.Ui.Components.Shell.SplitterLimits ResponseLimitsIn(int group) => new()
    {
        Minimum = PixelsOf(0.2, group),
        Maximum = PixelsOf(0.8, group),
        Default = PixelsOf(0.5, group),
    };

    private int AreaOf(int group) => _responseAreas.GetValueOrDefault(group);

    /// <summary>
    /// For example, a share of 0.3 of an area of 733 gives 219.9, which rounds to 220. An
    /// unmeasured group has an area of 0, so every size comes out as 0.
    /// </summary>
    private int PixelsOf(double share, int group) => (int)Math.Round(share * AreaOf(group));

    /// <summary>Keeps the size the user dragged the response to, as a share of the group's area.</summary>
    internal Task KeepTheResponseSizeAsync(int group, int height)
    {
        var area = AreaOf(group);
        // Requiring a measured area keeps ShareOf from dividing by zero.
        return area > 0 && _frame is not null

            // <see cref="MainWindowFrame.ChangeArrangementAsync"/>, so that a response being shown, opened or
            // closed while the separator was still being dragged never throws the two of them back at each
            // other; the drag is done with by the time this is called, so nothing has been kept meanwhile.
            ? _frame.ChangeArrangementAsync(indeed => indeed.WithSplit("response", ShareOf(group, height)))
            : Task.CompletedTask;
    }

    /// <summary>The chosen share for a size; past either limit it is the limit itself, so that the two
    /// separators still match below the window's own minimum size.</summary>
    private double ShareOf(int group, int height)
    {
        var limits = ResponseLimitsIn(group);
        // With an area of 1000, the limits are 200 and 800. A height of 850 keeps 0.8, a height of
        // 500 keeps 0.5, and a height of 150 keeps 0.2. Pinning to the limit shares keeps both
        // separators in step below the minimum window size.
        return height >= limits.Maximum ? 0.8
            : height > limits.Minimum ? (double)height / AreaOf(group)
            : 0.2;
    }

    /// <summary>Only once the area it lives in has been measured: until then the spot that will hold the
    /// response isn't known yet, and drawing it before then would draw it wherever the layout happened to
    /// put the slot for now.</summary>
    internal void ShowTheResponseInTheArea(int group, int area) => _responseAreas[group] = area;

    [Inject]
    private DesktopFileSaving FileSaving { get; set; } = null!;

    /// <summary>The response a tab shows, by the id it is kept under, and whether it is one out of the history;
    /// null when none is kept.</summary>
    private static (Guid Response, bool FromHistory)? ShownResponseOf(OpenRequest tab) =>
        tab.FromHistory is { } shown ? (shown.Entry, true)
        : tab.Answer?.Response?.KeptId is { } kept ? (kept, false)
        : null;

    /// <summary>Saves the body of the response a tab shows as a file, where the person chooses; a body no longer
    /// kept saves nothing.</summary>
    internal Func<Task> SaveTheResponseOf(OpenRequest tab) => async () =>
    {
        if (ShownResponseOf(tab) is not { } shown) return;
        var file = await Dispatcher.QueryAsync(new SaveResponseBody(Id, tab.Id, shown.Response)
        {
            FromHistory = shown.FromHistory,
            Unnamed = UnnamedResponse,
        });
        if (file is null) return;
        await FileSaving.SaveAsync(file.Name, FileKind.Any, file.Write, CancellationToken.None);
    };

    /// <summary>Reads the image of the response a tab shows, for its preview; null when no response is kept.</summary>
    internal Func<CancellationToken, Task<ResponseImage?>>? ImageOf(OpenRequest tab) =>
        ShownResponseOf(tab) is { } shown
            ? async cancellationToken => await Dispatcher.QueryAsync(
                new GetResponseImage(Id, tab.Id, shown.Response) { FromHistory = shown.FromHistory }, cancellationToken)
            : null;

    /// <summary>The measurements of the groups that closed, so that the ones left keep theirs and a group
    /// brought back shows its response in the size that group had before, rather than in one read a moment
    /// stale from before it was closed; the first response of all measures its own.</summary>
    private void ForgetTheAreasOfTheGroupsGone()
    {
        // The early return skips the walk over the groups when nothing has been measured.
        if (_responseAreas.Count is 0)
        {
            return;
        }

        // The keys are copied first, because entries are removed while looping.
        foreach (var group in _responseAreas.Keys.ToArray())
        {
            if (!HasTheGroup(group))
            {
                _responseAreas.Remove(group);
            }
        }
    }

    private bool HasTheGroup(int id)
    {
        var groups = _workspace.Groups;

        for (var index = 0; index < groups.Count; index++)
        {
            if (groups[index].Id == id)
            {
                return true;
            }
        }

        return false;
    }

    private void TakeTheEditorSplit(string scope, WindowArrangement arrangement)
    {
        // Read right here, while the arrangement is a parameter of this very component, and drawn in the
        // next render: that is the one that gives the tab row and the editor their space, and doing it any
        // later than that leaves the tab row drawn over the space that will be the editor's for a moment,
        // long enough for it to read as being there in front of it. Read anywhere else it is too late.
        if (arrangement != _arrangementDrawn)
        {
            _arrangementDrawn = arrangement;
            DrawThePanels();
        }

        // Taken once per collection: the collection that was drawn over again later on is the same one and
        // keeps whatever it had been left with, and that of another sets its own down.
        if (_splitOf == scope)
        {
            return;
        }

        _splitOf = scope;
        _workspace.ResizeSplit(arrangement.SplitOf("editor"));
    }

    private void KeepTheEditorSplit()
    {
        // The same answer given to a question that has already been settled amounts to what it is already
        // in, so no write to the store is asked for on one very ordinary drag of it.
        if (_splitOf != ArrangementScope ||
            _frame?.Arrangement?.SplitOf("editor").Equals(_workspace.SplitFraction) is not false)
        {
            return;
        }

        _frame.ChangeArrangementAsync(arranged => arranged.WithSplit("editor", _workspace.SplitFraction));
    }

    /// <summary>Hands the keys this window answers to over to its script, loading the script the first
    /// time.</summary>
    private async Task KeepTheShortcutsAsync()
    {
        // The same .NET reference is reused on every call, so the script always holds one handle
        // to this screen.
        _self ??= DotNetObjectReference.Create(this);
        // The module is imported once and then cached for later calls.
        _windowScript ??= await Scripts.InvokeAsync<IJSObjectReference>("import", TheWindowScript);

        if (_windowScript is null)
        {
            return;
        }

        await _windowScript.InvokeVoidAsync(
            "keepTheShortcuts", _self, Keys.ForScripts);
    }

    private async Task ReleaseTheShortcutsAsync()
    {
        if (_windowScript is not null)
        {
            try
            {
                await _windowScript.InvokeVoidAsync("releaseTheShortcuts");
                await _windowScript.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }

        _self?.Dispose();
    }

    [Inject]
    private VariableMarks Variables { get; set; } = default!;

    private TextMarks NoMarks => _noMarks ??= Variables.Of(null, ManageTheEnvironments);

    /// <summary>The marks a request is drawn with: its own while it is open, and only the fallback of the
    /// screen while it isn't — in particular at the very start, while nothing has been read yet.</summary>
    internal TextMarks MarksOf(OpenRequest tab) => tab.Marks ?? NoMarks;

    /// <summary>Raised whenever an editor needs to manage the environments it selects from.</summary>
    internal EventCallback ManageTheEnvironments => EventCallback.Factory.Create(this, ManageEnvironmentsAsync);

    /// <summary>Leaving the screen since the last read: what is in the tabs isn't the result of this screen being
    /// up any more, and reading the collection over again already turned the tabs away mid-read.</summary>
    private Task ReadTheMarksOfTheNewTabsAsync()
    {
        // Nothing is asked while a restore is running, or while the tree read belongs to another
        // collection.
        if (_restoring || _treeOf != Id)
        {
            return Task.CompletedTask;
        }

        var tabs = OpenTabs;
        List<OpenRequest>? fresh = null;
        // Entries for tabs that were closed are forgotten, so a tab opened again gets asked again.
        _marksAsked.RemoveWhere(asked => OpenOf(asked) is null);

        for (var index = 0; index < tabs.Count; index++)
        {
            var tab = tabs[index];

            // Adding to the asked set is what keeps a tab from being queried twice while its first
            // answer is still on the way.
            if (!tab.OfHistory && tab.Marks is null && _marksAsked.Add(tab.Id))
            {
                (fresh ??= []).Add(tab);
            }
        }

        return fresh is null ? Task.CompletedTask : ReadTheMarksAsync(fresh);
    }

    /// <summary>Every tab read in full over again: the variables may have been changed from outside this screen,
    /// in which case what is in the tabs shows the copies that were used either way and saving them then spells
    /// unused values out in the collection, and a tab the store no longer knows has nothing for them to load.</summary>
    private Task ReadTheMarksAgainAsync()
    {
        var tabs = OpenTabs;
        List<OpenRequest>? all = null;

        for (var index = 0; index < tabs.Count; index++)
        {
            if (!tabs[index].OfHistory)
            {
                (all ??= []).Add(tabs[index]);
                // These are marked as asked, so the new-tabs pass doesn't query them a second time
                // while this read runs.
                _marksAsked.Add(tabs[index].Id);
            }
        }

        return all is null ? Task.CompletedTask : ReadTheMarksAsync(all);
    }

    /// <summary>Asks what each of them uses, and hands every tab its marks anew, unless the screen moved on to
    /// another collection meanwhile.</summary>
    private async Task ReadTheMarksAsync(List<OpenRequest> tabs)
    {
        // The collection is captured before the query, so the answer can be checked against the
        // collection still shown.
        var collection = Id;
        var requests = new List<Guid>(tabs.Count);
        var scopes = new List<Guid>();
        var folders = new List<Guid?>();

        foreach (var tab in tabs)
        {
            if (tab.IsSettings)
            {
                scopes.Add(tab.Id);
                // The folders list runs parallel to the scopes list, with null for any settings
                // tab that isn't a folder's. The answer is read back by the same index.
                folders.Add(tab.Kind is RenromexTabKind.Folder ? tab.Id : null);
            }
            else
            {
                requests.Add(tab.Id);
            }
        }

        var uses = await Dispatcher.QueryAsync(new GetVariablesInScopes(collection)
        {
            Requests = requests,
            Folders = folders,
        });

        // When the screen moved to another collection during the query, the answer is dropped
        // instead of being applied to the wrong tabs.
        if (collection != Id)
        {
            return;
        }

        var opens = ManageTheEnvironments;

        for (var index = 0; index < requests.Count; index++)
        {
            var id = requests[index];
            // OfRequests is indexed in the same order as the requests list that was sent.
            var marks = Variables.Of(uses.OfRequests[index], opens);
            Update(id, tab => tab with { Marks = marks });
        }

        for (var index = 0; index < scopes.Count; index++)
        {
            var id = scopes[index];
            var marks = Variables.Of(uses.OfFolders[index], opens);
            Update(id, tab => tab with { Marks = marks });
        }
    }

    /// <summary>Whether a place may be dropped where it is being dragged: never while searching, never into or
    /// out of the favorites, and otherwise as the tree's model decides.</summary>
    internal bool CanMove(TreeMove move)
    {
        // Favorite keys are copies of places, so moving them or dropping into them would move
        // nothing real.
        if (Searching || CollectionTreeNodes.IsInTheFavorites(move.Key) ||
            CollectionTreeNodes.IsInTheFavorites(move.Parent))
        {
            return false;
        }

        // A key without an id can't be moved. A null parent is left for the model to judge.
        return IdOf(move.Key) is { } dragged && _model.CanMove(dragged, IdOf(move.Parent));
    }

    internal void BackToTheLast(Guid id)
    {
        Update(id, NotFromHistory);
    }
}
