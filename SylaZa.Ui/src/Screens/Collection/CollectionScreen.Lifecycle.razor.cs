using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Runs;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// One open collection inside its own desktop window: a tree of its folders
/// and requests beside a tabbed list of the requests open in this window.
/// The tabs and the tree are this window's alone.
/// </summary>
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    [Parameter]
    public Guid Id { get; set; }

    /// <summary>A request to open with the collection, when the address names one.</summary>
    [SupplyParameterFromQuery(Name = "request")]
    public Guid? Request { get; set; }

    /// <summary>The open collection.</summary>
    [Inject]
    private CollectionSession Session { get; set; } = null!;

    [Inject]
    private CollectionWindows Windows { get; set; } = null!;

    /// <summary>This window's notifications.</summary>
    [Inject]
    private WindowNotificationCentre Notifications { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IStringLocalizer<CollectionScreen> Text { get; set; } = null!;

    [Inject]
    private VersionRunning Version { get; set; } = null!;

    [Inject]
    private ILogger<CollectionScreen> Log { get; set; } = null!;

    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = null!;

    [Inject]
    private IStringLocalizer<RequestEditor> EditorText { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ResponsePanel> ResponseText { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ScriptWording> ScriptText { get; set; } = null!;

    /// <summary>The name a response takes when none was given.</summary>
    private string UnnamedResponse => ResponseText["ResponsePanel_SaveUnnamed"];

    [Inject]
    private IStringLocalizer<RequestAuthEditor> AuthText { get; set; } = null!;

    /// <summary>The product's name.</summary>
    private string ProductName => AppText["App_ProductName"];

    /// <summary>
    /// What New makes, in the order it shows them: a request first, a folder after.
    /// </summary>
    internal IReadOnlyList<PopupCell> NewLines =>
    [
        new PopupLine { Key = NewRequestLine, Label = Text["Collection_NewRequest"], Icon = "general/add" },
        new PopupLine { Key = NewFolderLine, Label = Text["Collection_NewFolder"], Icon = "nodes/folder" },
    ];

    /// <summary>
    /// New: a request in the collection or a folder of it - the same from a
    /// folder's menu, which makes it inside the folder. A copied curl opens
    /// as a request of its own.
    /// </summary>
    private PopupLine NewMenuLine =>
        new()
        {
            Key = NewLine,
            Label = Text["Collection_New"],
            Icon = "general/add",
            Children = [.. NewLines, NewCurlMenuLine],
        };

    protected override void OnInitialized()
    {
        Session.Changed += CollectionChanged;
        _workspace.Changed += EditorChanged;
        Watches.FollowAsync<SavedCollectionsChanged>(
            Dispatcher,
            new WatchSavedCollections(),
            change => InvokeAsync(() => TakeTheCollectionsAsync(change)),
            Log,
            _ => Task.CompletedTask,
            _closed.Token);
        _treeState.ExpandedChanged += ExpandedChanged;
        _treeState.ExpandedChanged += TreeChanged;
        _treeState.SelectedChanged += TreeChanged;
        _drawnOpen = Session.Open?.Id;
        StartKeepingTheSession();
        StartReadingTheAddresses();
        GuardTheClosing();
        FollowTheSchedules();
        ReadTheVersionAsync();
    }

    /// <summary>
    /// Reads the version this window runs and shows it once read.
    /// </summary>
    private async Task ReadTheVersionAsync()
    {
        var reading = Version.ReadAsync(_closed.Token);
        // A task that has already finished when first looked at means the value was read
        // synchronously, so the render still to come shows it and no second render is asked for.
        var read = reading.IsCompleted;
        try
        {
            _version = await reading;
        }
        catch (OperationCanceledException) when (_closed.IsCancellationRequested)
        {
            return;
        }
        if (!read)
        {
            // The read finished after the render that followed initialization, so the window is
            // drawn again from the renderer's own context.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Opens the collection every time another is navigated to in this
    /// window, and reads its tree when it is not the one this window has already.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Prerendering opens no session and reads no tree; only the interactive render does that
        // work.
        if (!RendererInfo.IsInteractive)
        {
            return;
        }
        // Leaves the window when there is no collection to open in it.
        if (Session.Open?.Id != Id)
        {
            // A collection still being opened from an earlier navigation is cancelled before the
            // next one starts, so only the latest Id can finish opening.
            _opening?.Cancel();
            _opening?.Dispose();
            _opening = new CancellationTokenSource();
            // A collection that cannot be opened sends the window back to the start page instead
            // of showing an empty screen.
            if (!await Session.OpenAsync(Id, _opening.Token))
            {
                _switchingTo = null;
                Navigation.NavigateTo("/", forceLoad: false);
                return;
            }
        }
        // The tree is read once for each collection; later parameter changes for the same Id, such
        // as a new request query, skip everything below.
        if (_treeOf != Id)
        {
            _treeOf = Id;
            // A window that opens a session writes nothing while it does.
            _restoring = true;
            try
            {
                // The previous collection's pending session is written before its tabs and tree
                // are forgotten; after those are cleared there would be nothing left to write.
                await FlushTheSessionAsync();
                TreeNodes.Forget();
                _treeState.Forget();
                ForgetTheFavorites();
                SearchFor(string.Empty);
                CloseEveryTab();
                CloseTheEnvironments();
                _notReopened = 0;
                // The saved session is read before the tree, and restored only after the tree,
                // environments and schedules, because restoring it opens tabs that need items from
                // all of those.
                await ReadTheSessionAsync();
                await ReadTheTreeAsync();
                await ReadTheEnvironmentsAsync();
                _runTab = "run";
                _reportAsked = null;
                await ReadTheSchedulesAsync();
                await RestoreTheSessionAsync();
                // The request in the address is opened last, so it ends up as the active tab above
                // whatever tabs the session restored.
                await OpenTheRequestOfTheAddressAsync();
            }
            finally
            {
                // Writing is turned back on even when a step throws, so the window does not stay
                // unable to save its session.
                _restoring = false;
            }
            KeepTheSessionWhenReopenedOtherwise();
            FollowedAsOpened();
            ReadTheMarksOfTheNewTabsAsync();
            // The window is shown only once its collection is loaded and named.
            await Windows.ShowAsync(Id, Session.Open?.Name);
            EndTheFirstOpening();
        }
        // The address now names this window's collection.
        _switchingTo = null;
    }

    /// <summary>
    /// Opens the request the address names inside the open collection.
    /// </summary>
    private async Task OpenTheRequestOfTheAddressAsync()
    {
        if (Request is not { } request)
        {
            return;
        }
        var path = PathTo(request);
        // The address opens only a request; an unknown Id or a folder's Id is ignored.
        if (path is not [.. var parents, { Kind: TreeItemKind.Request }])
        {
            return;
        }
        // Every parent folder is expanded so that the opened request is visible in the tree.
        _treeState.Reveal(request, IdsOf(parents));
        await OpenAsync(request);
    }

    /// <summary>
    /// Takes the shortcuts on the first interactive render, and focuses the
    /// tree after a render when asked to.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && RendererInfo.IsInteractive)
        {
            await KeepTheShortcutsAsync();
        }
        NoteTheToolWindow();
        await FocusTheTreeWhenAskedAsync();
    }

    /// <summary>
    /// The tree takes focus again when a dialog has just closed and the
    /// collection has one.
    /// </summary>
    internal async Task FocusTheTreeWhenAskedAsync()
    {
        // Focus is taken only while no naming, renaming, curl-import or removal dialog is open;
        // otherwise the tree would steal focus from the dialog's input. The request stays pending
        // until those dialogs close.
        if (_focusTheTree && _treePanel is { } panel
            && !TreeIsEmpty
            && _renaming == null && _naming == null && _importingCurl == null && _removing == null)
        {
            _focusTheTree = false;
            await panel.FocusTheTreeAsync();
        }
    }

    /// <summary>The lines of the tree's menu - its own for its own parts, and Favorites' own for its folder.</summary>
    internal IReadOnlyList<PopupCell> MenuLines(TreeMenuRequest menu)
    {
        var item = IdOf(menu.Key) is { } id ? Find(id) : null;
        // Favorites lines carry keys of their own, so they are checked before any other kind and
        // get a separate menu, or none when the item cannot be found.
        if (CollectionTreeNodes.IsInTheFavorites(menu.Key))
        {
            return item != null ? FavoriteMenuLines(item) : [];
        }
        var rule = new PopupSeparator();
        var settings = new PopupLine
        {
            Key = SettingsLine, Label = Text["Collection_Settings"], Icon = "general/settings",
        };
        var rename = new PopupLine
        {
            Key = RenameLine, Label = Text["Collection_Rename"], Icon = "general/edit",
        };
        var remove = new PopupLine
        {
            Key = RemoveLine, Label = Text["Collection_Remove"], Icon = "general/remove",
        };
        // A null item means the collection root, or a key whose item is no longer found; both get
        // the collection's menu.
        return item?.Kind switch
        {
            TreeItemKind.Folder =>
            [
                NewMenuLine, settings, RunMenuLine, ScheduleMenuLine, rule,
                .. ClipboardLines, PasteMenuLine, rule,
                FavoriteMenuLine(item!.Id), rename, remove, rule, RequestLabelMenuLine,
            ],
            TreeItemKind.Request =>
            [
                new PopupLine
                {
                    Key = OpenLine, Label = Text["Collection_Open"], Icon = "general/openNewTab",
                },
                rule, .. ClipboardLines, CopyAsMenuLine, rule,
                FavoriteMenuLine(item!.Id), rename, remove, rule, RequestLabelMenuLine,
            ],
            _ =>
            [
                NewMenuLine, settings, RunMenuLine, ScheduleMenuLine, rule, PasteMenuLine, rule,
                new PopupLine { Key = CookiesLine, Label = Text["Collection_ManageCookies"] },
                new PopupLine
                {
                    Key = ExportLine, Label = Text["Collection_Export"], Icon = "general/download",
                }, SpecificationMenuLine, rule, RequestLabelMenuLine,
            ],
        };
    }

    /// <summary>
    /// The title asking whether the item is to go - worded apart for a
    /// request, an empty folder, a folder of one request and a larger folder.
    /// </summary>
    internal static Said RemoveTitle(TreePlace item) => item.Kind switch
    {
        TreeItemKind.Request => new Said("Collection_RemoveRequest_Title", [item.Name]),
        _ => item.Requests switch
        {
            0 => new Said("Collection_RemoveEmptyFolder_Title", [item.Name]),
            1 => new Said("Collection_RemoveFolderOfOne_Title", [item.Name]),
            _ => new Said("Collection_RemoveFolder_Title", [item.Name, item.Requests]),
        },
    };

    /// <summary>The request's method first in its line - none for a folder.</summary>
    private static RenderFragment? BeforeOf(SylaZa.Contracts.Requests.TreeItem item) =>
        item.Method is { } method ? MethodOf(method, true) : null;

    /// <summary>How the request's line is known to the tree.</summary>
    internal static string KeyOf(Guid id) => CollectionTreeNodes.KeyOf(id);

    /// <summary>Which request a line key means - null for a folder's.</summary>
    private static Guid? IdOf(string key) => CollectionTreeNodes.IdOf(key);

    /// <summary>Opens the request a tree line means.</summary>
    internal Task ActivateAsync(string key) =>
        IdOf(key) is { } id ? OpenAsync(id) : Task.CompletedTask;

    /// <summary>Folds every folder shut.</summary>
    internal void CollapseAll() => _treeState.CollapseAll();

    /// <summary>Shuts New if it is open and opens it if it is not.</summary>
    internal void ToggleNew()
    {
        _newOpen = !_newOpen;
        DrawTheDialogs();
    }

    /// <summary>
    /// Moves a line of the tree into a folder or to the collection itself -
    /// never into or out of Favorites.
    /// </summary>
    internal async Task MoveAsync(TreeMove move)
    {
        // A line cannot be dragged into or out of Favorites, and a folder key resolves to no Id,
        // so both cases end here without sending anything.
        if (CollectionTreeNodes.IsInTheFavorites(move.Key)
            || CollectionTreeNodes.IsInTheFavorites(move.Parent)
            || IdOf(move.Key) is not { } moved)
        {
            return;
        }
        var folder = IdOf(move.Parent);
        // The position counts only where the folder's lines are open and read.
        int? position = folder is not { } parent
            || (_treeState.Expanded.Contains(parent) && _model.BranchOf(parent) != null)
            ? move.Position
            : null;
        var answer = await Dispatcher.SendAsync<TreeChangeAnswer>(
            new MoveTreeItem(Id, moved, folder, position), CancellationToken.None);
        // The answer is taken into the model before anything else, so that even a refused move
        // leaves the model matching what was applied.
        _model.Take(answer);
        if (answer.Changed && folder is { } into)
        {
            _treeState.ExpandFolder(into);
        }
        await ChangedAsync(answer, Text["Collection_Move_Refused"]);
        // Any refusal other than the item being gone can leave the tree stale, so it is read
        // again; a gone item has already been shown by ChangedAsync.
        if (answer.Refusal is not (null or RequestRefusal.NotFound))
        {
            await ReadTheTreeAsync();
        }
    }

    /// <summary>Asks for the name of a folder or request to make under the parent.</summary>
    internal void AskForTheName(TreeItemKind kind, Guid? parent)
    {
        _namingRefusal = null;
        _naming = new Naming { Kind = kind, Parent = parent };
        DrawTheDialogs();
    }

    /// <summary>Asks for the name of what was chosen from New.</summary>
    internal void ChooseNew(string key)
    {
        CloseNew();
        switch (key)
        {
            case NewRequestLine:
                AskForTheName(TreeItemKind.Request, WhereTheSelectionIs());
                break;
            case NewFolderLine:
                AskForTheName(TreeItemKind.Folder, WhereTheSelectionIs());
                break;
        }
    }

    /// <summary>
    /// The folder the selection stands in - the selected folder itself, or
    /// the folder of the selected request; null for the collection.
    /// </summary>
    private Guid? WhereTheSelectionIs()
    {
        if (IdOf(_treeState.SelectedKey) is not { } selected
            || PathTo(selected) is not [.. var parents, var last])
        {
            return null;
        }
        if (last.Kind == TreeItemKind.Folder)
        {
            return last.Id;
        }
        // A request placed directly in the collection has no parent folder, so new items go to the
        // collection root.
        return parents is [.., var parent] ? parent.Id : null;
    }

    /// <summary>The title of the naming box.</summary>
    internal string NamingTitle(TreeItemKind kind) =>
        kind == TreeItemKind.Folder ? Text["Collection_NewFolder"] : Text["Collection_NewRequest"];

    /// <summary>The name the naming box suggests.</summary>
    internal string NamingSuggestion(TreeItemKind kind) =>
        kind == TreeItemKind.Folder ? Text["Collection_NewFolder_Name"] : Text["Collection_NewRequest_Name"];

    /// <summary>
    /// Makes the named folder or request; a refusal is said beneath the box,
    /// and a collection gone meanwhile closes the box and reads the tree again.
    /// </summary>
    internal async Task CreateAsync(Naming naming, string name)
    {
        _namingNow = true;
        _namingRefusal = null;
        TreeChangeAnswer answer;
        try
        {
            answer = naming.Kind == TreeItemKind.Folder
                ? await Dispatcher.SendAsync<TreeChangeAnswer>(
                    new CreateFolder(Id, naming.Parent, name), CancellationToken.None)
                : await Dispatcher.SendAsync<TreeChangeAnswer>(
                    new CreateRequest(Id, naming.Parent, name), CancellationToken.None);
        }
        finally
        {
            // The busy flag is cleared even when sending throws, so the naming box does not stay
            // locked.
            _namingNow = false;
        }
        if (answer.CreatedId is { } created)
        {
            await CreatedAsync(naming, created);
            return;
        }
        if (answer.Refusal == RequestRefusal.NotFound)
        {
            _naming = null;
            Notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Message = "Collection_Gone_Text",
                Kind = NotificationKind.Warning,
                Title = Text["Collection_Gone_Title"],
                Text = Text["Collection_Gone_Text"],
            });
            await ReadTheTreeAsync();
            return;
        }
        _namingRefusal = answer.Refusal == RequestRefusal.TooDeep
            ? new Said("Collection_TooDeep", [TreeItemLimits.MaximumDepth])
            : NameRefusalOf(answer.Refusal, naming.Kind);
    }

    /// <summary>Shows what was made, selected, and opens it when it is a request.</summary>
    private async Task CreatedAsync(Naming naming, Guid created)
    {
        _naming = null;
        if (naming.Parent is { } parent)
        {
            // The parent is expanded before the tree is read again, so that the new item's line is
            // loaded and can be selected.
            _treeState.ExpandFolder(parent);
        }
        await ReadTheTreeAsync();
        _treeState.Select(KeyOf(created));
        _focusTheTree = true;
        if (naming.Kind == TreeItemKind.Request)
        {
            await OpenAsync(created);
        }
    }

    /// <summary>Closes the naming box and returns focus to the tree.</summary>
    internal void StopNaming()
    {
        _naming = null;
        _focusTheTree = true;
    }

    /// <summary>
    /// Opens the tree's menu - never for the Favorites folder itself; the
    /// collection's own menu reads the specification first.
    /// </summary>
    internal async Task OpenMenuAsync(TreeMenuRequest request)
    {
        // The Favorites folder itself has no menu.
        if (request.Key == "favorites")
        {
            return;
        }
        if (request.Key == null)
        {
            // The collection's menu includes a specification line, so the specification is read
            // before that menu is drawn.
            await ReadTheSpecificationAsync();
        }
        _menu = request;
        DrawTheDialogs();
    }

    /// <summary>Opens the collection's menu where the empty part of the tree was pressed.</summary>
    internal Task EmptyMenuAsync(MouseEventArgs pressed) =>
        OpenMenuAsync(new TreeMenuRequest
        {
            Key = null,
            Origin = PopupOrigin.At(pressed.ClientX, pressed.ClientY),
        });

    public async ValueTask DisposeAsync()
    {
        // Cancellation starts first so that background watches and reads stop while the other
        // parts are taken down; it is awaited before the handlers are unhooked.
        var stopping = _closed.CancelAsync();
        _closeGuard?.Dispose();
        LeaveTheRun();
        await stopping;
        _workspace.Changed -= EditorChanged;
        _treeState.ExpandedChanged -= ExpandedChanged;
        _treeState.ExpandedChanged -= TreeChanged;
        _treeState.SelectedChanged -= TreeChanged;
        StopSearching();
        // The last session is written when the window closes.
        if (_sessionSave != null)
        {
            // Disposing the session saver is what writes the last session, so it has to happen
            // before the schedules, sendings and shortcuts that the session might still read are
            // released.
            await _sessionSave.DisposeAsync();
        }
        _addresses?.Dispose();
        // A close the window is still waiting on is answered with false, so nothing is left
        // waiting on a window that is gone.
        Answer(false);
        ForgetTheLeaving();
        LeaveTheSchedules();
        StopEverySending();
        Session.Changed -= CollectionChanged;
        _opening?.Cancel();
        _opening?.Dispose();
        await ReleaseTheShortcutsAsync();
        // The token source is disposed last, because the steps above still read its token.
        _closed.Dispose();
    }
}
