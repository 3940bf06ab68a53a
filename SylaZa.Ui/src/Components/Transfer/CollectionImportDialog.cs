/*
 * Shows a dialog that takes a collection file which has already been read and imports it as a new
 * collection. It does no counting of its own: every answer (chosen workspace, keep responses,
 * ignore static, host-tree checks and expansions, and whether network references were fetched) is
 * sent to the dispatcher again as one LayOutCollectionImport query. The layout that comes back
 * decides what is drawn, and the latest one wins. Nothing is drawn until the first layout arrives.
 * Import waits for any layout still pending, then sends ImportCollection with the laid-out
 * collection and the typed name. A refusal comes back into the name field or a hint.
 */
using System.Globalization;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain;
using SylaZa.Ui.Components.Help;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Transfer;

/// Brings a read collection file — Postman, RENROMEX, OpenAPI, Insomnia or HAR —
/// in as a collection of its own: a name, a lay-out that says what comes
/// across, and the copy it makes of what it references.
///
/// The reading is over already. This dialog lays it out and takes it across.
public sealed class CollectionImportDialog : ComponentBase
{
    /// How many lines of each list are drawn at once, and how many more each
    /// Show more adds.
    public const int PageSize = 50;

    /// <summary>
    /// Added as a bare attribute on every element this component draws itself, so the component's
    /// scoped stylesheet can match them.
    /// </summary>
    private const string CssScope = "b-j8dlzoiw40";

    /// <summary>
    /// Each dialog instance gets its own ids, so the label-for and aria-labelledby pairs never
    /// point into another open dialog.
    /// </summary>
    private readonly string _nameId = $"collection-import-name-{Guid.NewGuid():N}";
    private readonly string _leftOutId = $"collection-import-left-out-{Guid.NewGuid():N}";
    private readonly string _unresolvedId = $"collection-import-unresolved-{Guid.NewGuid():N}";
    private readonly string _skippedId = $"collection-import-skipped-{Guid.NewGuid():N}";
    private readonly string _untranslatedId = $"collection-import-untranslated-{Guid.NewGuid():N}";
    private readonly string _fetchedId = $"collection-import-fetched-{Guid.NewGuid():N}";
    private readonly string _refusedId = $"collection-import-refused-{Guid.NewGuid():N}";
    private readonly string _workspaceId = $"collection-import-workspace-{Guid.NewGuid():N}";
    /// <summary>
    /// Empty until the first layout comes back; OnInitializedAsync and ChoseAsync then fill it with
    /// the suggested name.
    /// </summary>
    private string _name = string.Empty;
    /// <summary>
    /// The first layout is asked for with responses kept and static content ignored, matching these
    /// checkbox defaults.
    /// </summary>
    private bool _withResponses = true;
    private bool _ignoreStatic = true;
    /// <summary>
    /// Each tree change is kept, in order, and sent in full with every query. The list only grows:
    /// LayOutAsync copies it into a new array instead of adding in place.
    /// </summary>
    private IReadOnlyList<TransferTreeChange> _changes = [];
    /// <summary>
    /// The most recent layout query; LaidOutAsync waits on it.
    /// </summary>
    private Task _laying = Task.CompletedTask;
    /// <summary>
    /// Lines drawn per list, keyed by the list name given to AddList; a list with no entry draws
    /// one PageSize.
    /// </summary>
    private readonly Dictionary<string, int> _pages = new(StringComparer.Ordinal);
    /// <summary>
    /// Once a re-read succeeds, it replaces Read as the source handed to each layout query.
    /// </summary>
    private ImportedCollection? _reread;
    private int _networkAddresses;
    /// <summary>
    /// The network checkbox's state. FetchTheNetworkAsync sets it before re-reading and turns it
    /// back if the re-read fails.
    /// </summary>
    private bool _network;
    /// <summary>
    /// True while a re-read is in flight; it blocks a second re-read, blocks import and disables
    /// the network checkbox.
    /// </summary>
    private bool _rereading;
    /// <summary>
    /// Shows the not-read-again hint; it is cleared when the next re-read starts.
    /// </summary>
    private bool _notReadAgain;
    /// <summary>
    /// The chosen workspace as its index in Read.Workspaces, written as a string for the dropdown;
    /// null until one is picked.
    /// </summary>
    private string? _workspace;
    /// <summary>
    /// Set when an import is refused because no workspace was chosen; choosing one clears it.
    /// </summary>
    private bool _workspaceMissing;
    /// <summary>
    /// Asks OnAfterRenderAsync to move focus to the workspace dropdown once it has been drawn.
    /// </summary>
    private bool _focusWorkspace;
    /// <summary>
    /// Captured when the dropdown is drawn. It stays null when the file has one workspace or none,
    /// because no dropdown is drawn then.
    /// </summary>
    private Dropdown? _workspaceBox;
    /// <summary>
    /// The refusal the last import got, other than NotSaved; typing or choosing a name clears it.
    /// </summary>
    private CollectionImportRefusal? _nameRefusal;
    /// <summary>
    /// True after an import answered NotSaved; it is shown as a hint instead of against the name.
    /// </summary>
    private bool _notSaved;
    /// <summary>
    /// True from the start of ImportAsync to its end; it disables the inputs and makes cancel do
    /// nothing.
    /// </summary>
    private bool _importing;
    /// <summary>
    /// The last layout accepted; null until the first query completes.
    /// </summary>
    private CollectionImportLayout? _layout;
    /// <summary>
    /// Counts layout queries, so an answer can tell whether a later query has been asked since.
    /// </summary>
    private int _asked;
    /// <summary>
    /// Only held so the tree gets back the row it reported as selected.
    /// </summary>
    private string? _selectedCall;

