using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SylaZa.Ui.Components.Requests;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// The specification-sync surface: change a collection to match its linked
/// specification — load it again, preview what it holds against what is open,
/// select, apply.
/// </summary>
public sealed partial class SpecificationSyncDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public required Guid CollectionId { get; set; }

    [Parameter] public EventCallback<SpecificationSyncAnswer> OnApplied { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private Jalronor.Sdk.Desktop.Ui.Components.Help.HelpTopics Topics { get; set; } = null!;

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    [Inject] private IStringLocalizer<SpecificationSyncDialog> Text { get; set; } = null!;

    /// <summary>The name a scratch folder is shown under, per this culture.</summary>
    private string RemovedFolderName => Text["SpecificationSyncDialog_RemovedFolder"];

    private SpecificationComparison? _comparison;
    private SpecificationChangesLayout? _layout;
    private string? _selected;
    private bool _authOpen;
    private bool _applying;
    private string? _applyRefusal;

    /// <summary>
    /// The authentications offered for loading a remote specification.
    /// </summary>
    private static readonly IReadOnlySet<AuthType> Offered = new HashSet<AuthType>
    {
        AuthType.Basic, AuthType.Bearer, AuthType.ApiKey, AuthType.OAuth2,
    };

    /// <summary>The credentials a remote is loaded with — typed on demand.</summary>
    private AuthDraft _auth = AuthDraft.None;

    /// <summary>
    /// The first render shows the comparing state until this completes.
    /// </summary>
    protected override Task OnInitializedAsync() => CompareAsync();

    /// <summary>
    /// Compares afresh with the linked specification — the first step and the
    /// retry button.
    /// </summary>
    private async Task CompareAsync()
    {
        // Clearing the comparison first shows the comparing state and makes row questions asked
        // meanwhile do nothing.
        _comparison = null;
        _layout = null;
        _applyRefusal = null;
        var comparison = await Dispatcher.QueryAsync(new CompareWithSpecification(CollectionId, _auth));
        // Questions asked of the previous comparison are dropped before the new one is laid out;
        // LayOutOf reads _changes, so this must come before it.
        _changes = [];
        _layout = comparison.Outcome is SpecificationComparisonOutcome.Changes
            ? await Dispatcher.QueryAsync(LayOutOf(comparison)) : null;
        // The first changed operation is selected so its details show at once; keys take the
        // "operation:" prefix the layout's Changed map uses.
        _selected = comparison.Changed.Count > 0 ? $"operation:{comparison.Changed[0].Key}" : null;
        // Set last, so the table never shows a comparison whose layout is not ready yet.
        _comparison = comparison;
    }

    /// <summary>The query that lays a comparison's rows out under their counts.</summary>
    private LayOutSpecificationChanges LayOutOf(SpecificationComparison comparison) => new(comparison)
    {
        AddedLabel = Text["SpecificationSyncDialog_Added", comparison.Added.Count],
        ChangedLabel = Text["SpecificationSyncDialog_Changed", comparison.Changed.Count],
        RemovedLabel = Text["SpecificationSyncDialog_Removed", comparison.Removed.Count],
        Changes = _changes,
    };

    /// <summary>The row changes asked of the table so far, replayed by each layout.</summary>
    private IReadOnlyList<TransferTreeChange> _changes = [];

    /// <summary>The table's last layout run — where the next backlog chains on.</summary>
    private Task _laying = Task.CompletedTask;

    private Task ExpandAsync(IReadOnlySet<string> expanded) =>
        AskAsync(new(false, Rows.Expanded, expanded));

    /// <summary>
    /// No rows checked yet is taken as an empty set, compared by ordinal key.
    /// </summary>
    private Task CheckAsync(IReadOnlySet<string> checkedNow) =>
        AskAsync(new(true, Rows.Checked ?? new HashSet<string>(StringComparer.Ordinal), checkedNow));

    /// <summary>
    /// Puts a question and remembers the backlog's running, for the finish to
    /// settle after it.
    /// </summary>
    private Task AskAsync(TransferTreeChange change)
    {
        var laying = LayOutAsync(change);
        _laying = laying;
        return laying;
    }

    /// <summary>Waits out the whole backlog of layouts.</summary>
    private async Task LaidOutAsync()
    {
        // Re-reads _laying after each await: a question asked while waiting replaces it, so the
        // loop ends only once no layout run is still going.
        while (!_laying.IsCompleted)
        {
            await _laying;
        }
    }

    /// <summary>
    /// Appends a row's question to the outstanding ones and lays the table out
    /// again. A layout that lands after a newer question, or once its own
    /// comparison has been replaced, takes up nothing.
    /// </summary>
    private async Task LayOutAsync(TransferTreeChange change)
    {
        if (_comparison is not { } comparison)
        {
            return;
        }
        // A new list is built rather than changed in place, so the reference identifies which run
        // asked last, and every layout replays all questions in order.
        _changes = [.. _changes, change];
        var asked = _changes;
        var layout = await Dispatcher.QueryAsync(LayOutOf(comparison));
        // Only the run holding the newest list of questions, for the comparison still shown, may
        // replace the table; an older or stale result would undo later checks or show rows of a
        // replaced comparison.
        if (ReferenceEquals(asked, _changes) && ReferenceEquals(comparison, _comparison))
        {
            _layout = layout;
        }
    }

    /// <summary>
    /// Enter follows the buttons shown: apply on changes, close when up to date, compare again on
    /// any refusal; nothing while comparing.
    /// </summary>
    private Task SubmitAsync() => _comparison?.Outcome switch
    {
        null => Task.CompletedTask,
        SpecificationComparisonOutcome.Changes => ApplyAsync(),
        SpecificationComparisonOutcome.UpToDate => CancelAsync(),
        _ => CompareAsync(),
    };

    private async Task ApplyAsync()
    {
        // Guards against a second apply while one runs, and against applying without what was read
        // from the specification.
        if (_applying || _comparison?.Read is not { } read)
        {
            return;
        }
        _applying = true;
        _applyRefusal = null;
        try
        {
            // Pending layouts finish first, so the apply follows the table's
            // latest selection.
            await LaidOutAsync();
            // With no layout, nothing is chosen and an empty set is sent.
            var chosen = _layout?.Chosen ?? new HashSet<string>(StringComparer.Ordinal);
            var outcome = await Dispatcher.SendAsync(new ApplySpecificationChanges(CollectionId, read, chosen, RemovedFolderName));
            // The dialog reports to the caller only when the changes were kept.
            if (outcome.Kept)
            {
                await OnApplied.InvokeAsync(outcome);
            }
            else
            {
                // The changes were not kept; the dialog stays open so
                // the caller is not shown as having changed when it has not.
                _applyRefusal = outcome.Refusal is SpecificationSyncRefusal.NotSaved
                    ? Text["SpecificationSyncDialog_NotSaved"]
                    : Text["SpecificationSyncDialog_ApplyRefused"];
            }
        }
        finally
        {
            // Cleared in finally so a failed send does not leave the buttons disabled.
            _applying = false;
        }
    }

    private Task CancelAsync() => OnClose.InvokeAsync();

    /// <summary>One detail's own text, per its kind.</summary>
    private string DetailText(SpecificationChangeDetail detail) => detail.Kind switch
    {
        SpecificationChangeKind.Address => Text["SpecificationSyncDialog_Detail_Address", detail.Before ?? string.Empty, detail.After ?? string.Empty],
        SpecificationChangeKind.Method => Text["SpecificationSyncDialog_Detail_Method", detail.Before ?? string.Empty, detail.After ?? string.Empty],
        SpecificationChangeKind.QueryAdded => Text["SpecificationSyncDialog_Detail_QueryAdded", detail.Name ?? string.Empty],
        SpecificationChangeKind.QueryRemoved => Text["SpecificationSyncDialog_Detail_QueryRemoved", detail.Name ?? string.Empty],
        SpecificationChangeKind.HeaderAdded => Text["SpecificationSyncDialog_Detail_HeaderAdded", detail.Name ?? string.Empty],
        SpecificationChangeKind.HeaderRemoved => Text["SpecificationSyncDialog_Detail_HeaderRemoved", detail.Name ?? string.Empty],
        SpecificationChangeKind.PathParameterAdded => Text["SpecificationSyncDialog_Detail_PathAdded", detail.Name ?? string.Empty],
        SpecificationChangeKind.PathParameterRemoved => Text["SpecificationSyncDialog_Detail_PathRemoved", detail.Name ?? string.Empty],
        SpecificationChangeKind.BodySchema => Text["SpecificationSyncDialog_Detail_BodySchema"],
        _ => Text["SpecificationSyncDialog_Detail_Auth", detail.Before ?? string.Empty, detail.After ?? string.Empty],
    };

    private TreeRows Rows => _layout?.Rows ?? TreeRows.Empty;

    private SpecificationChange? SelectedChange =>
        _selected is { } key && _layout?.Changed.GetValueOrDefault(key) is { } change
            ? change : null;

    private string Title => _comparison?.Source is { } source
        ? Text["SpecificationSyncDialog_Title", source.IsAddress ? source.Location : Path.GetFileName(source.Location)]
        : Text["SpecificationSyncDialog_TitleUnknown"];

    private bool IsAddress => _comparison?.Source?.IsAddress ?? false;

    /// <summary>The blank state's reason, stated in this culture.</summary>
    private string Refusal => _comparison switch
    {
        { Outcome: SpecificationComparisonOutcome.NotLinked } => Text["SpecificationSyncDialog_NotLinked"],
        { Outcome: SpecificationComparisonOutcome.NotFound } => Text["SpecificationSyncDialog_NotFound"],
        { Outcome: SpecificationComparisonOutcome.NotASpecification } => Text["SpecificationSyncDialog_NotASpecification"],
        { Source: { } source, Outcome: SpecificationComparisonOutcome.Unreadable } => Text["SpecificationSyncDialog_Unreadable", source.Location],
        { Refusal: { Reason: ImportSourceRefusalReason.Status } refusal } =>
            Text["SpecificationSyncDialog_Status", refusal.StatusCode ?? 0, refusal.ReasonPhrase ?? string.Empty].Value.TrimEnd(),
        { Refusal: { Reason: ImportSourceRefusalReason.TooLarge } refusal } =>
            Text["SpecificationSyncDialog_TooLarge", refusal.LimitMegabytes ?? 0],
        { Refusal: { Reason: ImportSourceRefusalReason.AuthRefused } } =>
            Text["SpecificationSyncDialog_AuthRefused"],
        _ => Text["SpecificationSyncDialog_Failed"],
    };
}
