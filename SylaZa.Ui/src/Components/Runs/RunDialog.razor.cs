using System.Globalization;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>Starts or schedules one run from the checked requests. Inputs are
/// bounded iterations or a data file, a fixed delay and a stop policy.
/// Outputs are one <see cref="RunOptions"/> or <see cref="ScheduleOptions"/>
/// per valid submission. Errors keep the modal open and expose field-specific
/// invalid states.</summary>
public sealed partial class RunDialog : ComponentBase, IDisposable
{
    /// <summary>How long reading the data file must run before the dialog
    /// stages a loader. Ordinary reads finish faster, so most files never see
    /// it and nothing jitters.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>How long a loader stays once it has shown, so a read that lands
    /// at the threshold does not flash by.</summary>
    public static readonly TimeSpan LoaderMinimum = TimeSpan.FromMilliseconds(500);

    /// <summary>One preview row — the row number plus its cells, which may hold
    /// blanks; <see cref="KeyOf"/> keys it by its row number.</summary>
    internal sealed record PreviewRow(int Index, IReadOnlyList<string> Cells);

    private readonly string _requestsLabel = $"run-dialog-requests-{Guid.NewGuid():N}";
    private readonly string _iterationsId = $"run-dialog-iterations-{Guid.NewGuid():N}";
    private readonly string _delayId = $"run-dialog-delay-{Guid.NewGuid():N}";
    private readonly string _dataId = $"run-dialog-data-{Guid.NewGuid():N}";
    private readonly string _environmentId = $"run-dialog-environment-{Guid.NewGuid():N}";
    private readonly string _intervalId = $"run-dialog-interval-{Guid.NewGuid():N}";
    private readonly string _timeId = $"run-dialog-time-{Guid.NewGuid():N}";
    private RunScheduleInterval _interval = RunScheduleInterval.Daily;
    private string _time = new TimeOnly(9, 0).ToString("HH:mm", CultureInfo.InvariantCulture);
    private RunRequestsLayout _requests = RunRequestsLayout.Empty;
    private IReadOnlyList<RunRequestsChange> _changes = [];
    private string _iterations = 1.ToString(CultureInfo.CurrentCulture);
    private Guid? _environment;
    // The edited schedule is seated once; a later initialization must not clobber edits.
    private bool _editedRead;
    private RunRequestsLayout _requestsRead;
    private string _delay = 0.ToString(CultureInfo.CurrentCulture);
    private string _dataError;
    private string _selected;
    private bool _stopOnFirstFailure;
    private string _dataText;
    // The file backing `_preview`, or `null` while none is loaded. The preview
    // is the bound, typed dataset; the file it came from lets remove drop both.
    private string _dataFile;
    // The bounded parse of the loaded data. One instance backs the iteration
    // count field, the preview and the submitted file, so the shown count is
    // exactly the one that runs.
    private IterationDataPreview _preview;
    private TableRows<PreviewRow> _previewRows;
    private CancellationTokenSource _reading;
    [Parameter] public string Environment { get; set; }
    [Parameter, EditorRequired] public string Name { get; set; } = string.Empty;
    [Parameter, EditorRequired] public IReadOnlyList<TreeItem> Items { get; set; } = [];
    [Parameter, EditorRequired] public RunRequestsLayout Requests { get; set; } = RunRequestsLayout.Empty;
    [Parameter] public EventCallback<RunOptions> OnRun { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    /// <summary>Present when the dialog is a SCHEDULE dialog rather than a
    /// one-off run: it carries the schedule being edited, if any, and the
    /// environments a schedule may run in, and drops the environment hint only
    /// a one-off shows. <see langword="null"/> keeps the dialog a one-off run;
    /// the body is the same either way, because scheduling a run and running
    /// one need the same request seating, iterations, delay, data and policy.</summary>
    [Parameter] public RunScheduling Scheduling { get; set; }
    /// <summary>Submitted only from a schedule dialog, so the caller can tell a
    /// one-off run from a schedule without inspecting the payload.</summary>
    [Parameter] public EventCallback<ScheduleOptions> OnSchedule { get; set; }
    [Inject] private IStringLocalizer<RunDialog> Text { get; set; }
    [Inject] private IStringLocalizer<ScheduleIntervalWording> IntervalText { get; set; }
    [Inject] private IStringLocalizer<IterationDataWording> DataText { get; set; }
    [Inject] private IDispatcher Dispatcher { get; set; }
    [Inject] private TimeProvider Clock { get; set; }
    [CascadingParameter] private DesktopHostKind Host { get; set; }

    private string DataUnavailable => Host == DesktopHostKind.Demo ? Text["RunDialog_Data_Unavailable"] : null;

    private string DataError => _dataError;

    private string IterationsHint => _dataFile is null ? null : Text["RunDialog_Iterations_FromData"];

    /// <summary>
    /// While a file is loaded the field shows the accepted row count, or nothing until the preview
    /// is accepted.
    /// </summary>
    private string IterationsShown => _dataFile is null
        ? _iterations
        : _preview is { Refusal: null } accepted ? accepted.Count.ToString(CultureInfo.CurrentCulture) : string.Empty;

    private int? Iterations
    {
        get
        {
            // Typed iterations are accepted only from 1 to 100 in the current culture; a blank or
            // non-numeric entry gives null.
            if (_dataFile is null)
                return int.TryParse(_iterations, NumberStyles.Integer, CultureInfo.CurrentCulture, out var value)
                    && value is >= RunLimits.MinimumIterations and <= RunLimits.MaximumIterations ? value : null;
            // With a data file the row count is the iteration count; a refused, empty or
            // still-loading file yields no count and so blocks submission.
            return _preview is { Refusal: null, Count: > 0 } accepted ? accepted.Count : null;
        }
    }

    /// <summary>
    /// Delay is whole milliseconds from 0 to 10,000 inclusive; anything else gives null and
    /// DelayError.
    /// </summary>
    private int? Delay => int.TryParse(_delay, NumberStyles.Integer, CultureInfo.CurrentCulture, out var value)
        && value is >= 0 and <= RunLimits.MaximumDelayMilliseconds ? value : null;
    /// <summary>
    /// No iterations error is shown while a data file drives the count, since the field is
    /// read-only then and the data error explains any refusal.
    /// </summary>
    private string IterationsError => Iterations is null && _dataFile is null
        ? Text["RunDialog_Iterations_Invalid", RunLimits.MinimumIterations, RunLimits.MaximumIterations].Value
        : null;
    private string DelayError => Delay is null
        ? Text["RunDialog_Delay_Invalid", RunLimits.MaximumDelayMilliseconds.ToString("N0", CultureInfo.CurrentCulture)].Value
        : null;
    private string Title => Scheduling switch
    {
        null => Text["RunDialog_Title", Name],
        { Edited: null } => Text["RunDialog_ScheduleTitle", Name],
        _ => Text["RunDialog_EditScheduleTitle", Name],
    };
    private string SubmitLabel => Scheduling switch
    {
        null => Text["RunDialog_Run"],
        { Edited: null } => Text["RunDialog_Schedule"],
        _ => Text["RunDialog_ScheduleSave"],
    };
    /// <summary>
    /// The daily time is parsed in the invariant culture as 24-hour "HH:mm" or "H:mm", so "9:05"
    /// and "09:05" both give 09:05 whatever the user's locale.
    /// </summary>
    private TimeOnly? DailyAt => TimeOnly.TryParseExact(_time.Trim(), ["HH:mm", "H:mm"],
        CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
    private string TimeError => DailyAt is null ? Text["RunDialog_ScheduleTime_Invalid"].Value : null;
    /// <summary>
    /// Whether the fields make a run: requests checked, iterations and delay in bounds (a refused
    /// or loading data file gives no iterations), and a daily schedule's time read.
    /// </summary>
    private bool CanSubmit => _requests.Checked > 0 && Iterations is not null && Delay is not null
        && (Scheduling is null || _interval != RunScheduleInterval.Daily || DailyAt is not null);
    private IReadOnlyList<DropdownOption> IntervalOptions
    {
        get
        {
            var options = new List<DropdownOption>();
            options.AddRange(Enum.GetValues<RunScheduleInterval>().Select(interval => new DropdownOption
            {
                Value = interval.ToString(), Label = new ScheduleIntervalWording(IntervalText).Of(interval),
            }));
            return options;
        }
    }
    /// <summary>Where a scheduled run runs. "In use" is a marker rather than a
    /// stored environment, so a schedule without one keeps running in the
    /// environment in use.</summary>
    private IReadOnlyList<DropdownOption> EnvironmentOptions(RunScheduling scheduling)
    {
        var options = new List<DropdownOption>
        {
            new() { Value = InUse, Label = Text["RunDialog_ScheduleEnvironment_InUse"] },
        };
        options.AddRange(scheduling.Environments.Select(environment => new DropdownOption
        {
            Value = environment.Id.ToString(), Label = environment.Name,
        }));
        return options;
    }
    private const string InUse = "in-use";

    protected override void OnParametersSet()
    {
        // Only a fresh set of requests resets the seating; a re-render with the
        // same layout keeps what was checked and expanded.
        if (!ReferenceEquals(_requestsRead, Requests))
        {
            _requestsRead = Requests;
            _requests = Requests;
            _changes = [];
        }
    }
    private Task ExpandAsync(IReadOnlySet<string> expanded) =>
        AskAsync(new RunRequestsChange(false, _requests.Rows.Expanded, expanded));
    private Task CheckAsync(IReadOnlySet<string> checkedNow) => AskAsync(new RunRequestsChange(
        true, _requests.Rows.Checked ?? new HashSet<string>(StringComparer.Ordinal), checkedNow));

    private async Task AskAsync(RunRequestsChange change)
    {
        // Every change is replayed against the original Items, so the whole history is sent each
        // time. A reply is applied only if no newer change was queued meanwhile, so out-of-order
        // replies cannot roll the tree back.
        var asked = _changes = [.. _changes, change];
        var layout = await Dispatcher.QueryAsync(new LayOutRunRequests(Items)
        {
            LeftOut = Scheduling?.Edited?.Unchecked ?? new HashSet<Guid>(), Changes = asked,
        });
        // A reply for an older change list is discarded because a newer query is already in
        // flight.
        if (ReferenceEquals(asked, _changes)) _requests = layout;
    }

    protected override async Task OnInitializedAsync()
    {
        // Seeding runs once, so a later initialization cannot replace values the user has already
        // edited.
        if (_editedRead || Scheduling?.Edited is not { } edited) return;
        _editedRead = true;
        // A stored environment that is no longer among the offered ones falls back to the in-use
        // marker rather than seating an unknown id.
        _environment = edited.EnvironmentId is { } environment
            && Scheduling.Environments.Any(each => each.Id == environment) ? environment : null;
        _interval = edited.Interval;
        if (edited.DailyAt is { } at) _time = at.ToString("HH:mm", CultureInfo.InvariantCulture);
        _iterations = edited.Iterations.ToString(CultureInfo.CurrentCulture);
        // The stored delay is cut to whole milliseconds to match the integer field; e.g. 1.5 s is
        // seeded as "1500".
        _delay = ((int)edited.Delay.TotalMilliseconds).ToString(CultureInfo.CurrentCulture);
        _stopOnFirstFailure = edited.StopOnFirstFailure;
        // Opened over the web the file cannot be read back, so it is not loaded.
        if (edited.DataFile is { } path && DataUnavailable is null) await ReadAsync(path);
    }

    public void Dispose() => LetGoOfTheReading();

    private Task SubmitAsync()
    {
        // Guards the button's disabled state against a submit that arrives from the dialog itself
        // while inputs are invalid.
        if (!CanSubmit) return Task.CompletedTask;
        if (Scheduling is not null)
            return OnSchedule.InvokeAsync(new ScheduleOptions
            {
                Run = Options(), EnvironmentId = _environment, Interval = _interval,
                DailyAt = DailyAt.GetValueOrDefault(),
            });
        return OnRun.InvokeAsync(Options());
    }

    private void ChooseEnvironment(string value) =>
        _environment = Guid.TryParse(value, out var environment) ? environment : null;

    private void ChooseInterval(string value)
    {
        // An unparsable value leaves the current interval unchanged.
        if (Enum.TryParse<RunScheduleInterval>(value, out var interval)) _interval = interval;
    }
    private RunOptions Options() => new()
    {
        Unchecked = _requests.LeftOut, Iterations = Iterations!.Value,
        Delay = TimeSpan.FromMilliseconds(Delay!.Value), StopOnFirstFailure = _stopOnFirstFailure,
        Steps = _requests.Checked * Iterations.Value, DataFile = _dataFile,
    };

    private async Task BrowseAsync()
    {
        if (DataUnavailable is not null) return;
        var path = await Dispatcher.QueryAsync(new PickFileToOpen(
        [
            new FileKind(Text["RunDialog_Data_Kind"], [".csv", ".json", ".jsonl"]),
            FileKind.Any,
        ]));
        if (path is not null) await ReadAsync(path);
    }

    private async Task ReadAsync(string path)
    {
        // Clearing the path field is treated as removing the data, which also cancels any read
        // still running.
        if (string.IsNullOrWhiteSpace(path))
        {
            RemoveTheData();
            return;
        }
        var file = path.Trim();
        // The field keeps the text as typed, while the trimmed path is what gets read and compared
        // with later reads.
        _dataText = path;
        _dataFile = file;
        // The old preview is cleared at once so a stale table and count never sit beside a new
        // path.
        Preview(null);
        var reading = new CancellationTokenSource();
        try
        {
            // Cancels whichever read was running and records this one as current before any await,
            // so two overlapping reads never both believe they own _reading.
            LetGoOfTheReading(reading);
            StateHasChanged();
            var started = Clock.GetTimestamp();
            try
            {
                var preview = await Dispatcher.QueryAsync(new PreviewIterationData(file), reading.Token);
                var elapsed = Clock.GetElapsedTime(started);
                // A read that finishes inside the loader window is held until the loader has shown
                // for LoaderMinimum; e.g. a 350 ms read waits another 450 ms so the total reaches
                // 800 ms. Reads under 300 ms or past 800 ms are applied at once.
                if (elapsed >= LoaderDelay && elapsed < LoaderDelay + LoaderMinimum)
                    await Task.Delay(LoaderDelay + LoaderMinimum - elapsed, Clock, reading.Token);
                // Only the newest read may seat its preview: a later path or a removal changes
                // _dataFile or cancels this token, so a stale result is dropped instead of
                // overwriting the current file.
                if (_dataFile == file && !reading.IsCancellationRequested) Preview(preview);
            }
            catch (OperationCanceledException) when (reading.IsCancellationRequested) { }
            finally
            {
                // Clears the slot only if no newer read replaced it; a later read's source must
                // stay reachable so RemoveTheData can cancel it.
                if (ReferenceEquals(_reading, reading)) _reading = null;
            }
        }
        finally { reading?.Dispose(); }
    }
    private void RemoveTheData()
    {
        _dataText = null;
        _dataFile = null;
        Preview(null);
        // A read still running must not repaint a file the user has backed out of.
        LetGoOfTheReading();
    }

    private void LetGoOfTheReading(CancellationTokenSource next = null)
    {
        // Only cancels and forgets the source; disposing it is left to the ReadAsync call that
        // created it, which may still be awaiting on its token.
        _reading?.Cancel();
        _reading = next;
    }

    /// <summary>An error names its cause in the dialog, where it can be read —
    /// no blocking toast for a refusal the user only has to acknowledge. A
    /// parsed file instead exposes its actual columns and cells.</summary>
    private static IReadOnlyList<DataColumn> ColumnsOf(IterationDataPreview preview)
    {
        // A refused or still-loading file gets one blank column so the table keeps its frame while
        // the empty text shows the error.
        if (preview is null || preview.Refusal is not null)
            return [new DataColumn { Label = string.Empty }];
        List<DataColumn> columns = [];
        columns.AddRange(preview.Columns.Select(column => new DataColumn { Label = column }));
        return columns;
    }

    /// <summary>
    /// Null rows mean nothing loaded yet; a refusal gives an empty set so the table shows DataError
    /// as its empty text.
    /// </summary>
    private static TableRows<PreviewRow> RowsOf(IterationDataPreview preview) => preview is null ? null
        : preview is { Refusal: not null } ? TableRows<PreviewRow>.Of([], KeyOf)
        : TableRows<PreviewRow>.Of(preview.Rows.Select((cells, index) => new PreviewRow(index, cells)), KeyOf);
    private void Preview(IterationDataPreview preview)
    {
        _preview = preview;
        _previewRows = RowsOf(preview);
        _dataError = preview?.Refusal is { } refusal ? new IterationDataWording(DataText).Of(refusal) : null;
    }
    /// <summary>
    /// Rows are keyed by their position in the preview, which is unique within one preview.
    /// </summary>
    private static string KeyOf(PreviewRow row) => row.Index.ToString(CultureInfo.InvariantCulture);
}