    /// What the file was read as.
    [Parameter, EditorRequired]
    public ImportedCollection? Read { get; set; }

    /// The collection the copy arrived in.
    [Parameter]
    public EventCallback<Guid> OnImported { get; set; }

    /// The cancel button, and Escape — which the dialog itself refuses while
    /// the copy is being made.
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// Localized texts; the indexer with arguments fills them into the resource's format string.
    /// </summary>
    [Inject]
    private global::Microsoft.Extensions.Localization.IStringLocalizer<CollectionImportDialog> Text { get; set; } = null!;

    /// The view of what there is to bring in — what will arrive — laid out by
    /// the application, on the file the read came from and the answers so
    /// far. Null while the laying-out has not come back yet, or while no
    /// workspace of the file has been picked; then there is no summary, and
    /// the import asks for a workspace. Never guessed.
    private ImportedCollection? Shown => _layout?.Shown;
    /// <summary>
    /// False while no layout has come back, so the Import button is not disabled before the first
    /// answer.
    /// </summary>
    private bool NothingChosen => _layout?.NothingChosen ?? false;
    /// <summary>
    /// False until a layout says the import carries credentials; only then is the warning banner
    /// drawn.
    /// </summary>
    private bool CarriesCredentials => _layout?.CarriesCredentials ?? false;

    /// The host rows the dialog asks about — laid out by the application
    /// afresh after every answer. Nothing here is computed in this file.
    private TreeRows Rows => _layout?.Hosts ?? TreeRows.Empty;

    /// <summary>
    /// One address takes the singular text; any other count takes the plural text with the number
    /// filled in. For example, 3 gives the Many text with 3.
    /// </summary>
    private string NetworkLabel =>
        _networkAddresses == 1
            ? Text["CollectionImportDialog_Network_One"]
            : Text["CollectionImportDialog_Network_Many", _networkAddresses];

    /// Each workspace the file holds. The dropdown says which one is wanted;
    /// the index is what names it in the question the application is asked.
    private IReadOnlyList<DropdownOption> WorkspaceOptions
    {
        // A new list is built on each read, one option per workspace in file order.
        get
        {
            // The first workspace gets value "0", the third "2". LayOutAsync parses this back into
            // the integer it sends as Workspace.
            List<DropdownOption> options = [];
            options.AddRange(
                Read.Workspaces.Select(
                    new Func<ImportedCollection, int, DropdownOption>(static (workspace, index) => new DropdownOption
                    {
                        Value = index.ToString(CultureInfo.InvariantCulture),
                        Label = workspace.Collection.Name
                    })));
            return options;
        }
    }

    /// The refusal a missing workspace draws — none while one has been
    /// chosen.
    private string? WorkspaceRefusal =>
        !_workspaceMissing ? null : "CollectionImportDialog_WorkspaceRequired";

    /// WorkspaceRefusal, as the text that says it.
    private string? WorkspaceError =>
        WorkspaceRefusal is string resource ? Text[resource].Value : null;

    /// The help topic for the format being read. Null for a format with no
    /// page yet.
    private string? TopicOfTheFormat => RenromexHelp.OfImport(Read.Format);

    /// The format the file was read as, in the words of the dialog.
    private string FormatName => Read.Format switch
    {
        CollectionImportFormat.PostmanV1 => Text["CollectionImportDialog_Format_PostmanV1"],
        CollectionImportFormat.PostmanV20 => Text["CollectionImportDialog_Format_PostmanV20"],
        CollectionImportFormat.RenromexCollection => Text["CollectionImportDialog_Format_RenromexCollection"],
        CollectionImportFormat.RenromexArchive => Text["CollectionImportDialog_Format_RenromexArchive"],
        CollectionImportFormat.Swagger20 => Text["CollectionImportDialog_Format_Swagger20"],
        CollectionImportFormat.OpenApi30 => Text["CollectionImportDialog_Format_OpenApi30"],
        CollectionImportFormat.OpenApi31 => Text["CollectionImportDialog_Format_OpenApi31"],
        CollectionImportFormat.InsomniaV4 => Text["CollectionImportDialog_Format_InsomniaV4"],
        CollectionImportFormat.InsomniaV5 => Text["CollectionImportDialog_Format_InsomniaV5"],
        CollectionImportFormat.Har => Text["CollectionImportDialog_Format_Har"],
        _ => Text["CollectionImportDialog_Format_PostmanV21"]
    };

    /// <summary>
    /// The Swagger and OpenAPI formats are counted as operations; every other format is counted as
    /// requests.
    /// </summary>
    private string RequestsLabel => Read.Format is CollectionImportFormat.Swagger20
        or CollectionImportFormat.OpenApi30 or CollectionImportFormat.OpenApi31
            ? Text["CollectionImportDialog_Operations"]
            : Text["CollectionImportDialog_Requests"];

