/*
 * Edits a working copy of the environment drafts and an optional globals draft, then hands them to
 * Save when the user confirms. Each edit (add, duplicate, rename, variable change, remove, import)
 * changes _drafts or _globals and then calls ReviewAsync. ReviewAsync asks _comparing to compare
 * against the Environments and Globals parameters, whose answer reaches ModifiedChanged, and runs
 * a check through _checking whose result replaces _check and rerenders. New names come from a
 * dispatcher query under the one-slot _naming semaphore. The variable table is committed before
 * any selection change, save, export or cancel. A script module imported on first render keeps the
 * list element and scrolls the selected row into view.
 */
using SylaZa.Application.Environments;
using SylaZa.Contracts.Environments;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Components.Environments;

public sealed partial class EnvironmentsDialog : IAsyncDisposable {
    private const string TheScript = "./_content/SylaZa.Ui/Components/Environments/EnvironmentsDialog.razor.js";
    /// <summary>
    /// Popup line keys; ChooseAsync and ChooseTheTransferAsync switch on these same constants, so a
    /// line's key and its case must stay equal.
    /// </summary>
    private const string DuplicateLine = "duplicate";
    private const string RenameLine = "rename";
    private const string RemoveLine = "remove";
    private const string ImportLine = "import";
    private const string ExportLine = "export";
    private const string JsonExtension = ".json";

