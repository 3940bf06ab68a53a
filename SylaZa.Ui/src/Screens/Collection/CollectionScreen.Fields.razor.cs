/*
 * Holds the collection screen's state and the handlers that keep it current. The state includes
 * the editor workspace of open requests, a cancellation source for each sending, editors and
 * panels kept by number, and the tree, favorites and search state. When the open collection, the
 * workspace or the saved collections change, the handlers drop or refresh what depends on them.
 * They then bump observed counters so that only the regions watching them redraw. In these
 * handlers a whole-screen redraw is queued only when the open collection or the empty-centre state
 * differs from what was last drawn. The nested records carry what a prompt or dialog is asked to
 * do.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using SylaZa.Application.Collections;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Components.Trees;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.OAuth;
using Jalronor.Sdk.Desktop.Ui.Components;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;

using Jalronor.Sdk.Localization;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using StatusBar = Jalronor.Sdk.Ui.Components.Shell.StatusBarEntry;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
  private readonly EditorWorkspace<OpenRequest> _workspace = new();
  /// <summary>
  /// One cancellation source per sending, keyed by its Guid, so a sending can be stopped on its
  /// own.
  /// </summary>
  private readonly Dictionary<Guid, CancellationTokenSource> _sendings = [];
  private readonly Dictionary<int, RequestEditor> _editors = [];
  private readonly Dictionary<int, ScopeSettingsEditor> _settingsEditors = [];
  private readonly List<CollectionTabPanel> _panels = [];
  private readonly List<OpenRequest> _openTabs = [];
  private readonly Dictionary<Guid, int> _openAt = [];
  private readonly HashSet<Guid> _addressesTyped = [];
  private Task _addressWritten = Task.CompletedTask;
  /// <summary>
  /// Set again on every editor change, so whatever reads it knows the open tabs may differ from the
  /// last time they were taken in.
  /// </summary>
  private bool _openStale = true;
  private readonly Dictionary<Guid, Task> _openings = [];
  private readonly Dictionary<(Guid, Guid), GraphQlAssists> _graphQl = [];
  private readonly Dictionary<(Guid, Guid), OAuthAssists> _oauth = [];
  private readonly CollectionFavorites _favorites = new();
  private readonly Dictionary<int, int> _responseAreas = [];
  private readonly HashSet<Guid> _marksAsked = [];
  private readonly string _newId = $"collection-new-{Guid.NewGuid():N}";
  private readonly CancellationTokenSource _closed = new();
  private readonly CollectionTreeState _treeState = new();
  /// <summary>
  /// Each Draw method below adds one to its counter, for example from 0 to 1. The new value is what
  /// tells the watching region to redraw, so the number itself carries no meaning.
  /// </summary>
  private readonly ObservedState<int> _toolbarDrawn = new(0);
  private readonly ObservedState<int> _treeDrawn = new(0);
  private readonly ObservedState<int> _historyDrawn = new(0);
  private readonly ObservedState<int> _runDrawn = new(0);
  private readonly ObservedState<IReadOnlyList<StatusBar>> _path = new(NoPath);
  /// <summary>
  /// Starts true. If the workspace already has a tab at the first editor change, the comparison
  /// with IsEmpty differs and the screen redraws.
  /// </summary>
  private bool _drawnEmpty = true;
  private static readonly KeyShortcut Duplicates = new() { Key = "D", Command = true };
  private static readonly KeyShortcut Cuts = new() { Key = "X", Command = true };
  private static readonly KeyShortcut Copies = new() { Key = "C", Command = true };
  private static readonly KeyShortcut Pastes = new() { Key = "V", Command = true };
  private readonly CancellationTokenSource _runLeft = new();
  private readonly Lock _runDrawing = new();
  /// <summary>
  /// Starts at count 0 with no schedule, so there is a value to watch before any schedule change.
  /// </summary>
  private readonly ObservedState<ScheduleChange> _schedulesChanged = new(new ScheduleChange(0, null));
  private string _runTab = "run";
  private bool _toolWindowOpen = true;
  private readonly ObservedState<bool> _splashHeld = new(true);
  private readonly string _pathId = $"collection-path-{Guid.NewGuid():N}";
  private IReadOnlyList<StatusBar> _breadcrumb = NoPath;
  private IReadOnlyList<CollectionSummary> _collections = [];
  private IReadOnlyList<ProjectSwitcherEntry> _switchable = [];
  private IReadOnlyList<HeaderChoiceOption> _environmentChoices = [];
  private readonly CollectionTreeModel _model = new();
  private string _search = string.Empty;
  private IReadOnlySet<string> _searchExpanded = ImmutableHashSet<string>.Empty;
  private TreeRows _rows = TreeRows.Empty;

  public static readonly TimeSpan AddressInterval = TimeSpan.FromMilliseconds(150);
  /// <summary>
  /// A fixed Guid, so it is the same on every run.
  /// </summary>
  private static readonly Guid HistoryTab = new("5e7d0c1a-4f2b-4a9e-9c3d-8b1f2e6a7d40");
  internal static readonly TimeSpan RunDrawInterval = ObservedRegion<int>.DefaultInterval;
  public static readonly TimeSpan SaveInterval = TimeSpan.FromMilliseconds(500);
  /// <summary>
  /// One shared empty list, used as the start value of both _path and _breadcrumb.
  /// </summary>
  private static readonly IReadOnlyList<StatusBar> NoPath = [];

  private void CollectionChanged(object? sender, EventArgs e)
  {
    // Reads Session.Open once, so the null check and the Id comparison see the same collection.
    var open = Session.Open;
    if (open is not null && open.Id == Id) Update(Id, x => x);
    DrawTheToolbar();
    DrawThePath();
    // Only a change of the open collection redraws the whole screen. InvokeAsync moves
    // StateHasChanged onto the renderer's context, because the event may be raised elsewhere.
    if (Session.Open?.Id != _drawnOpen) InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Takes in what the workspace's tabs and groups are now: what the tabs closed held is let go, and
  /// the split, the path and the session follow.
  /// </summary>
  private void EditorChanged()
  {
    // The flag is set first and the closed tabs' sendings, schemas and areas are let go before the
    // split and path are drawn. This way the path and the session read only the tabs and groups
    // that remain.
    _openStale = true;
    StopTheSendingsOfTheTabsClosed();
    ReleaseTheSchemasOfTheTabsClosed();
    ForgetTheAreasOfTheGroupsGone();
    KeepTheEditorSplit();
    DrawThePath();
    SessionChanged();
    // The centre shows the editor or, with no tab open, the hint: going from one to the other
    // redraws the screen.
    if (_workspace.IsEmpty != _drawnEmpty) InvokeAsync(StateHasChanged);
  }

  /// <summary>Takes the saved collections as they are after a change, for the switcher.</summary>
  private Task TakeTheCollectionsAsync(SavedCollectionsChanged change)
  {
    // A change that carries no reading is read again.
    if (change.Saved is not { } saved) return ReadTheCollectionsAsync();
    // A change that carries the reading is taken as is and only the toolbar redraws. The rest of
    // the screen does not depend on this list.
    _collections = saved.Collections;
    DrawTheToolbar();
    return Task.CompletedTask;
  }

  /// <summary>Redraws the region that watches the toolbar.</summary>
  private void DrawTheToolbar() => _toolbarDrawn.Update(drawn => drawn + 1);

  /// <summary>Redraws the collection's tool window.</summary>
  private void DrawTheTree() => _treeDrawn.Update(drawn => drawn + 1);

  /// <summary>Redraws the history's tool window.</summary>
  private void DrawTheHistory() => _historyDrawn.Update(drawn => drawn + 1);

  /// <summary>Redraws the run's tool window.</summary>
  private void DrawTheRun() => _runDrawn.Update(drawn => drawn + 1);

  /// <summary>Sets the path of the focused tab anew, for the regions that watch it.</summary>
  private void DrawThePath() => _path.Set(Breadcrumb);

  /// <summary>
  /// Asks for a curl import into a folder. A null Folder leaves no folder given.
  /// </summary>
  internal sealed record CurlImporting
  {
    public required Guid? Folder { get; init; }
  }

  /// <summary>
  /// Asks for a name for a new item of the given kind under Parent, which may be null.
  /// </summary>
  internal sealed record Naming
  {
    public required TreeItemKind Kind { get; init; }

    public required Guid? Parent { get; init; }
  }

  /// <summary>
  /// Holds a run that is waiting on the modified items listed. OfTheCollection tells a run of the
  /// whole collection from one of a folder, and Run is what is invoked to carry the run on.
  /// </summary>
  internal sealed record RunUnsaved
  {
    public required bool OfTheCollection { get; init; }

    public required IReadOnlyList<Guid> Modified { get; init; }

    public required Func<Task> Run { get; init; }
  }

  /// <summary>
  /// Asks for a run of the named folder, or of the collection when Folder is null, with the items
  /// and layout to show.
  /// </summary>
  internal sealed record RunAsked
  {
    public required Guid? Folder { get; init; }

    public required string Name { get; init; }

    public required IReadOnlyList<SylaZa.Contracts.Requests.TreeItem> Items { get; init; }

    public required RunRequestsLayout Requests { get; init; }
  }

  /// <summary>
  /// Like RunAsked, but for a schedule. Edited is null unless an existing schedule is being
  /// changed.
  /// </summary>
  internal sealed record ScheduleAsked
  {
    public required Guid? Folder { get; init; }

    public required string Name { get; init; }

    public required IReadOnlyList<SylaZa.Contracts.Requests.TreeItem> Items { get; init; }

    public required RunRequestsLayout Requests { get; init; }

    public RunScheduleSummary? Edited { get; init; }
  }

  internal sealed partial record Syncing(bool Linking, PopupOrigin Origin);
}
