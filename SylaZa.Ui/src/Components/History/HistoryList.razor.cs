using SylaZa.Application.History;
using SylaZa.Contracts.History;
using SylaZa.Contracts.Requests;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace SylaZa.Ui.Components.History;

public sealed partial class HistoryList : ComponentBase, IDisposable
{
    // A query out of order would land a layout for the previous list, so the
    // seam keeps only the latest read.
    public static readonly TimeSpan SearchedAfter = TimeSpan.FromMilliseconds(180);

    // Tree menu lines. No enum round trip: each identifier is its own constant.
    private const string OpenLine = "open";
    private const string RestoreLine = "restore";
    private const string CurlLine = "curl";
    private const string ForgetLine = "forget";

    /// <summary>
    /// Ordinal comparison: folder keys match by exact characters, not by culture.
    /// </summary>
    private static readonly IReadOnlySet<string> NoneCollapsed = new HashSet<string>(StringComparer.Ordinal);

    // The collection, version and label the list last read for: a new collection
    // clears the search, the collapsed folders and the selection, while the same
    // one keeps them.
    private (Guid Collection, int Version, RequestLabel Label)? _readFor;

    private SendHistoryLayout? _layout;

    // Null until OnInitialized creates it - a delegate-field initializer ran
    // before Dispatcher was set, so the seam binds once injection has happened.
    private SpacedAsk<SendHistoryLayout>? _laying;

    private string _search = string.Empty;
    private IReadOnlySet<string> _collapsed = NoneCollapsed;
    private string? _selected;

    // An open row menu, or none. TreeMenuRequest is the drawn surface's request:
    // Origin is where Tree draws the popup, Key names the row a choice acts on
    // Key is the SendEntryId the menu was opened on.
    private TreeMenuRequest? _menu;

    // The shown entry last seen, so a change of it can move the selection.
    private Guid? _shown;

    // The collection whose history is laid out and acted on: the open
    // collection's id for the sends history.
    [Parameter, EditorRequired] public required Guid CollectionId { get; set; }

    // The active request's version and label: the panel lists
    // what that request sent over the collection's history - restore re-sends
    // into it, and only its sends are listed, so switching requests swaps the
    // panel's content.
    [Parameter] public int Version { get; set; }

    [Parameter] public RequestLabel RequestLabel { get; set; }

    // The entry the send under composition currently shows, or none; moving to
    // a row selects it, and nothing else.
    [Parameter] public Guid? Shown { get; set; }

    [Parameter] public EventCallback<Guid> OnOpen { get; set; }
    [Parameter] public EventCallback<Guid> OnRestore { get; set; }
    [Parameter] public EventCallback<Guid> OnCopyCurl { get; set; }

    // Per host and kind: the panel is mounted once and follows the
    // collection, so it receives the history component's own composition rather
    // than naming one - Sends plus its collection is the sends history.
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    [Inject] private TimeProvider Clock { get; set; } = null!;

    [Inject] private IStringLocalizer<HistoryList> Text { get; set; } = null!;

    private bool Searching => _layout?.Searched ?? false;

    private string? Selected => _selected;

    private IReadOnlyList<PopupCell> MenuLines =>
    [
        new PopupLine { Key = OpenLine, Label = Text["HistoryList_Open"], Icon = "general/openNewTab" },
        new PopupLine { Key = RestoreLine, Label = Text["HistoryList_Restore"], Icon = "general/add" },
        new PopupLine { Key = CurlLine, Label = Text["HistoryList_CopyCurl"], Icon = "general/copy" },
        new PopupSeparator(),
        new PopupLine { Key = ForgetLine, Label = Text["HistoryList_Forget"], Icon = "general/remove" }
    ];

    /// <summary>
    /// Created here, not in a field initializer, because the injected Clock and Dispatcher are only
    /// set once injection has run.
    /// </summary>
    protected override void OnInitialized() => _laying = new SpacedAsk<SendHistoryLayout>(
        Clock, SearchedAfter, InvokeAsync,
        layout =>
        {
            // The layout's collapsed set becomes the next query's input, so the folders stay as
            // the last layout laid them out.
            _layout = layout;
            _collapsed = layout.Collapsed;
            StateHasChanged();
            return Task.CompletedTask;
        });

