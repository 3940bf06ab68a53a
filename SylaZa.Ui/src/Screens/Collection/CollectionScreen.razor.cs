/*
 * Handles the tree clipboard (duplicate, cut, copy, paste) from both the popup menu and the
 * keyboard, copies a request as a curl command or an address, and opens the cookie and curl-import
 * dialogs of a routed collection screen. Menu keys and key presses become clipboard calls or
 * dispatcher commands. Each tree-changing answer then goes through ChangedAsync, which reports
 * refusals, applies the answer or rereads the tree, expands the path to any created item and
 * redraws. Dialog state lives in nullable fields that the internal read-only properties expose.
 * The paired Close, Stop and Keep methods clear that state again.
 */
using System.Collections.Immutable;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Cookies;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Sessions;
using SylaZa.Contracts.Transfer;
using SylaZa.Application.Cookies;
using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Screens.Collection;

[Route("/collections/{Id:guid}")]
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Menu line keys; a chosen line's key comes back to ChooseClipboardLineAsync and is matched
    /// against these constants there.
    /// </summary>
    private const string DuplicateLine = "duplicate";
    private const string CutLine = "cut";
    private const string CopyLine = "copy";
    private const string PasteLine = "paste";
    private const string CookiesLine = "cookies";
    /// <summary>
    /// Non-null while the cookies dialog is open: ManageCookiesAsync sets it and CloseTheCookies
    /// clears it.
    /// </summary>
    private CollectionCookies? _cookies;
    private const string NewCurlLine = "new-curl";
    /// <summary>
    /// Non-null while a curl import is asked for; it carries the folder that the created request
    /// goes into.
    /// </summary>
    private CurlImporting? _importingCurl;
    /// <summary>
    /// Set by Entered and cleared by Left, but only when the same instance leaves.
    /// </summary>
    private CollectionDialogs? _dialogs;
    private const string NewWindowShortcut = "new-window";
    private RenderFragment<EditorPanel<OpenRequest>>? _panel;
    private SpacedSave? _addresses;
    private bool _replacing;
    private OpenRequest? _closing;
    private Leaving? _leaving;
    private TaskCompletionSource<bool>? _closeAnswer;
    private IDisposable? _closeGuard;
    private CollectionEnvironments? _environments;
    private IReadOnlyList<EnvironmentDraft>? _managing;
    private GlobalVariablesDraft? _managingGlobals;
    private bool _environmentsModified;
    private TaskCompletionSource<bool>? _discardingTheEnvironments;
    private bool _exportingTheCollection;
    private const string FavoriteLine = "favorite";
    private const string UnfavoriteLine = "unfavorite";
    private (Jalronor.Sdk.Ui.Components.Trees.TreeItem, IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>, IReadOnlySet<string>, IReadOnlySet<string>, IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>, IReadOnlySet<string>)? _withTheFavorites;
    internal const string ClearHistoryTitleKey = "Collection_History_ClearTitle";
    private int _historyVersion;
    private bool _clearingHistory;
    private const string RequestLabelLine = "show-requests-by";
    private const string ByPathLine = "show-requests-by-path";
    private const string ByNameLine = "show-requests-by-name";
    private RequestLabel _requestLabel;
    private const string TheWindowScript = "./_content/SylaZa.Ui/Screens/Collection/CollectionScreen.razor.js";
    internal const string SizeVariable = "--tool-window-size";
    private WindowArrangement? _arrangementDrawn;
    private MainWindowFrame? _frame;
    private IJSObjectReference? _windowScript;
    private DotNetObjectReference<CollectionScreen>? _self;
    private string? _splitOf;
    private TextMarks? _noMarks;
    private Naming? _naming;
    private bool _namingNow;
    private Said? _namingRefusal;
    private const string NewLine = "new";
    private const string NewRequestLine = "new-request";
    private const string NewFolderLine = "new-folder";
    private const string OpenLine = "open";
    private const string SettingsLine = "settings";
    private const string RenameLine = "rename";
    private const string RemoveLine = "remove";
    private CancellationTokenSource? _opening;
    private string? _version;
    private Guid? _treeOf;
    private bool _newOpen;
    private Jalronor.Sdk.Ui.Components.Trees.TreeMenuRequest? _menu;
    private TreePlace? _renaming;
    private bool _renamingNow;
    private Said? _renameRefusal;
    private TreePlace? _removing;
    private bool _focusTheTree;
    private Guid? _drawnOpen;
    private Guid? _framed;
    private const string RunLine = "run";
    private ITimer? _runDrawLater;
    private long? _runDrawnAt;
    private RunAsked? _runAsked;
    private RunUnsaved? _runUnsaved;
    private CollectionRun? _run;
    private CancellationTokenSource? _runStop;
    private IDisposable? _runGuard;
    private TaskCompletionSource<bool>? _quittingDuringRun;
    private string? _runClosesTheWindowOf;
    private const string ScheduleLine = "schedule";
    private const string RunTab = "run";
    private const string ScheduledTab = "scheduled";
    private ScheduleAsked? _scheduling;
    private int _unseen;
    private ScheduledReport? _reportAsked;
    private IDisposable? _reportLinks;
    private CancellationTokenSource? _schedulesFollowed;
    private Guid? _schedulesOf;
    private SpacedSave? _sessionSave;
    private RenromexSession? _kept;
    private string? _sessionScope;
    private bool _sessionChanged;
    private bool _restoring;
    private int _notReopened;
    private const string SpecificationLine = "specification";
    private SpecificationSourceSummary? _specification;
    private Syncing? _syncing;
    private bool _firstOpeningEnded;
    private bool _arranged;
    private bool _rowsOnThePage;
    private CollectionSummary? _breadcrumbOfOpen;
    private Guid? _breadcrumbOfTab;
    private IReadOnlyDictionary<Guid, TreePlace>? _breadcrumbOfTree;
    private string? _switchingTo;
    private string? _creatingFrom;
    private bool _creatingNow;
    private CollectionRefusal? _createRefusal;
    private ChoosingWhere? _choosingWhere;
    private IReadOnlyList<CollectionSummary>? _switchableOf;
    private IReadOnlyList<EnvironmentDraft>? _environmentChoicesOf;
    private const string NoMatchKey = "no-match";
    private TreeSearch? _found;
    private RequestLabel _foundBy;
    private ITimer? _searchPause;
    private CancellationTokenSource? _searching;
    private (int, string)? _followed;
    private (IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>, IReadOnlySet<string>)? _rowsOf;
    private (TreeSearch, IReadOnlyList<Guid>, IReadOnlyList<Jalronor.Sdk.Ui.Components.Trees.TreeItem>)? _foundOf;
    private CollectionTreePanel? _treePanel;

    [Inject]
    private TreeClipboard Clipboard { get; set; } = default!;

    /// <summary>
    /// Rebuilt on every read, so the labels come from the current localized text; only Copy carries
    /// an icon.
    /// </summary>
    private IReadOnlyList<PopupCell> ClipboardLines => [
        new PopupLine {
            Key = DuplicateLine,
            Label = Text["Collection_Duplicate"].Value,
            Shortcut = Duplicates
        },
        new PopupLine {
            Key = CutLine,
            Label = Text["Collection_Cut"].Value,
            Shortcut = Cuts
        },
        new PopupLine {
            Key = CopyLine,
            Label = Text["Collection_Copy"].Value,
            Icon = "general/copy",
            Shortcut = Copies
        }];

    /// <summary>
    /// Unavailable holds the localized "nothing to paste" text when the clipboard is empty, and
    /// null otherwise.
    /// </summary>
    private PopupLine PasteMenuLine => new() {
        Key = PasteLine,
        Label = Text["Collection_Paste"].Value,
        Icon = "general/paste",
        Shortcut = Pastes,
        Unavailable = Clipboard.IsEmpty ? Text["Collection_Paste_Nothing"].Value : null
    };

    /// <summary>
    /// Returns true when the key was handled and false otherwise, so a caller can pass the key on.
    /// Duplicate, cut and copy need a target and fall to false without one. Paste goes into the
    /// target only when it is a folder; any other target, or none, pastes with a null folder.
    /// </summary>
    private async Task<bool> ChooseClipboardLineAsync(string key, TreePlace? target) {
        switch (key) {
            case DuplicateLine when target is not null:
                await DuplicateAsync(target);
                return true;
            case CutLine when target is not null:
                // Cut and copy only record the one id in the clipboard for this collection; the
                // tree is laid out again afterwards so its rows follow the new clipboard contents.
                Clipboard.Cut(Id, [target.Id]);
                LayOutTheTree();
                return true;
            case CopyLine when target is not null:
                Clipboard.Copy(Id, [target.Id]);
                LayOutTheTree();
                return true;
            case PasteLine when target is { Kind: TreeItemKind.Folder }:
                await PasteAsync(target.Id);
                return true;
            case PasteLine:
                await PasteAsync(null);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Does nothing while Asking is true. The branches are tried in order and only the first match
    /// runs. Escape with no modifier keys clears the clipboard only when it holds a cut. Paste is
    /// skipped while the selected row belongs to the favorites. The tree is laid out after every
    /// press, even one that matched nothing.
    /// </summary>
    internal async Task PressInTheTreeAsync(KeyboardEventArgs? pressed) {
        if (Asking) { return; }
        // The selected id is resolved to its tree place; it stays null when nothing is selected.
        var selected = _treeState.Selected is { } selectedId ? Find(selectedId) : null;
        if (pressed is { Key: "Escape", CtrlKey: false, MetaKey: false, AltKey: false, ShiftKey: false } && Clipboard.IsCut) {
            Clipboard.Clear();
        } else if (Keys.Presses(pressed, Duplicates) && selected is not null) {
            await DuplicateAsync(selected);
        } else if (Keys.Presses(pressed, Cuts) && selected is not null) {
            Clipboard.Cut(Id, [selected.Id]);
        } else if (Keys.Presses(pressed, Copies) && selected is not null) {
            Clipboard.Copy(Id, [selected.Id]);
        } else if (Keys.Presses(pressed, Pastes)
            && !CollectionTreeNodes.IsInTheFavorites(_treeState.SelectedKey)) {
            await PasteAsync(FolderToPasteInto(selected));
        }
        LayOutTheTree();
    }

    /// <summary>
    /// A folder pastes into itself; an item in folder F pastes into F; a top-level item or no
    /// selection gives null. Example: with request R selected inside folder F, the result is F's
    /// id.
    /// </summary>
    private static Guid? FolderToPasteInto(TreePlace? selected) => selected switch {
        { Kind: TreeItemKind.Folder } inFolder => inFolder.Id,
        { Parent: { } parent } => parent,
        _ => null
    };

    /// <summary>
    /// The localized name patterns travel with the command for naming the copy; the answer is
    /// reported with the duplicate refusal title.
    /// </summary>
    private async Task DuplicateAsync(TreePlace item) {
        var names = new CopyNames {
            First = Text["Collection_CopyName"],
            Numbered = Text["Collection_CopyNameNumbered"]
        };
        var answer = await Dispatcher.SendAsync(new DuplicateTreeItem(Id, item.Id, names));
        await ChangedAsync(answer, Text["Collection_Duplicate_Refused"]);
    }

    /// <summary>
    /// Returns at once when the clipboard is empty or names no source collection. A cut inside this
    /// same collection becomes one MoveTreeItem per item, stopping at the first answer that did not
    /// change anything. Any other case sends one PasteTreeItems carrying the source collection, the
    /// items, the cut flag, this collection and the folder.
    /// </summary>
    private async Task PasteAsync(Guid? folder) {
        if (Clipboard is not { IsEmpty: false, Collection: { } from }) { return; }
        var items = Clipboard.Items;
        var cut = Clipboard.IsCut;
        var answer = TreeChangeAnswer.Done();
        if (cut && from == Id) {
            foreach (var item in items) {
                answer = await Dispatcher.SendAsync(new MoveTreeItem(Id, item, folder, null));
                if (!answer.Changed) { break; }
            }
            // The first clipboard item is reported as the created one, so ChangedAsync follows it
            // in the tree after the moves.
            answer = answer with { CreatedId = items[0] };
        } else {
            answer = await Dispatcher.SendAsync(new PasteTreeItems(from, items, cut, Id, folder));
        }
        _model.Take(answer);
        // Only a cut that changed something empties the clipboard; a copy stays and can be pasted
        // again.
        if (answer.Changed && cut) { Clipboard.Clear(); LayOutTheTree(); }
        // The target folder is expanded so the pasted items show.
        if (answer.Changed && folder is { } pastedInto) { _treeState.ExpandFolder(pastedInto); }
        await ChangedAsync(answer, Text["Collection_Paste_Refused"]);
    }

    /// <summary>
    /// When the answer carries a refusal, shows a warning and stops. A NotFound refusal gets the
    /// "gone" title and a reread of the tree; other refusals use the caller's title. On success,
    /// answer branches are applied in place, and without them the whole tree is reread. Focus then
    /// returns to the tree, it is drawn, and the inherited values are read again.
    /// </summary>
    private async Task ChangedAsync(TreeChangeAnswer answer, string refused) {
        if (answer.Refusal is { } refusal) {
            // Refusals not listed here, NotFound among them, get the "gone" text.
            var said = refusal switch {
                RequestRefusal.TooDeep => new Said("Collection_TooDeep", TreeItemLimits.MaximumDepth),
                RequestRefusal.SecretStoreRefused => new Said("Collection_SecretsNotCopied"),
                RequestRefusal.IntoItself => new Said("Collection_IntoItself"),
                _ => new Said("Collection_Gone_Text")
            };
            Notifications.Show(new NotificationItem {
                Key = string.Empty,
                Message = said.Key,
                Kind = NotificationKind.Warning,
                Title = refusal == RequestRefusal.NotFound
                    ? Text["Collection_Gone_Title"]
                    : refused,
                Text = said.In(Text)
            });
            if (refusal == RequestRefusal.NotFound) { await ReadTheTreeAsync(); }
            return;
        }
        if (answer.Branches is not null) {
            _model.Take(answer);
            LayOutTheTree();
            DrawThePath();
        } else {
            await ReadTheTreeAsync();
        }
        if (answer.CreatedId is { } created
            && PathTo(created) is { Length: >= 1 } path) {
            _treeState.Follow(created, IdsOf(path[..^1]));
        }
        _focusTheTree = true;
        DrawTheTree();
        await ReadTheInheritedAsync();
    }

    /// <summary>
    /// A non-null result opens the cookies dialog.
    /// </summary>
    private async Task ManageCookiesAsync() =>
        _cookies = await Dispatcher.QueryAsync(new GetCookies(Id));

    /// <summary>
    /// Returns the dispatcher's answer to the dialog and leaves _cookies as it is.
    /// </summary>
    internal Task<CookiesChangeAnswer> SaveCookiesAsync(CollectionCookies cookies) =>
        Dispatcher.SendAsync(new SaveCookies(Id, cookies));

    internal void CloseTheCookies() => _cookies = null;

    [Inject]
    private WindowCopying Copying { get; set; } = default!;

    private PopupLine CopyAsMenuLine => new RequestCopyLines(EditorText).MenuLine;

    /// <summary>
    /// Settings tabs get no copy lines.
    /// </summary>
    private IReadOnlyList<PopupCell> TabLinesOf(OpenRequest tab) =>
        !tab.IsSettings ? [CopyAsMenuLine] : [];

    private Task ChooseTabLineAsync((OpenRequest Tab, string Key) chosen) =>
        ChooseCopyLineAsync(chosen.Key, chosen.Tab.Id);

    /// <summary>
    /// Returns false when the key is not a copy line or there is no id, so the key can be handled
    /// elsewhere.
    /// </summary>
    private async Task<bool> ChooseCopyLineAsync(string key, Guid? id) {
        if (RequestCopyLines.Of(key) is not { } copy || id is not { } tabId) { return false; }
        await CopyAsync(tabId, copy);
        return true;
    }

    /// <summary>
    /// An open request tab supplies its current draft, unsaved edits included. Otherwise the saved
    /// request is loaded; if it no longer exists, the user is told and the tree is reread.
    /// </summary>
    internal async Task CopyAsync(Guid id, RequestCopy copy) {
        RequestDraft? draft;
        if (OpenOf(id) is { IsSettings: false } open) {
            draft = open.Draft;
        } else {
            if ((await Dispatcher.QueryAsync(new GetRequest(Id, id))).Request is not { } saved) {
                RequestGone();
                await ReadTheTreeAsync();
                return;
            }
            // The saved request is turned into the same draft shape that an open tab holds.
            draft = OpenRequest.Of(saved, null).Draft;
        }
        await CopyAsync(id, draft, copy);
    }

    /// <summary>What a request that could not be put together says: in words, and by its keys.</summary>
    private (string Text, string? Message) RefusalOf(SendAnswer refused, RequestDraft draft) {
        // The first matching pattern wins. A refusal with InvalidMethod set reports the method
        // even if other fields are also set; with nothing matched, the generic "not assembled"
        // text is used.
        var why = refused switch {
            { InvalidMethod: true } => new Said("Collection_InvalidMethod", draft.Method.Name),
            { InvalidHeaderName: { } header } => new Said("Collection_InvalidHeaderName", header),
            { BodyTooLarge: true } => new Said("Collection_BodyTooLarge", RequestLimits.BodyMaximumMegabytes),
            { InvalidGraphQlVariables: { } at } => new Said("Collection_InvalidGraphQlVariables", at.Line, at.Column),
            { File: { } file } => FileRefusalSaying(file),
            { InvalidBasicUser: true } => new Said("Collection_InvalidBasicUser"),
            { InvalidApiKeyName: true } => new Said("Collection_InvalidApiKeyName"),
            { AwsRefused: { } aws } => AwsRefusalSaying(aws),
            { OAuthRefused: { } oauth } => OAuthRefusalSaying(oauth),
            _ => new Said("Collection_RequestNotAssembled"),
        };
        // Returns the localized sentence along with the message keys behind it.
        return (why.In(Text), Said.KeysOf(why));
    }

    private async Task CopyAsync(Guid id, RequestDraft draft, RequestCopy copy) {
        // The last argument asks for the command without secrets only for the CurlWithoutSecrets
        // choice.
        var answer = await Dispatcher.QueryAsync(new BuildCurlCommand(
            Id, id, draft, copy == RequestCopy.CurlWithoutSecrets));
        var address = copy == RequestCopy.Address;
        // A refusal says why the request could not be put together. Nothing is copied in that case.
        if (answer.Refused is { } refused) {
            var (said, keys) = RefusalOf(refused, draft);
            Notifications.Show(new NotificationItem {
                Key = string.Empty,
                Kind = NotificationKind.Error,
                Title = address ? Text["Collection_AddressNotCopied"] : Text["Collection_CurlNotCopied"],
                Text = said,
                Message = keys
            });
            return;
        }
        // Address and curl text each carry their own flag for holding secrets, together with their
        // own success text.
        var (text, holds, done) = address
            ? (answer.Address, answer.AddressHoldsSecrets, Text["Collection_AddressCopied"].Value)
            : (answer.Text, answer.TextHoldsSecrets, Text["Collection_CurlCopied"].Value);
        // Text that holds secrets goes through CopySecretAsync, and everything else through
        // CopyAsync.
        await (holds
            ? Copying.CopySecretAsync(text, done, CancellationToken.None)
            : Copying.CopyAsync(text, done, CancellationToken.None));
    }

    private PopupLine NewCurlMenuLine => new()
    {
        Key = NewCurlLine,
        Label = Text["Collection_New_Curl"],
        Icon = "toolwindow/terminal"
    };

    /// <summary>
    /// Setting the field opens the curl import; the folder is handed on as the new request's
    /// parent.
    /// </summary>
    private void ImportCurlInto(Guid? folder) => _importingCurl = new CurlImporting { Folder = folder };

    /// <summary>
    /// Read-only views of the screen's dialog and menu state; each dialog shows while its value is
    /// non-null or true.
    /// </summary>
    internal bool NewOpen => _newOpen;
    internal string NewId => _newId;
    internal Jalronor.Sdk.Ui.Components.Trees.TreeMenuRequest? Menu => _menu;
    internal TreePlace? Renaming => _renaming;
    internal bool RenamingNow => _renamingNow;
    internal Said? RenameRefusal => _renameRefusal;
    internal Naming? NameAsked => _naming;
    internal bool NamingNow => _namingNow;
    internal Said? NamingRefusal => _namingRefusal;
    internal string? CreatingFrom => _creatingFrom;
    internal bool CreatingNow => _creatingNow;
    internal CollectionRefusal? CreateRefusal => _createRefusal;
    internal IReadOnlyList<EnvironmentDraft>? Managing => _managing;
    internal GlobalVariablesDraft? ManagingGlobals => _managingGlobals;
    /// <summary>
    /// True while a discard answer is still pending.
    /// </summary>
    internal bool DiscardingTheEnvironments => _discardingTheEnvironments is not null;
    internal CollectionCookies? Cookies => _cookies;
    internal CurlImporting? ImportingCurl => _importingCurl;
    internal Syncing? SyncAsked => _syncing;
    internal bool ExportingTheCollection => _exportingTheCollection;
    internal TreePlace? Removing => _removing;
    internal RunAsked? RunAskedFor => _runAsked;
    internal ScheduleAsked? Scheduling => _scheduling;
    internal RunUnsaved? UnsavedRun => _runUnsaved;
    /// <summary>
    /// True while a quit during a run is waiting for its answer.
    /// </summary>
    internal bool QuittingDuringRun => _quittingDuringRun is not null;
    internal bool ClearingHistory => _clearingHistory;
    internal OpenRequest? Closing => _closing;
    internal ChoosingWhere? WhereAsked => _choosingWhere;
    internal Leaving? Leaving => _leaving;
    internal string? EnvironmentInUse => _environments?.Active?.Name;

    internal void Entered(CollectionDialogs dialogs) => _dialogs = dialogs;

    internal void Left(CollectionDialogs dialogs) {
        // A different CollectionDialogs leaving does not clear the one now registered.
        if (ReferenceEquals(_dialogs, dialogs)) { _dialogs = null; }
    }

    internal void CloseNew() => _newOpen = false;

    internal void CloseMenu() => _menu = null;

    internal void StopSyncing() => _syncing = null;

    internal void StopExporting() => _exportingTheCollection = false;

    private const string ExportLine = "export";

    /// <summary>
    /// Focus goes back to the tree once the import closes.
    /// </summary>
    internal void StopImportingCurl() { _importingCurl = null; _focusTheTree = true; }

    /// <summary>
    /// Closes the import, then treats the new request like one named in the import's folder.
    /// </summary>
    internal Task CurlCreatedAsync(CurlImporting importing, Guid created) {
        _importingCurl = null;
        return CreatedAsync(new Naming { Kind = TreeItemKind.Request, Parent = importing.Folder }, created);
    }

    /// <summary>
    /// Clears the pending removal, which closes its confirmation without removing anything.
    /// </summary>
    internal void KeepTheItem() => _removing = null;
}
