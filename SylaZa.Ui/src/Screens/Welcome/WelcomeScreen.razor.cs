using Banner = Jalronor.Sdk.Ui.Components.Feedback.Banner;
using System;
using System.Collections.Generic;
using SylaZa.Application.Collections;
using SylaZa.Application.Runs;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain;
using SylaZa.Ui.Components.Collections;
using SylaZa.Ui.Components.Feedback;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Components.Shell;
using SylaZa.Ui.Components.Transfer;
using Jalronor.Sdk.Application.Dispatching;
using System.Linq;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Screens.Welcome;

/// <summary>The Welcome screen: the saved collections with a search, from which they are created, opened, renamed, recoloured,
/// duplicated, exported, linked to or synced with a specification, imported and removed. On start-up it reopens the collections
/// the app asks for; otherwise it shows its window. Rendered at <c>/</c>.</summary>
[Route("/")]
public sealed partial class WelcomeScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>The script module that listens for the new-window shortcut.</summary>
    public const string Script = "./_content/SylaZa.Ui/Screens/Welcome/WelcomeScreen.razor.js";

    /// <summary>How long after the search box last changed the list filters.</summary>
    public static readonly TimeSpan SearchedAfter = TimeSpan.FromMilliseconds(180);

    /// <summary>The shortcut of the New collection button.</summary>
    private static readonly KeyShortcut NewKey = new() { Key = "N", Command = true };

    /// <summary>The shortcut that opens a new Welcome window — the same command with Shift.</summary>
    private static readonly KeyShortcut NewWindowKey = new() { Key = "N", Command = true, Shift = true };

    private readonly CancellationTokenSource _leaving = new();

    /// <summary>What the search box holds.</summary>
    private string _search = string.Empty;

    /// <summary>What the list holds — <c>null</c> until it has been read.</summary>
    private SavedCollections? _saved;

    /// <summary>Whether the list's own changes are taken — set once the first reading has arrived.</summary>
    private bool _listing;

    /// <summary>The running app's version — <c>null</c> until it has been read.</summary>
    private string? _version;

    /// <summary>The selected collection, whether or not it is shown right now.</summary>
    private Guid? _selected;

    /// <summary>Whether the new collection's dialog is open.</summary>
    private bool _creating;

    /// <summary>The list's own element; <c>null</c> until it has rendered.</summary>
    private ProjectList? _list;

    /// <summary>Whether the next render moves the focus to the list.</summary>
    private bool _focusTheList;

    /// <summary>The laid-out list — <c>null</c> until the first layout has arrived.</summary>
    private WelcomeLayout? _layout;

    /// <summary>Asks for the layout, a beat behind the search box, dropping answers a newer question has passed.</summary>
    private SpacedAsk<WelcomeLayout>? _laying;

    /// <summary>The row menu's request, while it is open.</summary>
    private ProjectMenuRequest? _menu;

    /// <summary>The collection being renamed; <c>null</c> while none is.</summary>
    private CollectionSummary? _renaming;

    /// <summary>Whether a typed name is being saved.</summary>
    private bool _naming;

    /// <summary>Why the last typed name was refused; <c>null</c> when it was not.</summary>
    private CollectionRefusal? _nameRefusal;

    /// <summary>The collection whose removal is being asked about; <c>null</c> while none is.</summary>
    private CollectionSummary? _removing;

    /// <summary>Whether a removal is in progress.</summary>
    private bool _removingNow;

    /// <summary>Why the last removal was refused; <c>null</c> when it was not.</summary>
    private Said? _removeRefusal;

    /// <summary>The collection being exported; <c>null</c> while none is.</summary>
    private CollectionSummary? _exporting;

    /// <summary>The specification the menu's collection is linked to; <c>null</c> when it has none.</summary>
    private SpecificationSourceSummary? _menuSpecification;

    /// <summary>The collection being linked or synced; <c>null</c> while none is.</summary>
    private Syncing? _syncing;

    /// <summary>The anchor id the Import menu is shown at; <c>null</c> while it is closed.</summary>
    private string? _importMenu;

    /// <summary>Whether a specification's address is being asked for.</summary>
    private bool _fromAddress;

    /// <summary>What the chosen file or address was read as; <c>null</c> while nothing is.</summary>
    private ImportedCollection? _imported;

    /// <summary>Why the last import could not be read; <c>null</c> when it could.</summary>
    private ImportRefusal? _importRefusal;

    /// <summary>Whether a collection acted on was found gone.</summary>
    private bool _gone;

    /// <summary>The script module, held for disposing with the screen.</summary>
    private IJSObjectReference? _module;

    /// <summary>The reference the script calls back with, disposed with the screen.</summary>
    private DotNetObjectReference<WelcomeScreen>? _self;

    /// <summary>The subscription to the scheduled-run report links.</summary>
    private IDisposable? _reportLinks;

    /// <summary>The script's listening, whose id stops it on disposing.</summary>
    private Task<int>? _listening;

    /// <summary>Whether the screen is over.</summary>
    private bool _disposed;

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    [CascadingParameter] private Jalronor.Sdk.Desktop.DesktopHostKind Host { get; set; }

    [Inject] private VersionRunning Version { get; set; } = null!;

    [Inject] private ILogger<WelcomeScreen> Log { get; set; } = null!;

    [Inject] private CollectionSession Session { get; set; } = null!;

    [Inject] private CollectionWindows Windows { get; set; } = null!;

    [Inject] private Jalronor.Sdk.Ui.Keyboard Keys { get; set; } = null!;

    [Inject] private WindowNotificationCentre Notifications { get; set; } = null!;

    [Inject] private ScheduledReportRequests ReportRequests { get; set; } = null!;

    [Inject] private ScheduledReportLinks ReportLinks { get; set; } = null!;

    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Inject] private IStringLocalizer<WelcomeScreen> Text { get; set; } = null!;

    [Inject] private IStringLocalizer<App> AppText { get; set; } = null!;

    /// <summary>Debounces the search box.</summary>
    [Inject] private TimeProvider Clock { get; set; } = null!;
    [Inject] private IJSRuntime Scripts { get; set; } = null!;
    private string ProductName => AppText["App_ProductName"];

    private const string RenameLine = "rename";

    private const string NewWindowLine = "new-window";

    private const string RemoveLine = "remove";

    private const string DuplicateLine = "duplicate";

    private const string ColorLine = "color";
    private const string AutomaticColorLine = "color:auto";
    private const string ColorLinePrefix = "color:";

    private const string ExportLine = "export";

    private const string SpecificationLine = "specification";

    private const string FromFileLine = "import:file";

    private const string FromAddressLine = "import:address";

    /// <summary>An id of its own, so two screens mounted at once do not collide.</summary>
    private readonly string _ownId = $"welcome-{Guid.NewGuid():N}";

    /// <summary>Why importing a file is unavailable — in the demo only; <c>null</c> elsewhere.</summary>
    private string? ImportUnavailable => Host == Jalronor.Sdk.Desktop.DesktopHostKind.Demo
        ? Text["Welcome_Import_UnavailableInTheDemo"].Value
        : null;

    /// <summary>The toolbar's Import anchor.</summary>
    private string ImportBarId => $"{_ownId}-import";

    /// <summary>The empty state's Import anchor.</summary>
    private string ImportLinkId => $"{_ownId}-import-link";

    /// <summary>The Import menu's choices: a file, or a specification's address.</summary>
    private IReadOnlyList<PopupCell> ImportLines => new PopupCell[]
    {
        new PopupLine { Key = FromFileLine, Label = Text["Welcome_Import_FromFile"], Unavailable = ImportUnavailable },
        new PopupLine { Key = FromAddressLine, Label = Text["Welcome_Import_FromAddress"] }
    };

    private WelcomeLayout Layout => _layout ?? WelcomeLayout.Empty;

    /// <summary>Whether a failure banner is shown above the body.</summary>
    private bool ShowsAFailure =>
        _saved?.UnreadableFileMovedTo != null || _gone || _importRefusal != null;

    /// <summary>The collections that pass the search, in their order.</summary>
    private IReadOnlyList<CollectionSummary> Shown => Layout.Shown;

    /// <summary>The list's selection for the selected collection — <c>null</c> while none is.</summary>
    private ProjectListSelection? Selection
        => _selected is { } id ? ProjectListSelection.OfProject(CollectionEntries.KeyOf(id)) : null;

    /// <summary>The selected collection's id as laid out — <c>null</c> while none is shown.</summary>
    private Guid? SelectedShown => Layout.Lines.Resolve(Selection)?.Project is { } id ? CollectionEntries.IdOf(id) : null;

    /// <summary>The collection the open menu is about — <c>null</c> when it is not a shown collection.</summary>
    private CollectionSummary? MenuCollection
        => _menu?.Project is { } entry && CollectionEntries.IdOf(entry.Id) is { } id ? Layout.ShownById.GetValueOrDefault(id) : null;

    /// <summary>The row menu's lines.</summary>
    private IReadOnlyList<PopupCell> MenuLines =>
    [
        ..NewWindowLines,
        new PopupLine { Key = RenameLine, Label = Text["Welcome_Menu_Rename"], Icon = "general/edit" },
        new PopupLine { Key = DuplicateLine, Label = Text["Welcome_Menu_Duplicate"], Icon = "general/copy" },
        new PopupLine { Key = ColorLine, Label = Text["Welcome_Menu_Color"], Children = ColorLines(MenuCollection) },
        new PopupLine { Key = ExportLine, Label = Text["Welcome_Menu_Export"], Icon = "general/download" },
        new PopupLine { Key = SpecificationLine, Label = _menuSpecification is null ? Text["Welcome_Menu_LinkSpecification"] : Text["Welcome_Menu_SyncSpecification"], Icon = "general/refresh" },
        new PopupLine { Key = RemoveLine, Label = Text["Welcome_Menu_Remove"], Icon = "general/remove" }
    ];

    /// <summary>The menu's new-window line — only where other windows can be opened.</summary>
    private IReadOnlyList<PopupCell> NewWindowLines => Windows.OpensOthers
        ? [new PopupLine { Key = NewWindowLine, Label = Text["Welcome_Menu_OpenInNewWindow"], Icon = "general/openNewTab" }, new PopupSeparator()]
        : [];

    /// <summary>The colour lines: one per identity colour, then the automatic one.</summary>
    private IReadOnlyList<PopupCell> ColorLines(CollectionSummary? collection) =>
    [
        ..Enum.GetValues<IdentityColor>().Select(color => new PopupLine
        {
            Key = ColorLinePrefix + color,
            Label = ColorName(color),
            Project = new PopupLineProject { Initials = collection?.Initials ?? string.Empty, Color = IdentityColors.ToProjectColor(color) },
            Checked = collection is { ChosenColor: { } picked } && picked == color,
            Group = ColorLine
        }),
        new PopupSeparator(),
        new PopupLine
        {
            Key = AutomaticColorLine,
            Label = Text["Welcome_Menu_AutomaticColor"],
            Checked = collection is { ChosenColor: null },
            Group = ColorLine
        }
    ];

    /// <summary>Each colour's own label.</summary>
    private string ColorName(IdentityColor color) => color switch
    {
        IdentityColor.Amber => Text["Welcome_Color_Amber"],
        IdentityColor.Rust => Text["Welcome_Color_Rust"],
        IdentityColor.Olive => Text["Welcome_Color_Olive"],
        IdentityColor.Grass => Text["Welcome_Color_Grass"],
        IdentityColor.Ocean => Text["Welcome_Color_Ocean"],
        IdentityColor.Sky => Text["Welcome_Color_Sky"],
        IdentityColor.Cobalt => Text["Welcome_Color_Cobalt"],
        IdentityColor.Violet => Text["Welcome_Color_Violet"],
        _ => Text["Welcome_Color_Plum"]
    };

    /// <summary>On start-up reopens the collections the app asks for; otherwise shows the window, then reads the version and
    /// follows the saved collections until the screen goes.</summary>
    protected override async Task OnInitializedAsync()
    {
        var leaving = _leaving.Token;

        _laying = new SpacedAsk<WelcomeLayout>(Clock, SearchedAfter, InvokeAsync, async (WelcomeLayout layout) =>
        {
            _layout = layout;
            await InvokeAsync(StateHasChanged);
        });

        _reportLinks = ReportLinks.Follow(ended => InvokeAsync(() => OpenTheReport(ended)));

        // Startup is taken only once per session. The list pattern matches only when at least one
        // collection is to be reopened. With none, the screen falls through and shows its own
        // window. Prerendering takes nothing: only the interactive render reopens, as it opens collections.
        if (RendererInfo.IsInteractive && Session.TakeStartup() && await Windows.TakeTheReopeningAsync() is [var openedFirst, ..] reopened)
        {
            // The rest get windows of their own; the first opens here.
            foreach (var opened in reopened.Skip(1))
            {
                await Windows.OpenInANewWindowAsync(opened);
            }

            // The first collection replaces this Welcome screen in the same window, so nothing
            // after this point runs for it. The Welcome window is never shown and the list is
            // never followed.
            OpenCollection(openedFirst);

            return;
        }

        // The window is shown only on the path that stays on the Welcome screen.
        await Windows.ShowAsync(null, null);

        // A return from a collection carries the row to reselect and whether that collection was
        // found gone. The gone flag raises the banner as soon as the list is laid out.
        var returned = Session.TakeReturn();
        _selected = returned.Selected;
        _gone = returned.Gone;

        // The version read is started before the list is followed, so both requests run at once.
        // It is awaited first inside the try below.
        var version = Version.ReadAsync(leaving);

        // Followed before the first reading settles, so a change racing it is not missed.
        var followed = Jalronor.Sdk.Desktop.Ui.Watches.Follow(
            Dispatcher,
            new WatchSavedCollections(),
            change => InvokeAsync(() => _listing ? TakeAsync(change) : Task.CompletedTask),
            Log, _ => Task.CompletedTask, leaving);

        // Both awaits take the leaving token, so disposing the screen mid-read ends in the catch
        // below instead of writing to a screen that is gone.
        try
        {
            _version = await version;

            // Changes that arrive before the first reading is laid out are dropped by the callback
            // above (the first reading reaches it too), so the start alone lays it out and the first
            // render shows it. Passing the last reading instead of the first means a change that
            // raced the first reading still ends up on screen.
            await TakeAsync(await followed.LastAsync(leaving));
            _listing = true;
        }
        catch (OperationCanceledException) when (leaving.IsCancellationRequested)
        {
            // Left while asking — there is nothing of it left to show.
        }
    }

    /// <summary>Takes a new reading of the saved list and lays it out again.</summary>
    private async Task TakeAsync(SavedCollectionsChanged change)
    {
        // A change without a reading, or with the very object already held, would only lay the
        // same list out again. Reference equality is enough because a new reading arrives as a new
        // object.
        if (change.Saved is not { } saved || ReferenceEquals(saved, _saved))
        {
            return;
        }

        // The reading is stored before laying out, because TheLayout reads it from the field.
        _saved = saved;

        await LayOutNowAsync();
    }

    /// <summary>Lays the list out at once from the current search and reading, and waits for any pending layout.</summary>
    private async Task LayOutNowAsync()
    {
        // Before OnInitializedAsync has built the asker, or before any reading has arrived, there
        // is nothing to lay out. The screen keeps showing Loading.
        if (_laying is not { } laying || _saved is null)
        {
            return;
        }

        // NowAsync skips the search delay, so a list changed by an action appears at once rather
        // than a beat later.
        await laying.NowAsync(TheLayout());

        // A debounced search ask may still be queued behind the immediate one. Flushing until none
        // is pending means callers that read Layout next see the final layout, not a stale one.
        while (laying.Pending)
        {
            await laying.FlushAsync();
        }
    }

    /// <summary>The layout question over the current reading, search and selection.</summary>
    private Func<CancellationToken, Task<WelcomeLayout>> TheLayout()
    {
        // The reading, search and selection are captured here, at the moment of asking. A later
        // change to the fields cannot alter a question that has already been asked.
        var asked = new LayOutWelcome(_saved!, _search, _selected);

        return cancellationToken => Dispatcher.QueryAsync(asked, cancellationToken);
    }

    /// <summary>Sets the search and asks for a layout a beat behind it.</summary>
    private void Search(string search)
    {
        _search = search;

        // Before the first reading, only the text is kept. The first layout then picks it up from
        // _search.
        if (_saved is not null)
        {
            _laying?.Ask(TheLayout());
        }
    }

    /// <summary>Waits for the pending layout, if any.</summary>
    private Task LaidOutAsync() => _laying?.FlushAsync() ?? Task.CompletedTask;

    /// <summary>Stops following the list and disposes the script module.</summary>
    public async ValueTask DisposeAsync()
    {
        // Cancelling first ends the list watch and any pending version read while the token source
        // can still signal. The source is disposed only after that.
        await _leaving.CancelAsync();
        _leaving.Dispose();

        _reportLinks?.Dispose();
        _laying?.Dispose();
        // This flag is set before the awaits below. A script import that finishes after disposing
        // then sees it in ListenForTheKeyOfANewWindowAsync and does not start listening.
        _disposed = true;

        try
        {
            if (_module is not null)
            {
                // The listen call returned an id. Stopping by that id removes the key listener
                // before the module goes, so the script never calls back into a disposed screen.
                if (_listening is not null)
                {
                    await _module.InvokeVoidAsync("stop", await _listening);
                }

                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // The pipe has already closed — the module with it.
        }

        // The callback reference is released last, after the script has been told to stop using
        // it.
        _self?.Dispose();
    }

    [JSInvokable("Press")]
    public Task PressAsync(KeyboardEventArgs pressed)
    {
        // The script always sends the pressed keys. A null here would mean a broken call from the
        // script side.
        ArgumentNullException.ThrowIfNull(pressed);

        // The new-window shortcut opens another Welcome window.
        return InvokeAsync(() => Keys.Presses(pressed, NewWindowKey) ? Windows.OpenTheWelcomeAsync() : Task.CompletedTask);
    }

    /// <summary>Loads the script on the first render, and moves the focus to the list when asked to.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The script import needs the JS runtime, which is only usable once the screen has
        // rendered.
        if (firstRender)
        {
            await ListenForTheKeyOfANewWindowAsync();
        }

        if (!_focusTheList)
        {
            return;
        }

        // The request is cleared before focusing, so it acts once and a later render does not
        // steal the focus back.
        _focusTheList = false;

        // With no rows shown, the empty state or the no-result line is rendered instead of the
        // list. In that case _list is stale or null, so there is nothing to focus.
        if (_list is not null && Shown.Count > 0)
        {
            await _list.FocusAsync();
        }
    }

    private async Task ListenForTheKeyOfANewWindowAsync()
    {
        // The reference must exist before listen is called, because the script keeps it to call
        // Press.
        _self = DotNetObjectReference.Create(this);

        _module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);

        // The screen may have been disposed while the module was loading.
        if (_disposed || _module is null)
        {
            return;
        }

        _listening = _module.InvokeAsync<int>("listen", _self).AsTask();
        await _listening;
    }

    /// <summary>Chosen on the list.</summary>
    private void Select(ProjectListSelection selection)
        => _selected = CollectionEntries.IdOf(selection.Project) ?? _selected;

    private void OpenEntry(ProjectEntry entry)
    {
        // Rows that do not map to a collection id are ignored.
        if (CollectionEntries.IdOf(entry.Id) is { } id)
        {
            OpenCollection(id);
        }
    }

    /// <summary>Delete on the list asks to remove the selected collection, once the layout has settled.</summary>
    private async Task PressOnTheListAsync(KeyboardEventArgs pressed)
    {
        // Only the Delete key acts here. Every other key is left to the list's own handling.
        if (pressed.Key != "Delete")
        {
            return;
        }

        // A search typed just before Delete may not be laid out yet. Waiting first makes the
        // removal target the row the user sees selected, not one that has since been filtered out.
        await LaidOutAsync();

        // SelectedShown is null when the selected collection is filtered out of the list, so
        // Delete removes nothing that the user cannot see.
        if (SelectedShown is { } chosen)
        {
            AskToRemove(chosen);
        }
    }

    /// <summary>Opens the new collection's dialog.</summary>
    private void OpenTheDialog()
    {
        // A second New press, from the shortcut, the toolbar or the empty state, leaves an open
        // dialog as it is.
        if (_creating)
        {
            return;
        }

        // A refusal left over from an earlier rename must not appear in the fresh dialog.
        _nameRefusal = null;
        _creating = true;
    }

    /// <summary>Toggles the Import menu at the given anchor.</summary>
    private void ToggleTheImport(string anchor) => _importMenu = _importMenu == anchor ? null : anchor;

    /// <summary>Chosen on the Import menu — a specification's address asked for, or a file to read.</summary>
    private Task ChooseTheImportAsync(string line)
    {
        // The menu closes whichever line was chosen.
        _importMenu = null;

        if (line == FromAddressLine)
        {
            // Opening the address dialog clears an earlier import banner, matching what picking a
            // file does.
            _importRefusal = null;
            _fromAddress = true;

            return Task.CompletedTask;
        }

        return ImportAsync();
    }

    /// <summary>Read off an address.</summary>
    private void ReadFromTheAddress(ImportedCollection read)
    {
        // The address dialog closes and hands over to the same import dialog that a read file
        // opens.
        _fromAddress = false;
        _imported = read;
    }

    /// <summary>Picks a file and reads it as a collection; what cannot be read is said in a banner.</summary>
    private async Task ImportAsync()
    {
        // The demo host cannot import from a file. While an import dialog is open, a second one is
        // not started.
        if (ImportUnavailable is not null || _imported is not null)
        {
            return;
        }

        // FileKind.Any stays last, so the picker still accepts a file whose extension is not one
        // of the listed kinds.
        var path = await Dispatcher.QueryAsync(new PickFileToOpen(
        [
            new FileKind(Text["Welcome_Import_PostmanKind"], [".json"]),
            new FileKind(Text["Welcome_Import_OpenApiKind"], [".json", ".yaml", ".yml"]),
            new FileKind(Text["Welcome_Import_InsomniaKind"], [".json", ".yaml", ".yml"]),
            new FileKind(Text["Welcome_Import_RenromexKind"], [".zip"]),
            new FileKind(Text["Welcome_Import_HarKind"], [".har"]),
            FileKind.Any
        ]));

        // A cancelled picker changes nothing, and any earlier import banner stays as it was.
        if (path is null)
        {
            return;
        }

        // The old banner is cleared only once a new file has been chosen, so each file gets its
        // own verdict.
        _importRefusal = null;

        var reading = await Dispatcher.QueryAsync(new ReadCollectionFile(path));

        switch (reading.Outcome)
        {
            case CollectionReadingOutcome.Read:
                _imported = reading.Collection;
                break;

            case CollectionReadingOutcome.AnEnvironment:
                // An environment file is refused with an extra detail. Other non-collection files get
                // only the message.
                _importRefusal = new(
                    new Said("Welcome_Import_NotACollection"),
                    new Said("Welcome_Import_AnEnvironment"));
                break;

            case CollectionReadingOutcome.NotACollection:
                _importRefusal = new(
                    new Said("Welcome_Import_NotACollection"),
                    null);
                break;

            // Any other outcome, including outcomes added to the enum later, is reported as an
            // unreadable file, naming only the file and not its folder.
            default:
                _importRefusal = new(
                    new Said("Welcome_Import_Unreadable", Path.GetFileName(path)),
                    null);
                break;
        }
    }

    /// <summary>An imported collection is shown like a renamed one.</summary>
    private Task ImportedAsync(Guid imported)
    {
        // The import dialog closes before the list refreshes, so the new collection is shown
        // selected behind no overlay.
        _imported = null;

        return RenamedAsync(imported);
    }

    /// <summary>Closes the new collection's dialog.</summary>
    private void CloseTheDialog() => _creating = false;

    /// <summary>Creates the named collection and opens it; a refused name leaves the dialog open with its refusal.</summary>
    private async Task CreateAsync(string name)
    {
        // On success the collection opens in this window. On refusal the dialog stays open for
        // another name.
        var answer = await NamingAsync(() => SavedCollectionsDispatching.CreateCollectionAsync(Dispatcher, name, CancellationToken.None));

        if (answer.CreatedId is { } created)
        {
            // The dialog is closed before navigating, so it is not left open if navigation keeps
            // this screen.
            _creating = false;
            OpenCollection(created);

            return;
        }

        _nameRefusal = answer.Refusal;
    }

    /// <summary>Renames the collection; a gone one says so and refreshes the list, another refusal is shown under the box.</summary>
    private async Task RenameAsync(CollectionSummary renaming, string name)
    {
        var answer = await NamingAsync(() => SavedCollectionsDispatching.RenameCollectionAsync(Dispatcher, renaming.Id, name, CancellationToken.None));

        if (answer.Refusal is { } refusal)
        {
            // A missing file is not a problem with the typed name. It closes the rename dialog and
            // raises the gone banner instead of showing a hint under the box.
            if (refusal == CollectionRefusal.NotFound)
            {
                await GoneAsync();
            }
            else
            {
                _nameRefusal = answer.Refusal;
            }

            return;
        }

        await RenamedAsync(renaming.Id);
    }

    /// <summary>Saves a typed name, marking the dialog busy meanwhile.</summary>
    private async Task<TAnswer> NamingAsync<TAnswer>(Func<Task<TAnswer>> asking)
    {
        // The busy flag is set and the last refusal cleared before asking, so the dialog never
        // shows an old refusal while it waits.
        _naming = true;
        _nameRefusal = null;

        try
        {
            // The finally clears the busy flag even when the save throws, so the dialog does not
            // stay disabled.
            return await asking();
        }
        finally
        {
            _naming = false;
        }
    }

    private void StopRenaming() => _renaming = null;

    /// <summary>Asks for a scheduled run's report and opens its collection.</summary>
    private void OpenTheReport(ScheduledRunEnded ended)
    {
        // The report is requested before opening the collection, so the collection screen can pick
        // up the request when it loads.
        ReportRequests.Ask(ended.CollectionId, new ScheduledReport(ended.ScheduleId, ended.Run.Started));

        OpenCollection(ended.CollectionId);
    }

    /// <summary>Brings the collection's window to the front, else navigates this window to it.</summary>
    private void OpenCollection(Guid id)
    {
        // A collection already open in another window is brought forward rather than opened twice.
        // Only when no window holds it does this window leave the Welcome screen.
        if (!Windows.BringToFront(id))
        {
            Navigation.NavigateTo(CollectionAddress.Of(id));
        }
    }

    /// <summary>Opens the row menu, reading first whether its collection is linked to a specification.</summary>
    private async Task OpenMenuAsync(ProjectMenuRequest request)
    {
        // The link is read before the menu opens, so its Specification line says Link or Sync
        // correctly from the first render.
        var specification = request.Project is { } entry && CollectionEntries.IdOf(entry.Id) is { } id
            ? await Dispatcher.QueryAsync(new GetSpecificationSource(id))
            : null;

        _menuSpecification = specification;
        // A request for something that is not a collection does not open a menu.
        _menu = request.Project is not null ? request : null;
    }

    /// <summary>A synced collection is shown like a renamed one.</summary>
    private Task SyncedAsync(Guid synced)
    {
        // The sync overlay is closed before the refresh, as the import dialog is in ImportedAsync.
        _syncing = null;

        return RenamedAsync(synced);
    }

    /// <summary>Chosen on the row menu, once the layout has settled.</summary>
    private async Task ChooseAsync(string key)
    {
        // A search typed just before the choice may still be pending. Settling first makes
        // MenuCollection resolve against the list the user chose from. If that collection has been
        // filtered out, the choice does nothing.
        await LaidOutAsync();

        // The menu closes whichever line was chosen; its request is kept for the lines that open where it was.
        var collection = MenuCollection;
        var menu = _menu;
        _menu = null;

        if (collection is null || menu is null)
        {
            return;
        }

        switch (key)
        {
            case NewWindowLine:
                await Windows.OpenInANewWindowAsync(collection.Id);

                break;

            case RenameLine:
                // Rename reuses the name dialog, so the last refusal is cleared first.
                _nameRefusal = null;
                _renaming = collection;

                break;

            case RemoveLine:
                AskToRemove(collection.Id);

                break;

            case ExportLine:
                _exporting = collection;

                break;

            case SpecificationLine:
                // The sync overlay opens from the same place as the menu.
                _syncing = new(collection.Id, _menuSpecification is null, menu.Origin);

                break;

            case DuplicateLine:
                await DuplicateAsync(collection);

                break;

            case AutomaticColorLine:
                await RecolorAsync(collection, null);

                break;

            default:
                // The colour keys are built as the prefix plus the enum name in ColorLines.
                // Parsing the rest back gives the colour, and an unknown key is ignored. The
                // automatic key is matched above, before this prefix test.
                if (key.StartsWith(ColorLinePrefix, StringComparison.Ordinal) &&
                    Enum.TryParse<IdentityColor>(key[ColorLinePrefix.Length..], out var color))
                {
                    await RecolorAsync(collection, color);
                }

                break;
        }
    }

    /// <summary>Copies the collection and shows the copy; a write the drive refuses is said in a notification, a gone original
    /// in the banner.</summary>
    private async Task DuplicateAsync(CollectionSummary original)
    {
        NewCollectionAnswer answer;

        try
        {
            answer = await SavedCollectionsDispatching.DuplicateCollectionAsync(Dispatcher, original.Id, CancellationToken.None);
        }
        catch (Exception cause) when (cause is IOException or UnauthorizedAccessException)
        {
            var failed = new Said("Welcome_Duplicate_Failed", original.Name);

            Notifications.Show(new NotificationItem
            {
                Key = string.Empty,
                Message = failed.Key,
                Kind = NotificationKind.Warning,
                Title = failed.In(Text)
            });

            return;
        }

        // A duplicate without a new id means the original was found gone.
        if (answer.CreatedId is not { } created)
        {
            await GoneAsync();

            return;
        }

        await RenamedAsync(created);
    }

    /// <summary>Gives the collection the picked colour, or the automatic one with none.</summary>
    private async Task RecolorAsync(CollectionSummary collection, IdentityColor? color)
    {
        // An unchanged result is taken to mean the collection was found gone.
        if (!(await SavedCollectionsDispatching.RecolorCollectionAsync(Dispatcher, collection.Id, color, CancellationToken.None)).Changed)
        {
            await GoneAsync();

            return;
        }

        // A successful recolour clears the gone banner and keeps the collection selected. Unlike a
        // rename, it keeps the search as it was.
        _gone = false;
        _saved = await SavedCollectionsDispatching.ListCollectionsAsync(Dispatcher, CancellationToken.None);
        _selected = collection.Id;
        await LayOutNowAsync();
    }

    /// <summary>Asks before removing the shown collection.</summary>
    private void AskToRemove(Guid id)
    {
        _removeRefusal = null;

        // A collection not in the shown list gives null here, and then no confirmation opens.
        _removing = Layout.ShownById.GetValueOrDefault(id);
    }

    private void StopRemoving()
    {
        // While a removal is in progress, Cancel and closing are ignored, so the alert cannot
        // vanish before the outcome is known.
        if (!_removingNow)
        {
            _removing = null;
        }
    }

    /// <summary>Removes the collection asked about, once a window elsewhere that shows it has closed, and selects
    /// the row now at its place; a window that stays open or a drive that refuses is said in the alert.</summary>
    private async Task RemoveAsync()
    {
        if (_removing is not { } removing || _removingNow)
        {
            return;
        }

        _removingNow = true;
        _removeRefusal = null;
        try
        {
            if (!await Windows.CloseTheWindowOfAsync(removing.Id))
            {
                _removeRefusal = new Said("Welcome_Remove_StillOpen", removing.Name);
                return;
            }

            var shownBefore = Shown;
            var at = shownBefore.ToList().FindIndex(row => row.Id == removing.Id);
            var answer = await Dispatcher.RemoveCollectionAsync(removing.Id, CancellationToken.None);
            _removingNow = false;
            if (!answer.Changed)
            {
                await GoneAsync();
                return;
            }

            _removing = null;
            _saved = await SavedCollectionsDispatching.ListCollectionsAsync(Dispatcher, CancellationToken.None);
            _selected = TheRowAt(shownBefore, removing.Id, at);
            await LayOutNowAsync();
        }
        catch (Exception cause) when (cause is IOException or UnauthorizedAccessException)
        {
            _removeRefusal = new Said("Welcome_Remove_Failed", removing.Name);
        }
        finally
        {
            _removingNow = false;
        }
    }

    /// <summary>Refreshes the list and shows the collection selected, with the search cleared and the focus on the list.</summary>
    private async Task RenamedAsync(Guid renamed)
    {
        _renaming = null;
        _gone = false;
        _saved = await SavedCollectionsDispatching.ListCollectionsAsync(Dispatcher, CancellationToken.None);
        // The search is cleared so the renamed, imported, synced or duplicated collection cannot
        // be filtered out of the list that gets the focus.
        _search = string.Empty;
        _selected = renamed;
        // The focus moves on the next render, once the list element exists.
        _focusTheList = true;
        await LayOutNowAsync();
    }

    /// <summary>A collection acted on is gone: closes its dialogs, says so and refreshes the list.</summary>
    private async Task GoneAsync()
    {
        _renaming = null;
        // Both dialogs close because either may have been about the vanished collection.
        _removing = null;
        _gone = true;
        _saved = await SavedCollectionsDispatching.ListCollectionsAsync(Dispatcher, CancellationToken.None);
        await LayOutNowAsync();
    }

    /// <summary>The row a removal leaves selected: the one now at the removed row's place, or the last one.</summary>
    private static Guid? TheRowAt(IReadOnlyList<CollectionSummary> shownBefore, Guid removed, int at)
    {
        // The rows shown before the removal, minus the removed one, keep their order. For example,
        // with A, B and C shown, removing B at index 1 leaves A and C, and the row at index 1 is
        // C. Removing C at index 2 clamps to index 1, which is B.
        List<Guid> after = new(shownBefore.Count);

        foreach (var row in shownBefore)
        {
            if (row.Id != removed)
            {
                after.Add(row.Id);
            }
        }

        // An empty remainder gives no selection. An index outside the list is clamped to its ends.
        return after.Count > 0 ? after[Math.Clamp(at, 0, after.Count - 1)] : null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every sequence number below is a fixed literal. Blazor diffs renders by these numbers,
        // so they must stay unique within each fragment and must not be computed.
        builder.OpenComponent<Jalronor.Sdk.Desktop.Ui.Screens.Welcome.WelcomeFrame>(0);
        builder.AddComponentParameter(1, "Product", ProductName);
        builder.AddComponentParameter(2, "Logo", "_content/SylaZa.Ui/brand/renromex.png");
        builder.AddComponentParameter(3, "Version", _version);
        builder.AddComponentParameter(4, "SearchLabel", Text["Welcome_Search"].Value);
        builder.AddComponentParameter(5, "Search", _search);
        builder.AddComponentParameter(6, "SearchChanged", EventCallback.Factory.Create<string>(this, Search));
        builder.AddComponentParameter(7, "Body", Body);
        // Loading is shown until the first layout arrives, even once the reading exists.
        builder.AddComponentParameter(8, "Loading", _layout is null);
        builder.AddComponentParameter(9, "Failed", ShowsAFailure);
        builder.AddComponentParameter(10, "OnNew", EventCallback.Factory.Create(this, OpenTheDialog));
        builder.AddAttribute(11, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenComponent<RenromexMenu>(12);
            footer.CloseComponent();
        }));
        builder.AddAttribute(13, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<Button>(14);
            actions.AddComponentParameter(15, "Label", Text["Welcome_NewCollection"].Value);
            actions.AddComponentParameter(16, "Shortcut", NewKey);
            actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, OpenTheDialog));
            actions.CloseComponent();
            actions.OpenElement(19, "span");
            actions.AddAttribute(20, "id", ImportBarId);
            actions.AddAttribute(21, "class", "welcome-import");
            actions.OpenComponent<ToolbarButton>(23);
            actions.AddComponentParameter(24, "Label", Text["Welcome_Import"].Value);
            actions.AddComponentParameter(25, "ShowsLabel", true);
            actions.AddComponentParameter(26, "Dropdown", true);
            // Expanded is true only for the anchor whose menu is open, because the toolbar and the
            // empty state each have their own Import anchor.
            actions.AddComponentParameter(27, "Expanded", (bool?)(_importMenu == ImportBarId));
            actions.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create(this, () => ToggleTheImport(ImportBarId)));
            actions.CloseComponent();
            actions.CloseElement();
        }));
        builder.AddAttribute(29, "Overlays", (RenderFragment)(overlays =>
        {
            overlays.OpenComponent<Jalronor.Sdk.Desktop.Ui.Components.Feedback.WindowNotifications>(30);
            overlays.AddComponentParameter(31, "Product", Text["Welcome_ProductName"].Value);
            overlays.CloseComponent();
            overlays.OpenComponent<ScheduledRunNotices>(33);
            overlays.CloseComponent();

            if (_creating)
            {
                overlays.OpenComponent<CollectionNameDialog>(34);
                overlays.AddComponentParameter(35, "Busy", _naming);
                overlays.AddComponentParameter(36, "Refusal", _nameRefusal);
                overlays.AddComponentParameter(37, "OnSubmit", EventCallback.Factory.Create<string>(this, CreateAsync));
                overlays.AddComponentParameter(38, "OnCancel", EventCallback.Factory.Create(this, CloseTheDialog));
                overlays.CloseComponent();
            }

            if (_menu is { } menu)
            {
                overlays.OpenComponent<Popup>(39);
                overlays.AddComponentParameter(40, "Cells", MenuLines);
                overlays.AddComponentParameter(41, "Label", Text["Welcome_Menu_Label"].Value);
                overlays.AddComponentParameter(42, "Origin", menu.Origin);
                overlays.AddComponentParameter(43, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseAsync));
                // Closing the menu keeps _menuSpecification. It is read afresh on the next open.
                overlays.AddComponentParameter(44, "OnClose", EventCallback.Factory.Create(this, () => { _menu = null; }));
                overlays.CloseComponent();
            }

            if (_renaming is { } renaming)
            {
                overlays.OpenComponent<CollectionNameDialog>(45);
                overlays.AddComponentParameter(46, "Value", renaming.Name);
                overlays.AddComponentParameter(47, "Busy", _naming);
                overlays.AddComponentParameter(48, "Refusal", _nameRefusal);
                // The lambda captures this render's renaming record, so the name is saved against
                // the collection the dialog was opened for.
                overlays.AddComponentParameter(49, "OnSubmit", EventCallback.Factory.Create<string>(this, name => RenameAsync(renaming, name)));
                overlays.AddComponentParameter(50, "OnCancel", EventCallback.Factory.Create(this, StopRenaming));
                overlays.CloseComponent();
            }

            if (_importMenu is { } importAnchor)
            {
                overlays.OpenComponent<Popup>(51);
                overlays.AddComponentParameter(52, "Cells", ImportLines);
                overlays.AddComponentParameter(53, "Label", Text["Welcome_Import"].Value);
                overlays.AddComponentParameter(54, "Origin", PopupOrigin.Beside(importAnchor));
                overlays.AddComponentParameter(55, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseTheImportAsync));
                overlays.AddComponentParameter(56, "OnClose", EventCallback.Factory.Create(this, () => { _importMenu = null; }));
                overlays.CloseComponent();
            }

            if (_fromAddress)
            {
                overlays.OpenComponent<ImportFromAddressDialog>(57);
                overlays.AddComponentParameter(58, "OnRead", EventCallback.Factory.Create<ImportedCollection>(this, ReadFromTheAddress));
                overlays.AddComponentParameter(59, "OnClose", EventCallback.Factory.Create(this, () => { _fromAddress = false; }));
                overlays.CloseComponent();
            }

            if (_imported is { } imported)
            {
                overlays.OpenComponent<CollectionImportDialog>(60);
                overlays.AddComponentParameter(61, "Read", imported);
                overlays.AddComponentParameter(62, "OnImported", EventCallback.Factory.Create<Guid>(this, ImportedAsync));
                overlays.AddComponentParameter(63, "OnClose", EventCallback.Factory.Create(this, () => { _imported = null; }));
                overlays.CloseComponent();
            }

            if (_syncing is { } syncing)
            {
                overlays.OpenComponent<SpecificationSync>(64);
                overlays.AddComponentParameter(65, "CollectionId", syncing.Collection);
                overlays.AddComponentParameter(66, "Linking", syncing.Linking);
                overlays.AddComponentParameter(67, "Origin", syncing.Origin);
                // The synced collection's id is taken from this render's record, not from _syncing
                // at the time of the callback.
                overlays.AddComponentParameter(68, "OnApplied", EventCallback.Factory.Create<SpecificationSyncAnswer>(this, _ => SyncedAsync(syncing.Collection)));
                overlays.AddComponentParameter(69, "OnClose", EventCallback.Factory.Create(this, () => { _syncing = null; }));
                overlays.CloseComponent();
            }

            if (_exporting is { } exporting)
            {
                overlays.OpenComponent<CollectionExportDialog>(70);
                overlays.AddComponentParameter(71, "CollectionId", exporting.Id);
                overlays.AddComponentParameter(72, "Name", exporting.Name);
                overlays.AddComponentParameter(73, "OnClose", EventCallback.Factory.Create(this, () => { _exporting = null; }));
                overlays.CloseComponent();
            }

            if (_removing is { } removing)
            {
                overlays.OpenComponent<Alert>(74);
                overlays.AddComponentParameter(75, "Kind", AlertKind.Danger);
                overlays.AddComponentParameter(76, "Title", Text["Welcome_Remove_Title", removing.Name].Value);
                overlays.AddComponentParameter(77, "Text", Text["Welcome_Remove_Text"].Value);
                overlays.AddComponentParameter(78, "OnCancel", EventCallback.Factory.Create(this, StopRemoving));
                overlays.AddAttribute(79, "ChildContent", (RenderFragment)(childContent =>
                {
                    if (_removeRefusal is { } refusal)
                    {
                        childContent.OpenComponent<Hint>(80);
                        childContent.AddComponentParameter(81, "Text", refusal.In(Text));
                        childContent.AddComponentParameter(82, "Status", HintStatus.Error);
                        childContent.AddComponentParameter(83, "data-message", refusal.Key);
                        childContent.CloseComponent();
                    }
                }));
                overlays.AddAttribute(84, "Buttons", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<Button>(85);
                    buttons.AddComponentParameter(86, "data-action", "cancel");
                    buttons.AddComponentParameter(87, "Label", Text["Welcome_Remove_Cancel"].Value);
                    buttons.AddComponentParameter(88, "Disabled", _removingNow);
                    buttons.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create(this, StopRemoving));
                    buttons.CloseComponent();
                    buttons.OpenComponent<Button>(91);
                    buttons.AddComponentParameter(92, "data-action", RemoveLine);
                    buttons.AddComponentParameter(93, "Label", Text["Welcome_Remove_Confirm"].Value);
                    buttons.AddComponentParameter(94, "Variant", ButtonVariant.Primary);
                    buttons.AddComponentParameter(95, "Busy", _removingNow);
                    buttons.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create(this, RemoveAsync));
                    buttons.CloseComponent();
                }));
                overlays.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>The body: the failure banners, then the empty state, the no-result line or the list — <c>null</c> until the
    /// list has been read and laid out.</summary>
    private RenderFragment? Body
    {
        get
        {
            // The body stays empty until both a reading and a layout exist. An earlier body would
            // mix the new reading with a missing layout.
            if (_saved is not { } saved || _layout is null)
            {
                return null;
            }

            return content =>
            {
                content.OpenElement(98, "div");
                content.AddAttribute(99, "class", "welcome-content");

                // The banners stack in a fixed order above whatever the list area shows.
                if (saved.UnreadableFileMovedTo is { } movedTo)
                {
                    content.OpenElement(101, "div");
                    content.AddAttribute(102, "class", "welcome-banner");
                    content.OpenComponent<Banner>(104);
                    content.AddComponentParameter(105, "Kind", BannerKind.Error);
                    content.AddComponentParameter(106, "Text", Text["Welcome_Unreadable", movedTo].Value);
                    content.CloseComponent();
                    content.CloseElement();
                }

                if (_gone)
                {
                    content.OpenElement(107, "div");
                    content.AddAttribute(108, "class", "welcome-banner");
                    content.AddAttribute(109, "data-state", "gone");
                    content.OpenComponent<Banner>(111);
                    content.AddComponentParameter(112, "Kind", BannerKind.Error);
                    content.AddComponentParameter(113, "Text", Text["Welcome_Gone"].Value);
                    content.CloseComponent();
                    content.CloseElement();
                }

                if (_importRefusal is { } importRefusal)
                {
                    content.OpenElement(114, "div");
                    content.AddAttribute(115, "class", "welcome-banner");
                    content.AddAttribute(116, "data-state", "import-refused");
                    content.AddAttribute(117, "data-refusal", importRefusal.Message.Key);
                    content.AddAttribute(118, "data-detail", importRefusal.Detail?.Key);
                    content.OpenComponent<Banner>(120);
                    content.AddComponentParameter(121, "Kind", BannerKind.Warning);
                    content.AddComponentParameter(122, "Text", importRefusal.Message.In(Text));
                    content.AddComponentParameter(123, "Detail", importRefusal.Detail?.In(Text));
                    content.AddComponentParameter(124, "OnClose", EventCallback.Factory.Create(this, () => { _importRefusal = null; }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                // An empty saved list shows the empty state, even while a search is typed. The
                // no-result line is only for a search that filters out every row.
                if (saved.Collections.Count == 0)
                {
                    content.OpenElement(125, "section");
                    content.AddAttribute(126, "class", "welcome-empty");
                    content.AddAttribute(127, "data-state", "empty");
                    content.OpenElement(129, "h2");
                    content.AddAttribute(130, "class", "welcome-empty-title");
                    content.AddContent(132, Text["Welcome_Empty_Title"].Value);
                    content.CloseElement();
                    content.OpenElement(134, "p");
                    content.AddAttribute(135, "class", "welcome-empty-text");
                    content.AddContent(137, Text["Welcome_Empty_Text"].Value);
                    content.CloseElement();
                    content.OpenComponent<Button>(139);
                    content.AddComponentParameter(140, "Label", Text["Welcome_NewCollection"].Value);
                    content.AddComponentParameter(141, "Variant", ButtonVariant.Primary);
                    content.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create(this, OpenTheDialog));
                    content.CloseComponent();
                    content.OpenElement(144, "span");
                    content.AddAttribute(145, "id", ImportLinkId);
                    content.OpenComponent<Link>(147);
                    content.AddComponentParameter(148, "Label", Text["Welcome_Empty_Import"].Value);
                    content.AddComponentParameter(149, "OnClick", EventCallback.Factory.Create(this, () => ToggleTheImport(ImportLinkId)));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }
                else if (Shown.Count == 0)
                {
                    content.OpenElement(150, "p");
                    content.AddAttribute(151, "class", "welcome-no-result");
                    content.AddAttribute(152, "data-state", "no-result");
                    // The search is trimmed in the message so stray spaces do not show in the
                    // quoted text.
                    content.AddContent(154, Text["Welcome_NoResult", _search.Trim()].Value);
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(155, "div");
                    content.AddAttribute(156, "class", "welcome-list");
                    // The key handler sits on the wrapping div, so Delete is caught after the list
                    // has handled the key itself.
                    content.AddAttribute(157, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressOnTheListAsync));
                    content.OpenComponent<ProjectList>(159);
                    content.AddComponentParameter(160, "Label", Text["Welcome_Collections"].Value);
                    content.AddComponentParameter(161, "Lines", Layout.Lines);
                    content.AddComponentParameter(162, "Selected", Selection);
                    content.AddComponentParameter(163, "SelectedChanged", EventCallback.Factory.Create<ProjectListSelection>(this, Select));
                    content.AddComponentParameter(164, "OnOpen", EventCallback.Factory.Create<ProjectEntry>(this, OpenEntry));
                    content.AddComponentParameter(165, "OnMore", EventCallback.Factory.Create<ProjectMenuRequest>(this, OpenMenuAsync));
                    content.AddComponentParameter(166, "OnContextMenu", EventCallback.Factory.Create<ProjectMenuRequest>(this, OpenMenuAsync));
                    // The captured reference is what OnAfterRenderAsync focuses. It is only set
                    // while the list branch is rendered.
                    content.AddComponentReferenceCapture(167, list => _list = (ProjectList)list);
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
            };
        }
    }

    /// <summary>Why an import could not be read, and a detail where there is one.</summary>
    private sealed record ImportRefusal(Said Message, Said? Detail);

    /// <summary>A specification link or sync in progress: the collection, whether it is a first link, and where it was asked from.</summary>
    private sealed record Syncing(Guid Collection, bool Linking, PopupOrigin Origin);
}