    // Reads the collection's history whenever the collection or the active
    // request changes. A new collection clears the selection,
    // the search and the collapsed folders, so nothing survives it. A new shown
    // entry is selected; when the shown entry goes away, a selection still on
    // it is cleared so it cannot revert on a later Shown change.
    protected override async Task OnParametersSetAsync()
    {
        if (Shown != _shown)
        {
            // On a new Shown the selection moves to it; when Shown becomes null, a selection still
            // on the old shown entry is cleared and any other selection is kept.
            _selected = Shown?.ToString() ?? (_selected == _shown?.ToString() ? null : _selected);
        }

        _shown = Shown;

        // Same collection, version and label means nothing to read again, so a parameter set that
        // only changes Shown costs no query.
        if (_readFor is { } read && read.Collection == CollectionId
            && read.Version == Version
            && read.Label == RequestLabel)
        {
            return;
        }

        // Only a collection change resets search, collapsed folders and selection; a version or
        // label change keeps them and just reads again.
        if (_readFor?.Collection != CollectionId)
        {
            _search = string.Empty;
            _collapsed = NoneCollapsed;
            _selected = null;
        }

        _readFor = (CollectionId, Version, RequestLabel);

        await ReadAsync();
    }

    public void Dispose() => _laying?.Dispose();

    // A query reads the persisted handle and the dropdowns' choices, so reading
    // what the user just did names the log's writes first.
    private Task ReadAsync(IReadOnlySet<string>? expanded = null)
    {
        // Before OnInitialized has run there is no seam, and the read completes without doing
        // anything.
        return _laying?.NowAsync(TheLayout(expanded)) ?? Task.CompletedTask;
    }

    private Func<CancellationToken, Task<SendHistoryLayout>> TheLayout(IReadOnlySet<string>? expanded = null)
    {
        // A blank or whitespace search is sent as null, so spaces alone never count as a search.
        var asked = new LayOutSendHistory(
            CollectionId, string.IsNullOrWhiteSpace(_search) ? null : _search, _collapsed)
        {
            Expanded = expanded,
            Label = RequestLabel
        };

        // The query is captured now, so a later search or collapse change cannot alter a read
        // already asked.
        return cancellationToken => Dispatcher.QueryAsync<SendHistoryLayout>(asked, cancellationToken);
    }

    private void Search(string text)
    {
        _search = text;
        // Typing goes through Ask rather than NowAsync, so the read waits out SearchedAfter (180
        // ms) and keystrokes within it make one query.
        _laying?.Ask(TheLayout(null));
    }

    private void Select(string key) => _selected = key;

    // Opens the request a node names. The list activates the leaf it
    // opens - activating a folder would fire on any click - and a key that is
    // not an entry id, folder or stray, activates nothing: the panel lists no
    // entry under those, so none yet could.
    private Task ActivateAsync(string key) =>
        Guid.TryParse(key, out var id) ? OnOpen.InvokeAsync(id) : Task.CompletedTask;

    /// <summary>
    /// The expanded set goes only into this read; it is not stored, so the next read sends no
    /// expansion.
    /// </summary>
    private Task ExpandAsync(IReadOnlySet<string> keys) => ReadAsync(keys);

    // A row's menu opens on its own entry id - Key names the entry its request
    // belongs to - and only for one: a folder has no entry.
    private void OpenMenu(TreeMenuRequest request) =>
        _menu = Guid.TryParse(request.Key, out _) ? request : null;

    private async Task ChooseAsync(TreeMenuRequest menu, string key)
    {
        // The menu is closed before the choice runs, so it is gone even when the key is not an
        // entry id.
        _menu = null;

        // A key that is not a Guid has no entry to act on, so the choice does nothing.
        if (!Guid.TryParse(menu.Key, out var id))
        {
            return;
        }

        switch (key)
        {
            case OpenLine:
                await OnOpen.InvokeAsync(id);
                break;

            case RestoreLine:
                await OnRestore.InvokeAsync(id);
                break;

            case CurlLine:
                await OnCopyCurl.InvokeAsync(id);
                break;

            case ForgetLine:
                // Keyed by the collection's scope, the stamp the log wrote:
                // forgetting takes the entry out of the layout - the write this
                // reads after is the persisted effect.
                await Dispatcher.SendAsync(new ForgetHistoryEntry("sends", RenromexHistory.ScopeOf(CollectionId), id));

                // Read again after the forget so the list no longer shows the entry.
                await ReadAsync();
                break;
        }
    }

    // Clears the set-aside note of the collection's sends history and reads
    // the list again.
    private async Task DismissAsync()
    {
        await Dispatcher.SendAsync(new DismissHistorySetAside("sends", RenromexHistory.ScopeOf(CollectionId)));

        // Read again so the banner, drawn from the layout's SetAside, goes away.
        await ReadAsync();
    }
}
