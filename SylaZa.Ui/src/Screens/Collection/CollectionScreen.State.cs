using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Components.Environments;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen

{
    private CollectionTreeNodes? _treeNodes;

    private SylaZa.Contracts.Sessions.RenromexSession LeftAs()
    {
        var editor = _workspace.ToSession();
        var groups = new List<Jalronor.Sdk.Desktop.Sessions.EditorTabGroup<SylaZa.Contracts.Sessions.RenromexTab>>(editor.Groups.Count);
        foreach (var group in editor.Groups)
        {
            var tabs = new List<SylaZa.Contracts.Sessions.RenromexTab>(group.Tabs.Count);
            // Tabs opened from history are left out, so they do not come back in a later session.
            foreach (var tab in group.Tabs)
                if (!tab.OfHistory)
                    tabs.Add(tab.Kept());
            groups.Add(Jalronor.Sdk.Desktop.Sessions.EditorTabGroup<SylaZa.Contracts.Sessions.RenromexTab>.Of(tabs, group.Selected));
        }
        var expanded = new Guid[_treeState.Expanded.Count];
        var i = 0;
        foreach (var id in _treeState.Expanded) expanded[i++] = id;
        // Expanded ids are sorted so the same set always gives the same session, letting equality
        // with the kept session find real changes.
        Array.Sort(expanded);
        return new()
        {
            Editor = Jalronor.Sdk.Desktop.Sessions.EditorSession<SylaZa.Contracts.Sessions.RenromexTab>.Of(groups, editor.FocusedGroup, editor.Orientation, IsToolWindowOpen),
            Expanded = expanded,
            Selected = _treeState.Selected,
            RequestLabel = _requestLabel,
            Favorites = _favorites.Ids,
            FavoritesClosed = _favorites.Closed
        };
    }

    private void SessionChanged()
    {
        // A save is asked for only once a session has been kept, outside of restoring, and while
        // the tree shown belongs to this collection, so one collection's state is never saved
        // under another's scope.
        if (!_restoring && _kept is not null && _treeOf == Id && _sessionSave is not null)
        {
            _sessionChanged = true;
            // The scope is captured now, so a later save still goes to the collection that changed
            // even after switching.
            _sessionScope = Scope;
            _ = _sessionSave.AskAsync(CancellationToken.None);
        }
    }

    private void TreeChanged()
    {
        DrawTheTree();
        SessionChanged();
    }

    private void NoteTheToolWindow()
    {
        var open = IsToolWindowOpen;
        if (open == _toolWindowOpen) return;
        _toolWindowOpen = open;
        SessionChanged();
    }

    private void KeepTheSessionWhenReopenedOtherwise()
    {
        _toolWindowOpen = IsToolWindowOpen;
        var kept = _kept;
        // On reopening, a save is asked for only when the current state differs from the kept one.
        if (kept is not null && _treeOf == Id && !LeftAs().Equals(kept))
            SessionChanged();
    }

    private async Task KeepTheSessionNowAsync()
    {
        // Addresses and the tool window state are read first, so the session written holds them.
        await ReadTheAddressesNowAsync();
        NoteTheToolWindow();
        await KeepTheSessionAsync(CancellationToken.None);
    }

    private async Task KeepTheSessionAsync(CancellationToken cancellationToken)
    {
        // Nothing is saved unless a change was noted; the flag is cleared before the save, so a
        // change noted during it asks for another.
        if (!_sessionChanged || _sessionScope is not { } scope) return;
        _sessionChanged = false;
        var session = LeftAs();
        try
        {
            await Dispatcher.SendAsync(new Jalronor.Sdk.Desktop.Sessions.SaveEditorSession<SylaZa.Contracts.Sessions.RenromexSession>(scope, session), cancellationToken);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException or ObjectDisposedException)
        {
            // keeping a session is not worth ruining things over
        }
    }

    private Task FlushTheSessionAsync() => _sessionSave?.FlushAsync() ?? Task.CompletedTask;

    private PopupLine SpecificationMenuLine => new()
    {
        Key = SpecificationLine,
        Label = _specification is null ? Text["Collection_LinkSpecification"] : Text["Collection_SyncSpecification"],
        Value = _specification is null ? "link" : "sync",
        Icon = "general/refresh"
    };

    private async Task ReadTheSpecificationAsync() => _specification = await Dispatcher.QueryAsync(new GetSpecificationSource(Id));

    internal void TreeRowsDrawn(int count)
    {
        if (!_splashHeld.Value) return;
        _rowsOnThePage = count > 0;
        LetGoOfTheSplashWhenDrawn();
    }

    internal void TabDrawn() => LetGoOfTheSplashWhenDrawn();

    private void TakeInTheArrangementForTheSplash()
    {
        if (!_splashHeld.Value || _arranged) return;
        _arranged = true;
        LetGoOfTheSplashWhenDrawn();
    }

    private void EndTheFirstOpening()
    {
        _firstOpeningEnded = true;
        LetGoOfTheSplashWhenDrawn();
    }

    private void LetGoOfTheSplashWhenDrawn()
    {
        // The splash is let go only after the first opening ended, the layout is taken in and the
        // tabs are drawn, in whatever order those arrive.
        if (!_splashHeld.Value || !_firstOpeningEnded || !_arranged || !TheTabsAreDrawn) return;
        // With the tool window open over a tree known to have items, the splash waits until at
        // least one row has been drawn.
        if (IsToolWindowOpen && !TreeIsEmpty && !_rowsOnThePage) return;
        _splashHeld.Set(false);
    }

    /// <summary>
    /// The way to where you are: the collection first, which opens a list of the others, then each
    /// folder on the way to the focused tab as a link you could jump to.
    /// </summary>
    private IReadOnlyList<StatusBarEntry> Breadcrumb
    {
        get
        {
            var view = Session.Open;
            if (view is null) { _breadcrumbOfOpen = null; return _breadcrumb = NoPath; }
            // With no tabs open there is no focused request, so the path shows the collection
            // alone.
            var focused = _workspace.IsEmpty ? (Guid?)null : Current?.Id;
            // The path is rebuilt only when the open collection, the focused tab or the tree's
            // places have changed; otherwise the last entries are handed back.
            if (view == _breadcrumbOfOpen && focused == _breadcrumbOfTab && _model.Places == _breadcrumbOfTree) return _breadcrumb;
            _breadcrumbOfOpen = view;
            _breadcrumbOfTab = focused;
            _breadcrumbOfTree = _model.Places;
            var collection = new StatusBarEntry { Key = _pathId, Text = view.Name, Popup = CollectionsOfThePath };
            if (focused is not { } id || PathTo(id) is not { } path) return _breadcrumb = [collection];
            var entries = new StatusBarEntry[path.Length + 1];
            entries[0] = collection;
            for (var i = 0; i < path.Length; i++)
            {
                var place = path[i].Id;
                entries[i + 1] = new()
                {
                    Key = $"{_pathId}-{place:N}",
                    Text = path[i].Name,
                    OnClick = EventCallback.Factory.Create(this, () => RevealAsync(place))
                };
            }
            return _breadcrumb = entries;
        }
    }

    /// <summary>Walking a link opens every folder along its way, the last of them chosen.</summary>
    private async Task RevealAsync(Guid id)
    {
        // Only a path with at least one step can be revealed; the last place is the one walked to,
        // the steps before it are its ancestors to open.
        if (PathTo(id) is not [.. var steps, var last]) return;
        // A search in progress is cleared first, because while searching the tree shows found
        // lines rather than the real tree the reveal acts on.
        if (Searching) SearchFor(string.Empty);
        _treeState.Follow(id, IdsOf(steps));
        if (last.Kind is TreeItemKind.Folder) _treeState.ExpandFolder(id);
        if (_frame is not null) await _frame.OpenAsync("collection");
    }

    internal IReadOnlyList<ProjectSwitcherEntry> Switchable
    {
        get
        {
            // The switcher entries are rebuilt only when the collection list is a new instance.
            if (ReferenceEquals(_switchableOf, _collections)) return _switchable;
            var entries = new ProjectSwitcherEntry[_collections.Count];
            for (var i = 0; i < entries.Length; i++)
            {
                var collection = _collections[i];
                entries[i] = new()
                {
                    Key = KeyOf(collection.Id),
                    Name = collection.Name,
                    Initials = collection.Initials,
                    Color = Jalronor.Sdk.Desktop.Ui.Components.Projects.IdentityColors.ToProjectColor(collection.Color),
                    Detail = collection.Requests switch
                    {
                        0 => Text["Collection_Switcher_Empty"],
                        1 => Text["Collection_Switcher_OneRequest"],
                        var count => Text["Collection_Switcher_Requests", count]
                    }
                };
            }
            _switchableOf = _collections;
            _switchable = entries;
            return _switchable;
        }
    }

    /// <summary>The header's choices for these environments, made again only when the list itself changes.</summary>
    internal IReadOnlyList<HeaderChoiceOption> EnvironmentChoicesOf(IReadOnlyList<Contracts.Environments.EnvironmentDraft> environments)
    {
        if (!ReferenceEquals(_environmentChoicesOf, environments))
        {
            _environmentChoicesOf = environments;
            _environmentChoices = EnvironmentChoices.Of(environments);
        }
        return _environmentChoices;
    }

    private string? NameOfTheCollectionRead(Guid id)
    {
        for (var i = 0; i < _collections.Count; i++)
            if (_collections[i].Id == id) return _collections[i].Name;
        return null;
    }

    /// <summary>
    /// Reads the saved collections, so the switcher can list them and name the one switched to.
    /// </summary>
    internal async Task ReadTheCollectionsAsync()
    {
        _collections = (await SavedCollectionsDispatching.ListCollectionsAsync(Dispatcher, CancellationToken.None)).Collections;
        DrawTheToolbar();
    }

    /// <summary>
    /// Moves to another collection in this window, unless it is the one open here or a window already
    /// showing it can be brought forward. With unsaved work, and other windows to open, asks where first.
    /// </summary>
    internal void Switch(string key)
    {
        // The key must be a Guid in text; anything else throws.
        var id = Guid.Parse(key);
        // Switching to the collection already open, or one another window shows and can bring
        // forward, does nothing here.
        if (id == Session.Open?.Id || Windows.BringToFront(id)) return;
        var name = NameOfTheCollectionRead(id);
        // The choice of where to open is offered only with unsaved tabs and when other windows can
        // be opened; otherwise leaving decides about the unsaved work.
        if (ModifiedCount > 0 && Windows.OpensOthers)
        {
            _choosingWhere = new(id, name ?? string.Empty);
            DrawTheDialogs();
            return;
        }
        Leave(() => SwitchTo(id, name));
    }

    /// <summary>Opens the chosen collection in this window, after leaving the current one.</summary>
    internal void OpenHere()
    {
        if (_choosingWhere is not { } choosing) return;
        _choosingWhere = null;
        Leave(() => SwitchTo(choosing.Collection, choosing.Name));
    }

    /// <summary>Opens the chosen collection in a new window.</summary>
    internal Task OpenElsewhereAsync()
    {
        if (_choosingWhere is not { } choosing) return Task.CompletedTask;
        _choosingWhere = null;
        return Windows.OpenInANewWindowAsync(choosing.Collection);
    }

    /// <summary>Declines, and leaves the unsaved tabs where they are.</summary>
    internal void StayInTheCollection() => _choosingWhere = null;

    /// <summary>Opens another window onto a collection, without giving this one up.</summary>
    internal Task OpenInANewWindowAsync(string key) => Windows.OpenInANewWindowAsync(Guid.Parse(key));

    /// <summary>Whether collections can be opened in windows of their own.</summary>
    internal bool OpensOtherWindows => Windows.OpensOthers;

    /// <summary>The collection open here, if any.</summary>
    internal CollectionSummary? OpenCollection => Session.Open;

    /// <summary>The name of the collection being switched to.</summary>
    internal string? SwitchingTo => _switchingTo;

    private void SwitchTo(Guid id, string? name)
    {
        _switchingTo = name;
        Navigation.NavigateTo(CollectionAddress.Of(id), false, false);
    }

    internal void OfferToCreate(string sought)
    {
        _createRefusal = null;
        _creatingFrom = sought;
        DrawTheDialogs();
    }

    internal void StopCreating() => _creatingFrom = null;

    internal Task CreateTheCollectionAsync(string name) => LeaveAsync(UnsavedChangesAction.Continue, async () =>
    {
        _creatingNow = true;
        _createRefusal = null;
        NewCollectionAnswer answer;
        try { answer = await SavedCollectionsDispatching.CreateCollectionAsync(Dispatcher, name, CancellationToken.None); }
        finally { _creatingNow = false; }
        // Without a created id the refusal is kept for the dialog, and the creating dialog stays
        // open.
        if (answer.CreatedId is { } id)
        {
            _creatingFrom = null;
            SwitchTo(id, name);
        }
        else
        {
            _createRefusal = answer.Refusal;
        }
    });

    internal string SearchText => _search;

    /// <summary>The rows the tree is drawn from, made again only when what they come from changes.</summary>
    internal TreeRows Rows => _rows;

    internal string SelectedKey => _treeState.SelectedKey;
    /// <summary>Whether the tree has been read yet; until then it is not known to be empty.</summary>
    internal bool TreeRead => _model.Read;
    internal bool TreeIsEmpty => _model.Read && _model.IsEmpty;
    internal string? UnreadableFileMovedTo => _model.UnreadableFileMovedTo;
    internal bool Searching => Sought.Length > 0;
    private string Sought => _search.Trim();

    private CollectionTreeNodes TreeNodes => _treeNodes ?? (_treeNodes = new CollectionTreeNodes(BeforeOf));

    internal void Entered(CollectionTreePanel panel) => _treePanel = panel;

    internal void Left(CollectionTreePanel panel)
    {
        // Only the panel that entered clears it, so a panel leaving after another has entered does
        // not drop the newer one.
        if (ReferenceEquals(_treePanel, panel)) _treePanel = null;
    }

    /// <summary>The place for an id, as the model knows it.</summary>
    private TreePlace Find(Guid id) => _model.Find(id);

    private TreePlace[]? PathTo(Guid id) => _model.PathTo(id);

    private static Guid[] IdsOf(ReadOnlySpan<TreePlace> places)
    {
        var ids = new Guid[places.Length];
        for (var i = 0; i < places.Length; i++) ids[i] = places[i].Id;
        return ids;
    }

    private async Task ReadTheTreeAsync()
    {
        var expanded = _treeState.Expanded;
        _model.Take(await Dispatcher.QueryAsync(new GetCollectionTree(Id) { Expanded = expanded }), expanded);
        await KeepTheFavoritesThereAsync();
        LayOutTheTree();
        DrawTheTree();
        DrawThePath();
        await ReadTheCollectionsAsync();
    }

    /// <summary>
    /// Reads the folders that are open but not yet read: a single one as a branch of its own, more than
    /// one, or an unknown set, by reading the whole tree again.
    /// </summary>
    private async Task ReadTheFoldersOpenedAsync()
    {
        // Until the tree is first read there is nothing to add branches to.
        if (!_model.Read) return;
        var expanded = _treeState.Expanded;
        var unread = _model.UnreadAmong(expanded);
        // A null set of unread folders means it is not known which are unread, and falls to
        // reading the whole tree, as does more than one.
        switch (unread?.Count)
        {
            case 0: return;
            case 1:
                _model.Take(await Dispatcher.QueryAsync(new GetTreeBranch(Id, unread![0]) { Expanded = expanded }), expanded);
                LayOutTheTree();
                break;
            default: await ReadTheTreeAsync(); break;
        }
    }

    private void ExpandedChanged()
    {
        LayOutTheTree();
        // Folders opened are read afterwards, on the component's context, without holding up the
        // layout.
        _ = InvokeAsync(ReadTheFoldersOpenedAsync);
    }

    /// <summary>
    /// Turns what is known into <see cref="TreeRows"/>, and draws the tree, only when something they are
    /// made from has changed.
    /// </summary>
    private void LayOutTheTree()
    {
        if (!_model.Read) return;
        var cut = Clipboard.CutIn(Id);
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> nodes;
        IReadOnlySet<string> expanded;
        if (Searching && _found is { } found)
        {
            nodes = FoundNodes(found, cut);
            expanded = _searchExpanded;
        }
        else
        {
            (nodes, expanded) = WithTheFavorites(TreeNodes.Of(_model, _treeState.Expanded, cut, _requestLabel), cut);
        }
        // Rows are rebuilt only when the node list or expanded set is a different instance; this
        // relies on the sources handing back the same objects while nothing changed, so a change
        // made in place would not be seen.
        if (_rowsOf is var (forNodes, forExpanded) && ReferenceEquals(forNodes, nodes) && ReferenceEquals(forExpanded, expanded)) return;
        _rowsOf = (nodes, expanded);
        _rows = TreeRows.Of(nodes, expanded);
        DrawTheTree();
    }

    /// <summary>
    /// What a search found, laid out as tree lines, or a single placeholder when nothing matched; kept as
    /// long as the search and what is cut stay the same.
    /// </summary>
    private IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> FoundNodes(TreeSearch found, IReadOnlyList<Guid> cut)
    {
        // The placeholder or found lines are reused while the same search result and the same cut
        // list are in hand, so the tree does not redraw on every pass.
        if (_foundOf is var (forFound, forCut, forNodes) && ReferenceEquals(forFound, found) && ReferenceEquals(forCut, cut)) return forNodes;
        IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem> nodes = found.Items.Count > 0
            ? TreeNodes.Of(found, cut, _foundBy)
            : new[] { new Jalronor.Sdk.Ui.Components.Trees.TreeItem { Key = NoMatchKey, Label = Text["Collection_Search_NoMatch"], Placeholder = true } };
        _foundOf = (found, cut, nodes);
        return nodes;
    }

    internal void Expand(IReadOnlySet<string> keys)
    {
        // While found lines are shown, expanding only changes the search's own open set and leaves
        // the tree's kept state alone.
        if (Searching && _found is not null)
        {
            _searchExpanded = keys;
            LayOutTheTree();
            return;
        }
        // Once rows exist, expanding goes through the favorites so both the favorite rows and the
        // tree stay in step; before that, only the tree state is told.
        if (_rowsOf is var (_, expanded)) ExpandWithTheFavorites(keys, expanded);
        else _treeState.Expand(keys);
    }

    internal void Select(string key) => _treeState.Select(key);

    /// <summary>
    /// Searches once typing pauses. A blank search puts the tree back as it was.
    /// </summary>
    internal void SearchFor(string text)
    {
        _search = text;
        _searchPause?.Dispose();
        _searchPause = null;
        if (!Searching)
        {
            StopSearching();
            LayOutTheTree();
            return;
        }
        // The timer fires once after the pause; each keystroke disposes the previous timer, so
        // only the last pause starts a search.
        _searchPause = Clock.CreateTimer(state => _ = InvokeAsync(SearchNowAsync), null, OptionSearch.Interval, Timeout.InfiniteTimeSpan);
    }

    private async Task SearchNowAsync()
    {
        // A blank or whitespace-only search does nothing.
        if (Sought is not [_, ..] sought) return;
        _searching?.Cancel();
        _searching?.Dispose();
        var searching = new CancellationTokenSource();
        _searching = searching;
        // The request label is captured before the query so the found rows are laid out with the
        // label they were searched by, even if the label changes while waiting.
        var label = _requestLabel;
        TreeSearch found;
        try { found = await Dispatcher.QueryAsync(new SearchCollectionTree(Id, sought, label), searching.Token); }
        catch (OperationCanceledException) when (searching.IsCancellationRequested) { return; }
        // The search ran while typing could go on, so a result is dropped unless the text it was
        // for is still what is sought and no newer search has replaced this one; otherwise an
        // older, slower answer could overwrite a newer one.
        if (sought != Sought || _searching != searching) return;
        // The search opens what the tree already has open plus every folder leading to a match,
        // compared ordinally as keys.
        var opened = new HashSet<string>(_treeState.ExpandedKeys, StringComparer.Ordinal);
        foreach (var id in found.Opened) opened.Add(KeyOf(id));
        _found = found;
        _foundBy = label;
        _searchExpanded = opened;
        LayOutTheTree();
    }

    private void StopSearching()
    {
        _searchPause?.Dispose();
        _searchPause = null;
        _searching?.Cancel();
        _searching?.Dispose();
        _searching = null;
        _found = null;
        _foundOf = null;
        _searchExpanded = System.Collections.Immutable.ImmutableHashSet<string>.Empty;
    }

    internal async Task PressInSearchAsync(KeyboardEventArgs pressed)
    {
        switch (pressed.Key)
        {
            // Escape clears the box, and once it is clear, goes back to the tree.
            case "Escape":
                // Escape first clears a non-empty box, and only on an empty one moves focus to the
                // tree.
                if (_search.Length > 0) SearchFor(string.Empty);
                else if (_treePanel is not null) await _treePanel.FocusTheTreeAsync();
                break;
            case "ArrowDown":
                if (_treePanel is not null) await _treePanel.SelectTheFirstRowAsync();
                break;
        }
    }
}