    /// The reason the name on offer was refused, if it was: no name at all —
    /// the copy needs the name it arrives under, and the dialog does not make
    /// one up — or one too long to keep on disc. Null while there is none.
    private string? NameRefusal => _nameRefusal switch
    {
        CollectionImportRefusal.NameRequired => "CollectionImportDialog_NameRequired",
        CollectionImportRefusal.NameTooLong => "CollectionImportDialog_NameTooLong",
        _ => null
    };

    /// NameRefusal, as the text that says it.
    private string? NameError => NameRefusal is string resource ? Text[resource].Value : null;

    /// <summary>
    /// Runs once, before the first render; the dialog stays blank until AskAsync's layout has come
    /// back.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The number of addresses there are to fetch — none unless the read
        // came from a file on disc, which is what the dialog re-reads to
        // fetch them.
        _networkAddresses = Read.File is null ? 0 : Read.NetworkReferences.Count;
        // The name is read only after the first layout, because it comes from Shown. When there
        // are several workspaces and none is chosen, Shown is null and the name stays empty.
        await AskAsync();
        _name = Shown?.Collection.Name.Trim() ?? string.Empty;
    }

    // Set while a name is typed with no refusal to clear, so that keystroke
    // does not draw the dialog again.
    private bool _quiet;

    /// <summary>
    /// Skips exactly one render after a quiet keystroke, then goes back to rendering normally.
    /// </summary>
    protected override bool ShouldRender()
    {
        bool quiet = _quiet;
        _quiet = false;
        return !quiet;
    }

    /// <summary>
    /// The false flag marks an expansion change, where CheckAsync passes true. The tree's current
    /// expanded set and the one it now reports are both sent, with the current IgnoreStatic value.
    /// </summary>
    private Task ExpandAsync(IReadOnlySet<string> expanded) =>
        AskAsync(new TransferTreeChange(false, Rows.Expanded, expanded) { IgnoreStatic = _ignoreStatic });

    /// <summary>
    /// A tree with no check state yet is treated as having an empty, ordinally compared set
    /// checked.
    /// </summary>
    private Task CheckAsync(IReadOnlySet<string> told) =>
        AskAsync(new TransferTreeChange(true, Rows.Checked ?? new HashSet<string>(StringComparer.Ordinal), told)
        { IgnoreStatic = _ignoreStatic });

    /// <summary>
    /// These flags are not recorded as changes; each query sends their current value, so AskAsync
    /// is called without a change.
    /// </summary>
    private Task IgnoreStaticAsync(bool ignored)
    {
        _ignoreStatic = ignored;
        return AskAsync();
    }

    private Task KeepResponsesAsync(bool kept)
    {
        _withResponses = kept;
        return AskAsync();
    }

    // Every change so far is handed on again, in the order it was made, so
    // the application lays out the whole answer afresh. An answer that comes
    // back after a later question was asked is dropped — it was about a stale
    // view.

    private Task AskAsync(TransferTreeChange? change = null)
    {
        // LayOutAsync runs up to its first await before returning, so the change is already
        // recorded and the counter already raised when _laying is replaced.
        Task asking = LayOutAsync(change);
        _laying = asking;
        return asking;
    }

    /// Waits for the laying-out in progress, and for any asked while waiting,
    /// so that an import acts on the latest answer.
    private async Task LaidOutAsync()
    {
        // A new question can be asked while one is awaited, which replaces _laying. The loop
        // therefore exits only once the latest query has finished, and an exception from that
        // query comes through the await.
        while (!_laying.IsCompleted)
        {
            await _laying;
        }
    }

    private async Task LayOutAsync(TransferTreeChange? change)
    {
        if (change is not null)
        {
            // A new array is built, so a list already handed to an earlier query is never changed
            // under it.
            _changes = [.. _changes, change];
        }
        // For example, queries 1 and 2 are in flight and 1 answers last: its asked is 1 while
        // _asked is 2, so its layout is thrown away.
        int asked = ++_asked;
        // Workspace is null while nothing is chosen or the value is not an integer; the
        // application then lays out no Shown collection.
        CollectionImportLayout laidOut = await Dispatcher.QueryAsync(new LayOutCollectionImport(_reread ?? Read)
        {
            Workspace = int.TryParse(_workspace, NumberStyles.Integer, CultureInfo.InvariantCulture, out int workspace)
                ? workspace : null,
            WithResponses = _withResponses,
            IgnoreStatic = _ignoreStatic,
            Changes = _changes
        });
        // Only the answer to the newest query becomes the layout, even if older answers arrive
        // after it.
        if (asked == _asked)
        {
            _layout = laidOut;
        }
    }

    /// How many lines of a list are drawn: a page to begin with, and another
    /// for each Show more; see PageSize.
    private int Drawn<TLine>(string list, IReadOnlyList<TLine> lines) =>
        Math.Min(lines.Count, _pages.GetValueOrDefault(list, PageSize));

    /// <summary>
    /// Adds a page to what the list shows now: the first press takes a list from 50 lines to 100,
    /// the next to 150.
    /// </summary>
    private void ShowMore(string list) => _pages[list] = _pages.GetValueOrDefault(list, PageSize) + PageSize;

    /// <summary>
    /// The number of lines still hidden is filled into the label.
    /// </summary>
    private string MoreLabel(int left) => Text["CollectionImportDialog_More", left];

    // After an import refused for want of a workspace, the focus goes to the
    // workspace dropdown once it has been drawn.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before the await, so focus is moved only once per refused import.
        if (_focusWorkspace && _workspaceBox is not null)
        {
            _focusWorkspace = false;
            await _workspaceBox.FocusAsync();
        }
    }

    /// <summary>
    /// Each kind of omission has a singular and a plural text, chosen by whether Count is 1. Any
    /// kind not listed, such as requests without an address, falls to the last arm.
    /// </summary>
    private string Omitted(CollectionImportOmission omission) => omission.Kind switch
    {
        CollectionImportOmissionKind.Scripts =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_Scripts_One" : "CollectionImportDialog_LeftOut_Scripts_Many", omission.Count],
        CollectionImportOmissionKind.Authentications =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_Authentications_One" : "CollectionImportDialog_LeftOut_Authentications_Many", omission.Count],
        CollectionImportOmissionKind.ProtocolProfileBehaviors =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_Settings_One" : "CollectionImportDialog_LeftOut_Settings_Many", omission.Count],
        CollectionImportOmissionKind.Examples =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_Examples_One" : "CollectionImportDialog_LeftOut_Examples_Many", omission.Count],
        CollectionImportOmissionKind.UnconvertedReferences =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_References_One" : "CollectionImportDialog_LeftOut_References_Many", omission.Count],
        CollectionImportOmissionKind.CookieJars =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_CookieJars_One" : "CollectionImportDialog_LeftOut_CookieJars_Many", omission.Count],
        CollectionImportOmissionKind.ApiSpecs =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_ApiSpecs_One" : "CollectionImportDialog_LeftOut_ApiSpecs_Many", omission.Count],
        CollectionImportOmissionKind.UnitTests =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_UnitTests_One" : "CollectionImportDialog_LeftOut_UnitTests_Many", omission.Count],
        CollectionImportOmissionKind.ProtoFiles =>
            Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_ProtoFiles_One" : "CollectionImportDialog_LeftOut_ProtoFiles_Many", omission.Count],
        _ => Text[omission.Count == 1 ? "CollectionImportDialog_LeftOut_WithoutAddress_One" : "CollectionImportDialog_LeftOut_WithoutAddress_Many", omission.Count]
    };

    /// <summary>
    /// A missing status code shows as 0 and a missing reason phrase as empty. TrimEnd removes
    /// whatever trailing whitespace is then left at the end of the Status text. Missing limits also
    /// show as 0.
    /// </summary>
    private string Why(ReferencedDocumentRefusal refusal) => refusal.Reason switch
    {
        ReferencedDocumentRefusalReason.NotFound => Text["CollectionImportDialog_Refused_NotFound"].Value,
        ReferencedDocumentRefusalReason.Denied => Text["CollectionImportDialog_Refused_Denied"].Value,
        ReferencedDocumentRefusalReason.OutsideTheFolder => Text["CollectionImportDialog_Refused_OutsideTheFolder"].Value,
        ReferencedDocumentRefusalReason.Status =>
            Text["CollectionImportDialog_Refused_Status", refusal.StatusCode ?? 0, refusal.ReasonPhrase ?? string.Empty].Value.TrimEnd(),
        ReferencedDocumentRefusalReason.Failed =>
            Text["CollectionImportDialog_Refused_Failed", FailureOf(refusal.Failure)].Value,
        ReferencedDocumentRefusalReason.TooLarge =>
            Text["CollectionImportDialog_Refused_TooLarge", refusal.Limit ?? 0].Value,
        ReferencedDocumentRefusalReason.TooMany =>
            Text["CollectionImportDialog_Refused_TooMany", refusal.Limit ?? 0].Value,
        ReferencedDocumentRefusalReason.NotADocument => Text["CollectionImportDialog_Refused_NotADocument"].Value,
        ReferencedDocumentRefusalReason.NotInTheDocument => Text["CollectionImportDialog_Refused_NotInTheDocument"].Value,
        _ => Text["CollectionImportDialog_Refused_NotAllowed"].Value
    };

    /// <summary>
    /// TimedOut and Cancelled share one text. Any other or unknown reason shows the failure's
    /// Message, then its Detail, then a generic text. A null failure lands there too and gets the
    /// generic text.
    /// </summary>
    private string FailureOf(SylaZa.Contracts.Sending.FailedAnswer? failure) => failure?.Reason switch
    {
        SylaZa.Contracts.Sending.SendFailureReason.HostNotFound =>
            Text["CollectionImportDialog_Refused_Failed_HostNotFound", failure.Host ?? string.Empty].Value,
        SylaZa.Contracts.Sending.SendFailureReason.ConnectionRefused =>
            Text["CollectionImportDialog_Refused_Failed_ConnectionRefused", failure.Host ?? string.Empty, failure.Port ?? 0].Value,
        SylaZa.Contracts.Sending.SendFailureReason.TimedOut or SylaZa.Contracts.Sending.SendFailureReason.Cancelled =>
            Text["CollectionImportDialog_Refused_Failed_TimedOut"].Value,
        SylaZa.Contracts.Sending.SendFailureReason.Certificate =>
            Text["CollectionImportDialog_Refused_Failed_Certificate", failure.Host ?? string.Empty].Value,
        _ => failure?.Message ?? failure?.Detail ?? Text["CollectionImportDialog_Refused_Failed_Other"].Value
    };

    /// <summary>
    /// Below 1024 the size is shown in bytes; below 1,048,576 in kilobytes; above that in
    /// megabytes. For example, 1536 is formatted as 1.5 kilobytes and 3,145,728 as 3 megabytes,
    /// with rounding left to the resource's format.
    /// </summary>
    private string Size(long bytes) => bytes < 1024
        ? Text["CollectionImportDialog_Size_Bytes", bytes]
        : bytes < 1024 * 1024
            ? Text["CollectionImportDialog_Size_Kilobytes", bytes / 1024.0]
            : Text["CollectionImportDialog_Size_Megabytes", bytes / (1024.0 * 1024)];

    /// <summary>
    /// Re-reads the file from disc, with or without fetching its network references, and lays out
    /// again on the result.
    /// </summary>
    private async Task FetchTheNetworkAsync(bool fetched)
    {
        // A read that did not come from a file cannot be re-read. A re-read already running is not
        // started twice.
        if (Read.File is not { } file || _rereading)
        {
            return;
        }
        // The checkbox is set before the re-read so it shows the new choice while the file is
        // read.
        _network = fetched;
        _rereading = true;
        _notReadAgain = false;
        try
        {
            // The fetched flag decides whether the re-read fetches the network addresses or leaves
            // them out.
            CollectionFileReading reading = await Dispatcher.QueryAsync(new ReadCollectionFile(file, fetched));
            if (reading.Collection is { } again)
            {
                // The recorded changes and options are kept and replayed against the new read.
                _reread = again;
                await AskAsync();
            }
            else
            {
                // No collection came back: the checkbox goes back to the state it had before, and
                // the error hint is shown.
                _network = !fetched;
                _notReadAgain = true;
            }
        }
        finally
        {
            // Cleared even if the query throws, so import and the checkbox are not left blocked.
            _rereading = false;
        }
    }

    // A keystroke draws the dialog again only when it clears a refusal.
    private void Typed(string name)
    {
        // With a refusal on show, this keystroke must render so the error disappears. Without one,
        // the render is skipped.
        _quiet = _nameRefusal is null;
        Named(name);
    }

    /// <summary>
    /// Any new name drops the earlier refusal; the name is checked again only on import.
    /// </summary>
    private void Named(string name)
    {
        _name = name;
        _nameRefusal = null;
    }

    /// <summary>
    /// After a workspace is chosen, the name follows the new workspace's suggestion, unless the
    /// user had typed a name of their own.
    /// </summary>
    private async Task ChoseAsync(string value)
    {
        // The name suggested by the current layout, which the user may still be showing unchanged.
        string? before = Shown?.Collection.Name.Trim() ?? string.Empty;
        _workspace = value;
        _workspaceMissing = false;
        await AskAsync();
        ImportedCollection? shown = Shown;
        // For example, the suggestion was "Alpha" and the field still says "Alpha" or is blank: it
        // becomes the new workspace's name. A typed "Mine" is kept.
        if (shown is not null &&
            (_name.Trim().Length == 0 || string.Equals(_name.Trim(), before, StringComparison.Ordinal)))
        {
            Named(shown.Collection.Name.Trim());
        }
    }

    /// <summary>
    /// Waits for the latest layout, then imports it under the typed name. Nothing happens while an
    /// import or a re-read is already running.
    /// </summary>
    private async Task ImportAsync()
    {
        if (_importing || _rereading)
        {
            return;
        }
        _importing = true;
        try
        {
            // Imports what the latest answers lay out, not a layout that a query still in flight
            // is about to replace.
            await LaidOutAsync();
            // Nothing to bring in: the import stops without a message; the button is disabled in
            // this state anyway.
            if (NothingChosen)
            {
                return;
            }
            // No Shown collection means no workspace was chosen. The dropdown shows its refusal
            // and takes focus after the next render.
            if (Shown is not { } layout)
            {
                _workspaceMissing = true;
                _focusWorkspace = true;
                return;
            }
            // Earlier refusals are cleared so only this import's answer is shown.
            _nameRefusal = null;
            _notSaved = false;
            // The name is sent as typed; checking it for empty or too long is left to the
            // application.
            CollectionImportAnswer answer = await Dispatcher.SendAsync(new ImportCollection(layout, _name));
            // On success the id goes to the parent; the dialog does not close itself.
            if (answer.CreatedId is { } created)
            {
                await OnImported.InvokeAsync(created);
            }
            else
            {
                // NotSaved is shown as a hint under the form; any other refusal is shown against
                // the name field.
                _nameRefusal = answer.Refusal is CollectionImportRefusal.NotSaved ? null : answer.Refusal;
                _notSaved = answer.Refusal is CollectionImportRefusal.NotSaved;
            }
        }
        finally
        {
            _importing = false;
        }
    }

    // Not while the copy is being made.
    private Task CancelAsync() => _importing ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>
    /// Nothing is drawn until the first layout is in. The layout is read once here, so the content
    /// fragment uses the same snapshot for its counts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        CollectionImportLayout? laidOut = _layout;
        if (laidOut is null)
        {
            return;
        }
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["CollectionImportDialog_Title"].Value);
        // A format with no help topic gets an empty callback, so the dialog gets no working help
        // action.
        builder.AddComponentParameter(2, "OnHelp", EventCallback.Factory.Create(this,
            TopicOfTheFormat is string topic ? Topics.HelpFor(topic) : default(EventCallback)));
        builder.AddComponentParameter(3, "Busy", _importing);
        builder.AddComponentParameter(4, "OnSubmit", EventCallback.Factory.Create(this, ImportAsync));
        builder.AddComponentParameter(5, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
        // The content is drawn later by the Dialog, with the layout captured here.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => BuildContent(content, laidOut)));
        builder.AddAttribute(7, "Buttons", (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the fields, the host tree for calls, the summary and the reported lists, and the error
    /// hints, all inside one scoped div.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder, CollectionImportLayout laidOut)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "collection-import");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<FieldGroup>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildFields);
        builder.CloseComponent();

        // The options and host tree are drawn only when the read holds calls.
        if (Read.Calls.Count > 0)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "collection-import-capture");
            builder.AddAttribute(12, CssScope);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "collection-import-choices");
            builder.AddAttribute(15, CssScope);
            builder.OpenComponent<Checkbox>(16);
            builder.AddComponentParameter(17, "data-choice", "keep-responses");
            builder.AddComponentParameter(18, "Label", Text["CollectionImportDialog_KeepResponses"].Value);
            builder.AddComponentParameter(19, "Checked", _withResponses);
            builder.AddComponentParameter(20, "CheckedChanged", EventCallback.Factory.Create<bool>(this, KeepResponsesAsync));
            // The options cannot be changed while the copy is being made.
            builder.AddComponentParameter(21, "Disabled", _importing);
            builder.CloseComponent();
            builder.AddMarkupContent(22, " ");
            builder.OpenComponent<Checkbox>(23);
            builder.AddComponentParameter(24, "data-choice", "ignore-static");
            builder.AddComponentParameter(25, "Label", Text["CollectionImportDialog_IgnoreStatic"].Value);
            builder.AddComponentParameter(26, "Checked", _ignoreStatic);
            builder.AddComponentParameter(27, "CheckedChanged", EventCallback.Factory.Create<bool>(this, IgnoreStaticAsync));
            builder.AddComponentParameter(28, "Disabled", _importing);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(29, " ");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "collection-import-label");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, Text["CollectionImportDialog_Hosts"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(34, " ");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "collection-import-hosts");
            builder.AddAttribute(37, "data-field", "hosts");
            builder.AddAttribute(38, CssScope);
            builder.OpenComponent<Tree>(39);
            // The rows come whole from the latest layout, and each check or expansion goes back as
            // a new query.
            builder.AddComponentParameter(40, "Rows", Rows);
            builder.AddComponentParameter(41, "Label", Text["CollectionImportDialog_Hosts_Name"].Value);
            builder.AddComponentParameter(42, "CheckedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, CheckAsync));
            builder.AddComponentParameter(43, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, ExpandAsync));
            builder.AddComponentParameter(44, "Selected", _selectedCall);
            // Selecting a row only records it; it does not ask for a new layout.
            builder.AddComponentParameter(45, "SelectedChanged", EventCallback.Factory.Create<string>(this, (string selected) =>
            {
                _selectedCall = selected;
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // The warning follows the layout, so it updates as hosts are checked or unchecked.
            if (CarriesCredentials)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "data-state", "credentials");
                builder.AddAttribute(48, CssScope);
                builder.OpenComponent<Banner>(49);
                builder.AddComponentParameter(50, "Kind", BannerKind.Warning);
                builder.AddComponentParameter(51, "Inline", true);
                builder.AddComponentParameter(52, "Text", Text["CollectionImportDialog_Credentials"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The summary and lists need a laid-out collection; with no workspace chosen, only the
        // fields, the tree and the hints are drawn.
        ImportedCollection? shown = Shown;
        if (shown is not null)
        {
            builder.OpenElement(60, "dl");
            builder.AddAttribute(61, "class", "collection-import-summary");
            builder.AddAttribute(62, CssScope);
            // Each row gets its own sequence number and is drawn in its own region. The data-value
            // attribute carries the raw value beside the formatted text.
            AddSummaryRow(builder, 63, "format", Read.Format, Text["CollectionImportDialog_Format"].Value, FormatName);
            builder.AddMarkupContent(64, " ");
            // Folders, requests and variables are taken from the layout's counts; environments are
            // counted from the shown collection.
            AddSummaryRow(builder, 65, "folders", laidOut.Folders, Text["CollectionImportDialog_Folders"].Value,
                laidOut.Folders.ToString("N0", CultureInfo.CurrentCulture));
            builder.AddMarkupContent(66, " ");
            AddSummaryRow(builder, 67, "requests", laidOut.Requests, RequestsLabel,
                laidOut.Requests.ToString("N0", CultureInfo.CurrentCulture));
            builder.AddMarkupContent(68, " ");
            AddSummaryRow(builder, 69, "variables", laidOut.Variables, Text["CollectionImportDialog_Variables"].Value,
                laidOut.Variables.ToString("N0", CultureInfo.CurrentCulture));
            builder.AddMarkupContent(70, " ");
            AddSummaryRow(builder, 71, "environments", shown.Environments.Count, Text["CollectionImportDialog_Environments"].Value,
                shown.Environments.Count.ToString("N0", CultureInfo.CurrentCulture));
            builder.CloseElement();

            // Shown only when the read came from a file with network references;
            // OnInitializedAsync leaves the count at 0 otherwise.
            if (_networkAddresses > 0)
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "collection-import-network");
                builder.AddAttribute(82, "data-state", "network");
                builder.AddAttribute(83, "data-count", _networkAddresses);
                builder.AddAttribute(84, CssScope);
                builder.OpenComponent<Checkbox>(85);
                builder.AddComponentParameter(86, "data-choice", "network");
                builder.AddComponentParameter(87, "Label", NetworkLabel);
                builder.AddComponentParameter(88, "Checked", _network);
                builder.AddComponentParameter(89, "CheckedChanged", EventCallback.Factory.Create<bool>(this, FetchTheNetworkAsync));
                // Disabled during a re-read, so the checkbox cannot be toggled again before the
                // first re-read answers.
                builder.AddComponentParameter(90, "Disabled", _importing || _rereading);
                builder.CloseComponent();
                builder.CloseElement();
            }
            // Each list has a fixed sequence number, an id of its own and a paging key of its own,
            // and is drawn only when it has lines.
            if (shown.LeftOut.Count > 0)
            {
                AddList(builder, 100, "left-out", _leftOutId, Text["CollectionImportDialog_LeftOut"].Value, shown.LeftOut, OmissionLine);
            }
            if (shown.UnresolvedReferences.Count > 0)
            {
                AddList(builder, 101, "unresolved", _unresolvedId, Text["CollectionImportDialog_Unresolved"].Value, shown.UnresolvedReferences, PlainLine);
            }
            if (shown.FetchedDocuments.Count > 0)
            {
                AddList(builder, 102, "fetched", _fetchedId, Text["CollectionImportDialog_Fetched"].Value, shown.FetchedDocuments, FetchedLine);
            }
            if (shown.RefusedDocuments.Count > 0)
            {
                AddList(builder, 103, "refused", _refusedId, Text["CollectionImportDialog_Refused"].Value, shown.RefusedDocuments, RefusedLine);
            }
            if (shown.SkippedOperations.Count > 0)
            {
                AddList(builder, 104, "skipped", _skippedId, Text["CollectionImportDialog_Skipped"].Value, shown.SkippedOperations, PlainLine);
            }
            if (shown.UntranslatedTags.Count > 0)
            {
                AddList(builder, 105, "untranslated", _untranslatedId, Text["CollectionImportDialog_Untranslated"].Value, shown.UntranslatedTags, UntranslatedLine);
            }
        }

        // These hints are shown whether or not there is a summary, so a failed re-read or save is
        // always visible.
        if (_notReadAgain)
        {
            builder.OpenComponent<Hint>(110);
            builder.AddComponentParameter(111, "Text", Text["CollectionImportDialog_NotReadAgain"].Value);
            builder.AddComponentParameter(112, "Status", HintStatus.Error);
            builder.AddComponentParameter(113, "data-state", "not-read-again");
            builder.CloseComponent();
        }
        if (_notSaved)
        {
            builder.OpenComponent<Hint>(114);
            builder.AddComponentParameter(115, "Text", Text["CollectionImportDialog_NotSaved"].Value);
            builder.AddComponentParameter(116, "Status", HintStatus.Error);
            builder.AddComponentParameter(117, "data-state", "not-saved");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the workspace chooser, when there is one, and the name field.
    /// </summary>
    private void BuildFields(RenderTreeBuilder builder)
    {
        // The dropdown appears only for a file holding more than one workspace.
        if (Read.Workspaces.Count > 1)
        {
            builder.OpenComponent<LabelledInput>(0);
            builder.AddComponentParameter(1, "Label", Text["CollectionImportDialog_Workspace"].Value);
            builder.AddComponentParameter(2, "For", _workspaceId);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(input =>
            {
                input.OpenComponent<Dropdown>(4);
                // The attribute carries the resource key of the refusal, or nothing when there is
                // none.
                input.AddComponentParameter(5, "data-refusal", WorkspaceRefusal);
                input.AddComponentParameter(6, "Id", _workspaceId);
                input.AddComponentParameter(7, "Label", Text["CollectionImportDialog_Workspace_Name"].Value);
                input.AddComponentParameter(8, "Options", WorkspaceOptions);
                input.AddComponentParameter(9, "Value", _workspace);
                input.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, ChoseAsync));
                input.AddComponentParameter(11, "Disabled", _importing);
                input.AddComponentParameter(12, "Error", WorkspaceError);
                // Keeps the dropdown instance so that OnAfterRenderAsync can focus it.
                input.AddComponentReferenceCapture(13, box => _workspaceBox = (Dropdown)box);
                input.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.OpenComponent<LabelledInput>(20);
        builder.AddComponentParameter(21, "Label", Text["CollectionImportDialog_Name"].Value);
        builder.AddComponentParameter(22, "For", _nameId);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(input =>
        {
            input.OpenComponent<TextField>(24);
            input.AddComponentParameter(25, "data-refusal", NameRefusal);
            input.AddComponentParameter(26, "Id", _nameId);
            input.AddComponentParameter(27, "Label", Text["CollectionImportDialog_Name"].Value);
            input.AddComponentParameter(28, "Value", _name);
            // Typed rather than Named, so a keystroke that clears nothing skips the render.
            input.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
            // The name becomes read-only during the import, so the name sent and the name shown
            // stay the same.
            input.AddComponentParameter(30, "ReadOnly", _importing);
            input.AddComponentParameter(31, "Error", NameError);
            input.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Cancel and Import. Import is enabled while importing, but ImportAsync returns at once if an
    /// import is already running.
    /// </summary>
    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "cancel");
        builder.AddComponentParameter(2, "Label", Text["CollectionImportDialog_Cancel"].Value);
        builder.AddComponentParameter(3, "Disabled", _importing);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(5, " ");
        builder.OpenComponent<Button>(6);
        builder.AddComponentParameter(7, "data-action", "import");
        builder.AddComponentParameter(8, "Label", Text["CollectionImportDialog_Import"].Value);
        builder.AddComponentParameter(9, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(10, "Busy", _importing);
        // Disabled when the layout has nothing to bring in, or while the file is being re-read.
        builder.AddComponentParameter(11, "Disabled", NothingChosen || _rereading);
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, ImportAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws one term and definition pair. The region gives it sequence numbers of its own starting
    /// at 0, so rows drawn with the same inner numbers do not clash.
    /// </summary>
    private static void AddSummaryRow(RenderTreeBuilder builder, int sequence, string field, object value, string term, string definition)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "collection-import-row");
        builder.AddAttribute(2, "data-field", field);
        // The raw value, such as the format enum or an unformatted count, for whatever reads the
        // markup.
        builder.AddAttribute(3, "data-value", value);
        builder.AddAttribute(4, CssScope);
        builder.OpenElement(5, "dt");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, term);
        builder.CloseElement();
        builder.AddMarkupContent(8, " ");
        builder.OpenElement(9, "dd");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, definition);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// A list the layout reports, a page at a time, with a Show more while
    /// lines are left.
    private void AddList<TLine>(RenderTreeBuilder builder, int sequence, string list, string labelId, string label,
        IReadOnlyList<TLine> lines, Action<RenderTreeBuilder, TLine> line)
    {
        // Counts are worked out before drawing. With 120 lines and no Show more yet, 50 are drawn
        // and the button offers 70 more.
        int drawn = Drawn(list, lines);
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // Every reported list shares this class and tells itself apart by data-state.
        builder.AddAttribute(1, "class", "collection-import-left-out");
        builder.AddAttribute(2, "data-state", list);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "collection-import-label");
        builder.AddAttribute(6, "id", labelId);
        builder.AddAttribute(7, CssScope);
        builder.AddContent(8, label);
        builder.CloseElement();
        builder.AddMarkupContent(9, " ");
        builder.OpenElement(10, "ul");
        // The list is tied to its label by the id made for this instance.
        builder.AddAttribute(11, "aria-labelledby", labelId);
        builder.AddAttribute(12, CssScope);
        for (int index = 0; index < drawn; index++)
        {
            // The line callback draws one item; each kind of line uses its own fixed sequence
            // numbers.
            line(builder, lines[index]);
        }
        builder.CloseElement();
        // The button shows only while lines are hidden, and disappears once a press reaches the
        // end of the list.
        if (drawn < lines.Count)
        {
            builder.OpenComponent<Button>(13);
            builder.AddComponentParameter(14, "data-action", "more");
            builder.AddComponentParameter(15, "data-list", list);
            builder.AddComponentParameter(16, "Variant", ButtonVariant.Ghost);
            builder.AddComponentParameter(17, "Label", MoreLabel(lines.Count - drawn));
            // The lambda captures this list's key, so each button pages only its own list.
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () => ShowMore(list)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one omission, with its kind and count as attributes and the singular or plural text.
    /// </summary>
    private void OmissionLine(RenderTreeBuilder builder, CollectionImportOmission omission)
    {
        builder.OpenElement(20, "li");
        builder.AddAttribute(21, "data-kind", omission.Kind);
        builder.AddAttribute(22, "data-count", omission.Count);
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, Omitted(omission));
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a line that is already text, for unresolved references and skipped operations.
    /// </summary>
    private static void PlainLine(RenderTreeBuilder builder, string text)
    {
        builder.OpenElement(30, "li");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the address with a readable size, and keeps the exact byte count in data-bytes.
    /// </summary>
    private void FetchedLine(RenderTreeBuilder builder, ReferencedDocument document)
    {
        builder.OpenElement(40, "li");
        builder.AddAttribute(41, "data-address", document.Address);
        builder.AddAttribute(42, "data-bytes", document.Bytes);
        builder.AddAttribute(43, CssScope);
        builder.AddContent(44, Text["CollectionImportDialog_Fetched_Line", document.Address, Size(document.Bytes)].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// The reason enum goes into data-reason and the readable reason from Why into the text.
    /// </summary>
    private void RefusedLine(RenderTreeBuilder builder, ReferencedDocumentRefusal refusal)
    {
        builder.OpenElement(50, "li");
        builder.AddAttribute(51, "data-address", refusal.Address);
        builder.AddAttribute(52, "data-reason", refusal.Reason);
        builder.AddAttribute(53, CssScope);
        builder.AddContent(54, Text["CollectionImportDialog_Refused_Line", refusal.Address, Why(refusal)].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Names both the holder and the tag that could not be translated, as text and as attributes.
    /// </summary>
    private void UntranslatedLine(RenderTreeBuilder builder, UntranslatedTemplateTag tag)
    {
        builder.OpenElement(60, "li");
        builder.AddAttribute(61, "data-holder", tag.Holder);
        builder.AddAttribute(62, "data-tag", tag.Tag);
        builder.AddAttribute(63, CssScope);
        builder.AddContent(64, Text["CollectionImportDialog_Untranslated_Tag", tag.Holder, tag.Tag].Value);
        builder.CloseElement();
    }
}