    /// <summary>
    /// Baseline only: copied into _drafts at initialisation and compared against in ReviewAsync,
    /// never edited here.
    /// </summary>
    [Parameter, EditorRequired] public required IReadOnlyList<EnvironmentDraft> Environments { get; set; }
    /// <summary>
    /// Receives a copy of the drafts; a Changed answer raises OnSaved, otherwise its refusal is
    /// kept in _refused and shown as the warning.
    /// </summary>
    [Parameter, EditorRequired] public required Func<IReadOnlyList<EnvironmentDraft>, Task<EnvironmentChangeAnswer>> Save { get; set; }
    /// <summary>
    /// Baseline for the globals; when null there is no globals entry in the list and the globals
    /// branches are skipped.
    /// </summary>
    [Parameter] public GlobalVariablesDraft? Globals { get; set; }
    [Parameter] public Func<GlobalVariablesDraft, Task<EnvironmentChangeAnswer>>? SaveGlobals { get; set; }
    /// <summary>
    /// When Import and Export are both null, Transfers is false and TransferLines is empty.
    /// </summary>
    [Parameter] public Func<string, Task<EnvironmentImport>>? Import { get; set; }
    [Parameter] public Func<EnvironmentDraft, bool, Task<EnvironmentExport>>? Export { get; set; }
    [Parameter] public EventCallback OnSaved { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    /// <summary>
    /// Raised only when the modified flag flips, not on every comparison.
    /// </summary>
    [Parameter] public EventCallback<bool> ModifiedChanged { get; set; }

    [Inject] private IStringLocalizer<EnvironmentsDialog> Text { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private TimeProvider Clock { get; set; } = null!;
    [Inject] private DesktopFileSaving Saving { get; set; } = null!;
    [CascadingParameter] private DesktopHostKind Host { get; set; }

    /// <summary>
    /// Spacing given to _comparing; checks use a zero spacing instead.
    /// </summary>
    public static readonly TimeSpan ComparedAfter = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Per-instance prefix so element ids stay distinct when two dialogs are rendered; RowId,
    /// NameId and TransferId all build on it.
    /// </summary>
    private readonly string _named = $"environments-{Guid.NewGuid():N}";
    /// <summary>
    /// One slot, so a naming query and the insertion that follows it run as one step in Add,
    /// Duplicate and AddTheImportedAsync.
    /// </summary>
    private readonly SemaphoreSlim _naming = new(1, 1);

    /// <summary>
    /// List id of the globals entry, used by Entries, Reach and GlobalsSelected.
    /// </summary>
    private static readonly Guid TheGlobals = Guid.Empty;

    private List<EnvironmentDraft> _drafts = [];
    private SpacedAsk<EnvironmentsCheck>? _checking;
    private SpacedAsk<bool>? _comparing;
    /// <summary>
    /// Cached lookup of _selected in _drafts; Track must run after any change to _selected or to a
    /// draft, or Selected keeps an old record.
    /// </summary>
    private EnvironmentDraft? _selectedDraft;
    private EnvironmentsCheck _check = EnvironmentsCheck.None;
    private GlobalVariablesDraft? _globals;
    private ElementReference _list;
    private IJSObjectReference? _script;
    private string? _shown;
    private Guid? _selected;
    private EnvironmentDraft? _removing;
    private EnvironmentMenu? _menu;
    private EnvironmentRefusal? _refused;
    private TextField? _name;
    private KeyValueTable? _variables;
    /// <summary>
    /// Id of the entry just added or duplicated; Reach clears it as soon as another id is reached.
    /// </summary>
    private Guid? _added;
    /// <summary>
    /// Set for the whole of OkAsync so a second press returns at once.
    /// </summary>
    private bool _saving;
    private bool _modified;
    private bool _transferOpen;
    /// <summary>
    /// Environment waiting for the user to decide whether secret values go into the export.
    /// </summary>
    private EnvironmentDraft? _exporting;
    private TransferNote? _note;

    private bool Transfers => Import is not null || Export is not null;
    private string TransferId => $"{_named}-transfer";
    private FileKind PostmanEnvironment
        => new FileKind(Text["EnvironmentsDialog_PostmanEnvironment"], [JsonExtension]);
    /// <summary>
    /// A note with no For shows for every selection; one bound to an imported id hides while
    /// another entry is selected and returns when that id is reselected.
    /// </summary>
    private TransferNote? Note => _note is not null && (_note.For is null || _note.For == _selected) ? _note : null;

    /// <summary>
    /// A missing callback spreads an empty array, so only the available lines appear; import is
    /// greyed out in the demo host and export when no draft is selected.
    /// </summary>
    private IReadOnlyList<PopupCell> TransferLines =>
    [
        .. Import is null ? [] : new PopupCell[]
        {
            new PopupLine {
                Key = ImportLine,
                Label = Text["EnvironmentsDialog_Import"],
                Unavailable = Host == DesktopHostKind.Demo
                    ? Text["EnvironmentsDialog_Import_UnavailableInTheDemo"].Value : null,
            },
        },
        .. Export is null ? [] : new PopupCell[]
        {
            new PopupLine {
                Key = ExportLine,
                Label = Text["EnvironmentsDialog_Export"],
                Icon = "general/download",
                Unavailable = Selected is null ? Text["EnvironmentsDialog_Export_Unavailable"].Value : null,
            },
        },
    ];

    [Inject] private IJSRuntime Script { get; set; } = null!;

    /// <summary>
    /// Selected comes only from _drafts, so with the globals entry selected this is null and no row
    /// is scrolled.
    /// </summary>
    private string? ActiveId => Selected is { } environment ? RowId(environment.Id) : null;

    private EnvironmentDraft? Selected => _selectedDraft;

    private void Track() => _selectedDraft = _selected is { } id
        ? _drafts.Find(environment => environment.Id == id) : null;
    private bool GlobalsSelected => _globals is not null && _selected == TheGlobals;
    /// <summary>
    /// Built fresh on each read, globals first, then drafts in list order; this is the order
    /// keyboard navigation walks.
    /// </summary>
    private List<Guid> Entries
    {
        get
        {
            List<Guid> entries = [];
            entries.AddRange(_globals is null ? [] : [TheGlobals]);
            entries.AddRange(_drafts.Select(environment => environment.Id));
            return entries;
        }
    }
    private string? Warning => WarningKey is { } key ? Text[key].Value : null;

    /// <summary>
    /// A refusal from the last save wins; refusal values other than these two fall through to the
    /// unread-secrets checks for the selected draft or the globals.
    /// </summary>
    private string? WarningKey
    {
        get
        {
            if (_refused is { } refused) {
                switch (refused) {
                    case EnvironmentRefusal.NotFound:
                        return "EnvironmentsDialog_Gone";
                    case EnvironmentRefusal.SecretStoreRefused:
                        return "EnvironmentsDialog_SecretsRefused";
                }
            }

            return Selected?.SecretsUnread == true ? "EnvironmentsDialog_SecretsRefused"
                : GlobalsSelected && _globals?.SecretsUnread == true ? "EnvironmentsDialog_GlobalsSecretsRefused" : null;
        }
    }
    private IReadOnlyList<PopupCell> MenuLines =>
    [new PopupLine { Key = DuplicateLine, Label = Text["EnvironmentsDialog_Duplicate"], Icon = "general/copy" },
     new PopupLine { Key = RenameLine, Label = Text["EnvironmentsDialog_Rename"], Icon = "general/edit" },
     new PopupLine { Key = RemoveLine, Label = Text["EnvironmentsDialog_Remove"], Icon = "general/remove" }];

    /// <summary>
    /// Selection starts on the first draft even when globals exist; the first check's task is
    /// handed back so the framework awaits it.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _drafts = [.. Environments];
        _globals = Globals;
        _selected = _drafts.Count > 0 ? _drafts[0].Id : null;
        Track();
        _checking = new(
            Clock,
            TimeSpan.Zero,
            InvokeAsync,
            check => ShowTheCheckAsync(check),
            null);

        _comparing = new(
            Clock,
            ComparedAfter,
            InvokeAsync,
            modified => TellWhetherModifiedAsync(modified),
            null);

        return CheckAsync();
    }

    // The last of a value typed into the variable table still has to be
    // written back before anyone asks whether anything has changed.
    public async Task ComparedAsync()
    {
        // Committing first means a comparison queued by that commit is among those flushed.
        await CommitTheVariablesAsync();

        if (_comparing is not null) {
            await _comparing.FlushAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Both askers are disposed before the script is released; _script stays null if the first
        // render never got the module.
        _checking?.Dispose();
        _comparing?.Dispose();

        if (_script is null) {
            return;
        }

        try {
            await _script.InvokeVoidAsync("release", _list);
            await _script.DisposeAsync();
        }
        catch (JSDisconnectedException) {
            // The tab is already gone, so the circuit has nothing to release.
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported once and keeps the list element until DisposeAsync releases it.
        if (firstRender) {
            _script = await Script.InvokeAsync<IJSObjectReference>(
                "import",
                TheScript);

            if (_script is not null) {
                await _script.InvokeVoidAsync("keep", _list);
            }
        }

        // The row has to be in the DOM before the script can scroll it,
        // which is why this runs after render and again only when the
        // selection changed.
        var active = ActiveId;

        // _shown remembers the last row id scrolled to, so show runs only when the active row
        // changes.
        if (active != _shown) {
            _shown = active;

            if (_script is not null && active is not null) {
                await _script.InvokeVoidAsync("show", _list, active);
            }
        }
    }

    /// <summary>
    /// The id is formatted with N, so the row id is the prefix, a dash and 32 hex digits.
    /// </summary>
    private string RowId(Guid id) => $"{_named}-{id:N}";
    private string NameId => $"{_named}-name";
    /// <summary>
    /// Null when the latest check holds no rows for that id.
    /// </summary>
    private IReadOnlyList<KeyValueRow>? RowsOf(Guid id)
        => _check.Rows.TryGetValue(id, out var rows) ? rows.Rows : null;

    /// <summary>
    /// Localised through the refusal's own In; NameRefusalKey gives the raw key of the same entry.
    /// </summary>
    private string? NameError(EnvironmentDraft environment) =>
        _check.NameRefusals.TryGetValue(environment.Id, out var refusal)
            ? refusal.In(Text) : null;

    private string? NameRefusalKey(EnvironmentDraft environment) =>
        _check.NameRefusals.TryGetValue(environment.Id, out var refusal) ? refusal.Key : null;

    private Task<IReadOnlyList<KeyValueCheck>> CheckVariables(
        IReadOnlyList<KeyValueRow> rows,
        CancellationToken cancellationToken)
        => Dispatcher.QueryAsync(new CheckEnvironmentVariables(rows), cancellationToken);

    private Task CheckAsync()
    {
        if (_checking is null) {
            return Task.CompletedTask;
        }

        // Snapshots the drafts so later edits do not change what this query sees; the working
        // globals, the baseline globals and the previous rows all go with it.
        var asked = new CheckEnvironments([.. _drafts], _globals, Globals, _check.Rows);

        return _checking.NowAsync(cancellationToken => Dispatcher.QueryAsync(asked, cancellationToken));
    }

    private Task ReviewAsync()
    {
        // The comparison is built now from a snapshot, then the check runs as well, so every edit
        // both updates the modified flag and refreshes validation.
        var asked = new CompareEnvironments([.. _drafts], Environments, _globals, Globals);
        _comparing?.Ask(cancellationToken => Dispatcher.QueryAsync(asked, cancellationToken));

        return CheckAsync();
    }

    // The variable table keeps what it is showing until it is rendered or
    // rebuilt, so everything it holds is asked for before the selection is
    // traded away or the dialog is given up.
    private async Task CommitTheVariablesAsync()
    {
        if (_variables is not null) {
            await _variables.CommitAsync();
        }
    }

    private async Task Select(Guid id)
    {
        // Committing before Reach writes the table's pending value while the old selection is
        // still current.
        await CommitTheVariablesAsync();
        Reach(id);
    }

    private async Task CancelAsync()
    {
        await ComparedAsync();
        await OnCancel.InvokeAsync();
    }

    private void Reach(Guid id)
    {
        if (id != _added) {
            _added = null;
        }

        _selected = id;
        Track();
    }

    private async Task Press(KeyboardEventArgs pressed)
    {
        List<Guid> entries = Entries;

        if (entries.Count == 0) {
            return;
        }

        // Example with entries [globals, A, B] and A selected (index 1): ArrowDown gives 2,
        // ArrowDown again stays 2, ArrowUp gives 0; with nothing selected both arrows give 0.
        var index = _selected is { } selected ? entries.IndexOf(selected) : -1;
        var last = entries.Count - 1;
        var reached = pressed.Key switch {
            "ArrowDown" => index < 0 ? 0 : Math.Min(index + 1, last),
            "ArrowUp" => index < 0 ? 0 : Math.Max(index - 1, 0),
            "Home" => 0,
            "End" => last,
            _ => null as int?,
        };

        // Other keys change nothing and commit nothing.
        if (reached is int slot) {
            await CommitTheVariablesAsync();
            Reach(entries[slot]);
        }
    }

    private async Task Add()
    {
        await CommitTheVariablesAsync();

        // Asking the backend again later adds to what it has when it gets there,
        // so two adds could read the same count. The whole step waits instead.
        await _naming.WaitAsync();

        try {
            // The naming query sees every current name, so the new name is chosen against the list
            // as it is at that moment.
            EnvironmentDraft draft = new() {
                Id = Guid.CreateVersion7(),
                Name = await NamedAsync(EnvironmentNaming.Added),
            };

            _drafts.Add(draft);
            _selected = draft.Id;
            _added = draft.Id;
            Track();
        }
        finally {
            _naming.Release();
        }

        // Review runs after the semaphore is released so the check and comparison do not hold up
        // another add.
        await ReviewAsync();
    }

    private Task DuplicateTheSelected() => _selected is { } id ? Duplicate(id) : Task.CompletedTask;

    private async Task Duplicate(Guid id)
    {
        await CommitTheVariablesAsync();

        await _naming.WaitAsync();

        try {
            // A missing id leaves the list as it is.
            var index = _drafts.FindIndex(environment => environment.Id == id);
            if (index < 0) {
                return;
            }

            var original = _drafts[index];

            // Unread secrets are found through the environment they were first
            // copied from, so a copy of a copy keeps pointing there.
            EnvironmentDraft copy = original with {
                Id = Guid.CreateVersion7(),
                Name = await NamedAsync(EnvironmentNaming.Copy, original.Name),
                SecretsCopiedFrom = original.SecretsUnread ? original.SecretsCopiedFrom ?? original.Id : null,
            };

            // Looked up again because the list can change while the naming query is awaited, for
            // example by Remove, which does not take the semaphore.
            index = _drafts.FindIndex(environment => environment.Id == id);
            if (index < 0) {
                return;
            }

            // The copy goes directly after its original.
            _drafts.Insert(index + 1, copy);
            _selected = copy.Id;
            _added = copy.Id;
            Track();
        }
        finally {
            _naming.Release();
        }

        await ReviewAsync();
    }

    private Task<string> NamedAsync(
        EnvironmentNaming naming,
        string? original = null) =>
        Dispatcher.QueryAsync(
            new NameEnvironment(
                [.. _drafts.Select(environment => environment.Name)],
                naming,
                original));

    private async Task OpenTheMenu(Guid id, MouseEventArgs pressed)
    {
        await CommitTheVariablesAsync();
        Reach(id);
        // The menu is anchored at the pointer's client coordinates and the row is selected before
        // it opens.
        _menu = new EnvironmentMenu(id, PopupOrigin.At(pressed.ClientX, pressed.ClientY));
    }

    private async Task ChooseAsync(Guid id, string line)
    {
        // The menu closes before any action; remove only sets _removing so a confirmation can ask
        // first, and unknown keys do nothing.
        _menu = null;

        switch (line) {
            case DuplicateLine:
                await Duplicate(id);
                break;
            case RenameLine:
                await EditTheNameAsync(id);
                break;
            case RemoveLine:
                _removing = _drafts.Find(environment => environment.Id == id);
                break;
        }
    }

    private async Task EditTheNameAsync(Guid id)
    {
        Reach(id);
        // Rendering and then yielding lets the name field exist; the selection is checked again in
        // case it moved while waiting.
        StateHasChanged();

        // Focus can only be given once the field exists.
        await Task.Yield();

        if (_name is not null && Selected?.Id == id) {
            await _name.SelectAsync();
        }
    }

    /// <summary>
    /// Selected is null with globals selected, so the globals entry is never offered for removal.
    /// </summary>
    private void AskToRemove() => _removing = Selected;

    private async Task Remove()
    {
        var removing = _removing;
        // Cleared first, so cancelling or an unknown id leaves no confirmation open.
        _removing = null;

        if (removing is null) {
            return;
        }

        await CommitTheVariablesAsync();

        var index = _drafts.FindIndex(environment => environment.Id == removing.Id);
        if (index < 0) {
            return;
        }

        _drafts.RemoveAt(index);

        if (_drafts.Count == 0) {
            _selected = null;
            Track();
        }
        else {
            // Keeps the same position: removing C from [A, B, C] selects B (index 2 capped to 1);
            // removing A selects B.
            Reach(_drafts[Math.Min(index, _drafts.Count - 1)].Id);
        }

        await ReviewAsync();
    }

    private Task Rename(Guid id, string name) =>
        Change(id, environment => environment with { Name = name });

    private Task ChangeVariables(Guid id, IReadOnlyList<KeyValueRow> rows) =>
        Change(id, environment => environment with { Variables = VariablesOf(rows) });

    private Task ChangeGlobals(IReadOnlyList<KeyValueRow> rows)
    {
        if (_globals is null) {
            return Task.CompletedTask;
        }

        // No-op without globals; the record is replaced, not edited in place.
        _globals = _globals with { Variables = VariablesOf(rows) };

        return ReviewAsync();
    }

    private static IReadOnlyList<VariableDraft> VariablesOf(IReadOnlyList<KeyValueRow> rows) =>
        [.. rows.Select(row => new VariableDraft {
            Name = row.Name,
            Value = row.Value ?? string.Empty,
            Secret = row.Secret,
            Description = row.Description,
        })];

    private Task Change(Guid id, Func<EnvironmentDraft, EnvironmentDraft> change)
    {
        var index = _drafts.FindIndex(environment => environment.Id == id);
        if (index < 0) {
            return Task.CompletedTask;
        }

        // Unknown ids are ignored; Track runs because the replaced record would otherwise leave
        // Selected on the old instance.
        _drafts[index] = change(_drafts[index]);
        Track();

        return ReviewAsync();
    }

    private Task TellWhetherModifiedAsync(bool modified)
    {
        if (modified == _modified) {
            return Task.CompletedTask;
        }

        _modified = modified;

        return ModifiedChanged.InvokeAsync(modified);
    }

    private void ToggleTheTransfer() => _transferOpen = !_transferOpen;

    private Task ChooseTheTransferAsync(string line)
    {
        // The popup closes before the chosen action runs.
        _transferOpen = false;

        return line switch {
            ImportLine => ImportAsync(),
            ExportLine => AskToExportAsync(),
            _ => Task.CompletedTask,
        };
    }

    private async Task ImportAsync()
    {
        var import = Import;
        if (import is null) {
            return;
        }

        var path = await Dispatcher.QueryAsync(
            new PickFileToOpen([PostmanEnvironment, FileKind.Any]));
        // A cancelled picker returns here and leaves any earlier note in place.
        if (path is null) {
            return;
        }

        // The old note is cleared only once a file was picked, and the table is committed before
        // the import adds and selects a new entry.
        _note = null;
        await CommitTheVariablesAsync();

        var read = await import(path);

        switch (read.Outcome) {
            case EnvironmentImportOutcome.Imported:
                await AddTheImportedAsync(read);
                break;
            case EnvironmentImportOutcome.NotAnEnvironment:
                _note = new TransferNote(
                    null,
                    BannerKind.Warning,
                    "EnvironmentsDialog_Import_NotAnEnvironment",
                    Text["EnvironmentsDialog_Import_NotAnEnvironment"]);
                break;
            default:
                _note = new TransferNote(
                    null,
                    BannerKind.Warning,
                    "EnvironmentsDialog_Import_Unreadable",
                    Text["EnvironmentsDialog_Import_Unreadable", Path.GetFileName(path)]);
                break;
        }
    }

    private async Task AddTheImportedAsync(EnvironmentImport read)
    {
        await _naming.WaitAsync();

        EnvironmentDraft imported;

        try {
            var name = await NamedAsync(EnvironmentNaming.Imported, read.Name);
            // Imported entries are selected but not marked in _added.
            imported = new EnvironmentDraft {
                Id = Guid.CreateVersion7(),
                Name = name,
                Variables = read.Variables,
            };

            _drafts.Add(imported);
            Reach(imported.Id);
        }
        finally {
            _naming.Release();
        }

        // Example: 5 variables read and 2 skipped gives the skipped message with 5 and 2; no skips
        // gives the plain message with 5.
        _note = read.Skipped > 0
            ? new TransferNote(
                imported.Id,
                BannerKind.Info,
                "EnvironmentsDialog_ImportedSkipped",
                Text["EnvironmentsDialog_ImportedSkipped", read.Variables.Count, read.Skipped],
                read.Variables.Count,
                read.Skipped)
            : new TransferNote(
                imported.Id,
                BannerKind.Info,
                "EnvironmentsDialog_Imported",
                Text["EnvironmentsDialog_Imported", read.Variables.Count],
                read.Variables.Count,
                0);

        await ReviewAsync();
    }

    private async Task AskToExportAsync()
    {
        await CommitTheVariablesAsync();
        // Committing and checking first makes SecretsNamed reflect the latest variables.
        await CheckAsync();

        var environment = Selected;
        if (environment is null) {
            return;
        }

        // Readable secrets need the user's choice first; a draft whose secrets are unread is
        // exported straight away without secret values.
        if (!environment.SecretsUnread && _check.SecretsNamed.Contains(environment.Id)) {
            _exporting = environment;
            return;
        }

        await ExportAsync(environment, false);
    }

    private async Task ExportAsync(EnvironmentDraft environment, bool withSecretValues)
    {
        _exporting = null;

        var export = Export;
        if (export is null) {
            return;
        }

        // A blank or whitespace name is replaced only in the exported copy; the draft keeps its
        // name.
        var named = environment.Name.Trim().Length > 0
            ? environment
            : environment with { Name = Text["EnvironmentsDialog_NewName"] };

        var file = await export(named, withSecretValues);

        await Saving.SaveAsync(
            file.FileName,
            PostmanEnvironment,
            (stream, cancellationToken) => stream.WriteAsync(file.Content, cancellationToken).AsTask(),
            CancellationToken.None);
    }

    private async Task OkAsync()
    {
        if (_saving) {
            return;
        }

        _saving = true;

        // If the commit or check throws, the flag is reset before rethrowing so the button works
        // again.
        try {
            await CommitTheVariablesAsync();
            await CheckAsync();
        }
        catch {
            _saving = false;
            throw;
        }

        // Globals refusals are handled before environment refusals, and each returns with the
        // first invalid field focused.
        if (_globals is not null && _check.GlobalsRefused) {
            _saving = false;
            Reach(TheGlobals);
            StateHasChanged();
            await FocusTheFirstInvalidVariableAsync();
            return;
        }

        if (_check.FirstRefused is { } refused) {
            _saving = false;
            Reach(refused);
            StateHasChanged();
            await FocusTheRefusalAsync(refused);
            return;
        }

        EnvironmentChangeAnswer answer;

        try {
            // Globals are saved first and only when edited and SaveGlobals is given; a refused
            // globals save stops before the drafts are saved.
            if (_globals is { } globals && SaveGlobals is { } saveGlobals && _check.GlobalsEdited) {
                var savedGlobals = await saveGlobals(globals);

                if (!savedGlobals.Changed) {
                    _refused = savedGlobals.Refusal;
                    Reach(TheGlobals);
                    return;
                }
            }

            answer = await Save([.. _drafts]);
        }
        finally {
            // Reset on every path out of the try, including the early return after a refused
            // globals save.
            _saving = false;
        }

        if (answer.Changed) {
            await OnSaved.InvokeAsync();
            return;
        }

        // A refused save keeps the dialog open and shows the refusal through WarningKey.
        _refused = answer.Refusal;
    }

    private async Task FocusTheRefusalAsync(Guid environment)
    {
        await Task.Yield();

        // A name refusal takes precedence over invalid variables for the same environment.
        if (_check.NameRefusals.ContainsKey(environment)) {
            if (_name is not null) {
                await _name.FocusAsync();
            }
        }
        else {
            await FocusTheFirstInvalidVariableAsync();
        }
    }

    private async Task FocusTheFirstInvalidVariableAsync()
    {
        // Yielding lets the newly selected entry render its table before focus is asked for.
        await Task.Yield();

        if (_variables is not null) {
            await _variables.FocusFirstInvalidAsync();
        }
    }

    private Task ShowTheCheckAsync(EnvironmentsCheck check)
    {
        // Replaces the whole check and rerenders so errors, rows and refusals all come from one
        // result.
        _check = check;
        StateHasChanged();

        return Task.CompletedTask;
    }

    /// <summary>
    /// For is null for dialog-wide notes; Imported and Skipped carry the counts used in the
    /// message.
    /// </summary>
    private sealed record TransferNote(
        Guid? For,
        BannerKind Kind,
        string Key,
        string Text,
        int? Imported = null,
        int? Skipped = null);

    /// <summary>
    /// The row the menu acts on and where the popup opens.
    /// </summary>
    private sealed record EnvironmentMenu(Guid Id, PopupOrigin Origin);
}
