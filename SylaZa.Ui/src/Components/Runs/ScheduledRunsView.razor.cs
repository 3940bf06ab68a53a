/*
 * Lists a collection's run schedules in a table and, once one is picked, shows that schedule's
 * paged run history beside the report of the picked run. OnParametersSetAsync decides how much to
 * read again: a new collection resets everything, while a new Changed version refreshes only the
 * named schedule's row. ShowTheAskedAsync then jumps to a run the host asked for. Each shown
 * report is opened in the runner under a fresh id and released with ForgetRunShown when it is
 * replaced, dropped or the view is disposed. Every async step checks the picked schedule and run
 * again after its awaits, because the user can pick something else while a query is pending.
 */
using SylaZa.Application.Runs;
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using SylaZa.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>The scheduled runs for a collection: one row per schedule on top, the picked
/// schedule's runs and the picked run's report below.</summary>
public sealed class ScheduledRunsView : ComponentBase, IAsyncDisposable
{
    /// <summary>How many runs one page lists.</summary>
    public const int RunsPageSize = 20;
    /// <summary>
    /// The single size offered to the pager, so turning pages never changes how many runs a page
    /// holds.
    /// </summary>
    private static readonly IReadOnlyList<int> RunsPageSizes = [RunsPageSize];
    /// <summary>
    /// Null until the first read finishes, which is different from an empty list of schedules.
    /// </summary>
    private IReadOnlyList<RunScheduleSummary>? _schedules;
    private TableRows<RunScheduleSummary>? _scheduleRows;
    /// <summary>
    /// Null whenever no schedule is picked; rows are keyed by each run's start time.
    /// </summary>
    private TableRows<ScheduledRunSummary>? _runRows;
    private IReadOnlyList<ScheduledRunSummary> _runs = [];
    /// <summary>
    /// The count of runs across all pages, as reported by the runner; the pager appears only when
    /// this exceeds one page.
    /// </summary>
    private int _runsTotal;
    /// <summary>
    /// Number counts from 1, so the query offset is (Number - 1) * Size, for example page 3 starts
    /// at run 40.
    /// </summary>
    private TablePage _page = new() { Number = 1, Size = RunsPageSize };
    private RunScheduleSummary? _selected;
    private ScheduledRunSummary? _run;
    /// <summary>
    /// Refers to a report the runner holds open under its RunId; every code path that drops it
    /// sends ForgetRunShown for that id.
    /// </summary>
    private CollectionRun? _report;
    /// <summary>
    /// The collection and Changed version the current list reflects; OnParametersSetAsync compares
    /// against these to decide whether to read again.
    /// </summary>
    private Guid? _collectionRead;
    private int? _versionRead;
    /// <summary>
    /// The last host request handled, so that the same Asked value is shown only once across
    /// repeated parameter sets.
    /// </summary>
    private ScheduledReport? _askedRead;
    /// <summary>
    /// Above zero while a schedule list query is in flight; ShowTheAskedAsync waits for it to reach
    /// zero.
    /// </summary>
    private int _reading;

    /// <summary>The collection whose schedules are listed.</summary>
    [Parameter, EditorRequired] public Guid CollectionId { get; set; }

    /// <summary>How the schedules changed; a new version reads the list again, taking the
    /// named schedule's row fresh.</summary>
    [Parameter] public ScheduleChange? Changed { get; set; }

    /// <summary>A firing just ended that the host wants shown.</summary>
    [Parameter] public ScheduledReport? Asked { get; set; }

    /// <summary>Asks the host to edit a schedule.</summary>
    [Parameter] public EventCallback<RunScheduleSummary> OnEdit { get; set; }

    /// <summary>Tells the host a schedule's runs were seen.</summary>
    [Parameter] public EventCallback OnSeen { get; set; }

    /// <summary>A response held in another collection was opened.</summary>
    [Parameter] public EventCallback<Guid> OnOpenResponse { get; set; }

    /// <summary>The dispatcher that reads and writes the runner.</summary>
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>The clock the local-time notions read.</summary>
    [Inject] private TimeProvider Clock { get; set; } = null!;

    /// <summary>The component's translations, on its own surface.</summary>
    [Inject] private IStringLocalizer<ScheduledRunsView> Text { get; set; } = null!;

    /// <summary>The interval's wording, on the wording's own surface.</summary>
    [Inject] private IStringLocalizer<ScheduleIntervalWording> IntervalText { get; set; } = null!;

    /// <summary>
    /// Built on each access so the labels follow the current culture; the four columns match the
    /// four cells of the schedule Row fragment, in the same order.
    /// </summary>
    private IReadOnlyList<DataColumn> ScheduleColumns =>
    [
        new() { Label = Text["ScheduledRunsView_Target"] },
        new() { Label = Text["ScheduledRunsView_Interval"] },
        new() { Label = Text["ScheduledRunsView_Next"] },
        new() { Label = Text["ScheduledRunsView_Last"] }
    ];

    /// <summary>
    /// Matches the two cells of the run Row fragment: start time, then outcome.
    /// </summary>
    private IReadOnlyList<DataColumn> RunColumns =>
    [
        new() { Label = Text["ScheduledRunsView_Started"] },
        new() { Label = Text["ScheduledRunsView_Outcome"] }
    ];

    /// <summary>Reads again when the collection changed or the host reports changed schedules,
    /// then shows the asked run.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // A missing Changed counts as version 0, so a host that never sends one causes a read only
        // when the collection changes.
        var version = Changed?.Version ?? 0;
        // On the first call _collectionRead is null, so this branch always runs once.
        if (_collectionRead is not { } collection || collection != CollectionId)
        {
            _collectionRead = CollectionId;
            _versionRead = version;
            // A pick from another collection cannot apply here; the version is also recorded so
            // the current Changed is not treated as new later on.
            _selected = null;
            await ReadAsync();
        }
        else if (_versionRead != version)
        {
            _versionRead = version;
            // Passes the changed schedule's id so the other rows keep what they showed and the
            // runs are read again only if that schedule is picked.
            await ReadAsync(Changed?.Schedule);
        }

        // Runs on every parameter set, including those that read nothing; the method's own guard
        // stops repeats.
        await ShowTheAskedAsync();
    }

    /// <summary>Shows the asked run once, when no reading is under way.</summary>
    private async Task ShowTheAskedAsync()
    {
        // Gives up while a list read is in flight; ReadAsync calls this again when it finishes.
        if (_reading > 0 || Asked is not { } asked || asked == _askedRead)
        {
            return;
        }

        // Marked as handled before any await, so a re-entrant call cannot process it twice. A
        // request whose schedule is not in the list is marked anyway and not retried.
        _askedRead = asked;
        if (_schedules?.FirstOrDefault(schedule => schedule.Id == asked.Schedule) is { } schedule)
        {
            // Goes back to the first page only when another schedule or page is showing; otherwise
            // the runs already read are searched.
            if (_selected?.Id != schedule.Id || _page.Number != 1)
            {
                _selected = schedule;
                _page = _page with { Number = 1 };
                await ReadTheRunsAsync();
            }

            // Matched by start time on the first page only. When no run matches, ShowAsync gets
            // null and closes any shown report.
            await ShowAsync(_runs.FirstOrDefault(run => run.Started == asked.Started));
        }
    }

    /// <summary>Reads the schedules and the runs behind the picked one. When one schedule
    /// changed, only its row is taken from the fresh list and the others keep what was shown;
    /// the runs are then read again only when the changed schedule is the picked one.</summary>
    private async Task ReadAsync(Guid? ended = null)
    {
        // Raised before the await, so a parameter set arriving during the query skips
        // ShowTheAskedAsync instead of working on an old list.
        _reading++;
        try
        {
            var all = await Dispatcher.QueryAsync(new ListRunSchedules(CollectionId));
            // Merge on a single-schedule change. The fresh list decides which schedules appear and
            // in what order; every schedule except the changed one keeps its earlier object when
            // it had one. Example: before [A1, B1], fresh [A2, B2, C], changed B gives [A1, B2,
            // C].
            _schedules = ended is { } changed && _schedules is { } before
                ? [.. all.Select(schedule => schedule.Id != changed
                    ? before.FirstOrDefault(each => each.Id == schedule.Id) ?? schedule
                    : schedule)]
                : all;
            // Rebuilt from the merged list so the table sees the new rows.
            _scheduleRows = TableRows<RunScheduleSummary>.Of(_schedules, KeyOf);
        }
        finally
        {
            // Decremented in finally so a failing query cannot leave ShowTheAskedAsync blocked;
            // the exception still propagates to the caller.
            _reading--;
        }

        // Captured before the pick is rebound, to compare with the changed schedule below.
        var selectedId = _selected?.Id;
        // Rebinds the pick to the row object from the new list, or to null when the schedule is
        // gone, for example after Remove.
        _selected = _selected is { } pick
            ? _schedules?.FirstOrDefault(schedule => schedule.Id == pick.Id)
            : null;
        // With no pick left, the run history is cleared and any open report is released in the
        // runner.
        if (_selected is null)
        {
            _runs = [];
            _runsTotal = 0;
            _runRows = null;
            _run = null;
            if (_report is { } closed)
            {
                _report = null;
                await Dispatcher.SendAsync(new ForgetRunShown(closed.RunId));
            }
        }
        else if (ended is null || selectedId == ended)
        {
            // Keeps the current page rather than going back to the first.
            await ReadTheRunsAsync();
            if (_run is { } run)
            {
                // Keeps the same run picked by start time; it becomes null when that run is no
                // longer on this page, while _report is left as it is.
                _run = _runs.FirstOrDefault(each => each.Started == run.Started);
            }
            else if (_runs.Count > 0)
            {
                // With no run picked yet, the newest run is shown.
                await ShowAsync(_runs[0]);
            }
        }

        // Picks up a host request that arrived while the list was being read and was skipped
        // because _reading was above zero.
        await ShowTheAskedAsync();
    }

    /// <summary>Picks a schedule and shows its latest run, or none when it has run none, then
    /// tells the host its runs were seen.</summary>
    private async Task SelectAsync(RunScheduleSummary? schedule)
    {
        // Picking the schedule that is already picked, or null when none is, does nothing: no read
        // and no OnSeen.
        if (schedule?.Id == _selected?.Id)
        {
            return;
        }

        _selected = schedule;
        // Back to the first page so the newest run leads the list.
        _page = _page with { Number = 1 };
        await ReadTheRunsAsync();
        // The newest run, or null when the schedule has none, which closes any report that was
        // showing.
        await ShowAsync(_runs.FirstOrDefault());
        await OnSeen.InvokeAsync();
    }

    /// <summary>Reads the picked schedule's page of its runs, newest first.</summary>
    private async Task ReadTheRunsAsync()
    {
        // Without a pick there are no runs to read, so the history is emptied.
        if (_selected is not { } schedule)
        {
            _runs = [];
            _runsTotal = 0;
            _runRows = null;
            return;
        }

        // For example page 2 with size 20 asks for runs starting at offset 20.
        var page = await Dispatcher.QueryAsync(new ListScheduledRuns(
            CollectionId,
            schedule.Id,
            (_page.Number - 1) * _page.Size,
            _page.Size));
        // Another schedule may have been picked while the query was pending; its result is dropped
        // so it cannot overwrite the newer pick's runs.
        if (_selected?.Id != schedule.Id)
        {
            return;
        }

        _runs = page.Runs;
        _runsTotal = page.Total;
        // Keyed by start time, so the table tells runs apart by when they began.
        _runRows = TableRows<ScheduledRunSummary>.Of(_runs, KeyOf);
    }

    /// <summary>Turns a page of the schedule's runs.</summary>
    private async Task TurnAsync(TablePage page)
    {
        // Stored before reading because ReadTheRunsAsync takes its offset from _page; the picked
        // run and report are not touched.
        _page = page;
        await ReadTheRunsAsync();
    }

    /// <summary>The schedule's key among the table's rows.</summary>
    private static string KeyOf(RunScheduleSummary schedule) =>
        schedule.Id.ToString("D", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The run's key among the table's rows.</summary>
    private static string KeyOf(ScheduledRunSummary run) =>
        run.Started.ToString("O", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Picks a run and shows it, then tells the host the runs were seen.</summary>
    private async Task ChooseAsync(ScheduledRunSummary run)
    {
        // The report is shown before OnSeen is raised.
        await ShowAsync(run);
        await OnSeen.InvokeAsync();
    }

    /// <summary>Reads the picked run's report, or closes the one showing when there is none.</summary>
    private async Task ShowAsync(ScheduledRunSummary? run)
    {
        // Set first so the checks after each await below can tell whether a newer choice replaced
        // this one.
        _run = run;
        // The previous report is released before a new one is opened, so this view holds at most
        // one.
        if (_report is { } previous)
        {
            _report = null;
            await Dispatcher.SendAsync(new ForgetRunShown(previous.RunId));
        }

        // With no run or no pick, the view stays with no report open.
        if (run is null || _selected is not { } schedule)
        {
            return;
        }

        // A new id for each opening; the runner holds the report under it until ForgetRunShown
        // names the same id.
        var reportId = Guid.NewGuid();
        var opened = await Dispatcher.QueryAsync(
            new OpenScheduledRunReport(CollectionId, schedule.Id, run.Started, reportId));
        if (opened is null)
        {
            // A null result leaves the view with no report.
            return;
        }

        CollectionRun? shown = null;
        // The open was awaited, so the report is built only if this run and schedule are still the
        // ones picked.
        if (_run?.Started == run.Started && _selected?.Id == schedule.Id)
        {
            shown = CollectionRun.Of(
                schedule.Name,
                new RunCollection { CollectionId = CollectionId, FolderId = schedule.FolderId },
                reportId,
                opened);
            // Reads the run's tree under the same id and lays it into the report being built.
            var tree = await Dispatcher.QueryAsync(new GetRunTree(reportId));
            shown.Lay(tree);
        }

        // Checked again after the tree query, and only when no other call set a report meanwhile,
        // so a newer report is never overwritten.
        if (shown is not null && _run?.Started == run.Started && _selected?.Id == schedule.Id && _report is null)
        {
            _report = shown;
        }
        else
        {
            // A report that will not be shown is released at once, so the runner does not keep it.
            await Dispatcher.SendAsync(new ForgetRunShown(reportId));
        }
    }

    /// <summary>Releases the report showing when the view goes away, so the runner does not keep
    /// holding it.</summary>
    public async ValueTask DisposeAsync()
    {
        // Releases only the shown report; a ShowAsync still pending releases its own report
        // through its own checks.
        if (_report is { } shown)
        {
            _report = null;
            await Dispatcher.SendAsync(new ForgetRunShown(shown.RunId));
        }
    }

    /// <summary>Pauses, resumes or removes the picked schedule, then reads the list again.</summary>
    private async Task ChangeAsync(ScheduleRunsAction action)
    {
        // The toolbar disables these buttons without a pick; this guard covers any other caller.
        if (_selected is not { } schedule)
        {
            return;
        }

        await Dispatcher.SendAsync(new ScheduleRuns
        {
            Action = action,
            CollectionId = CollectionId,
            ScheduleId = schedule.Id
        });
        // A full read with no changed id, so every row is fresh; after Remove the pick turns null
        // and its report is released.
        await ReadAsync();
    }

    /// <summary>Queues the picked schedule to run now.</summary>
    private Task RunNowAsync() =>
        _selected is { } schedule
            ? Dispatcher.SendAsync(new RunScheduleNow(CollectionId, schedule.Id))
            : Task.CompletedTask;

    /// <summary>Asks the host to edit the picked schedule.</summary>
    private Task EditAsync() =>
        _selected is { } schedule ? OnEdit.InvokeAsync(schedule) : Task.CompletedTask;

    /// <summary>How a schedule's rhythm reads on its row: a named rhythm through the interval's
    /// wording, a daily schedule with its hour in the locale's own time notation.</summary>
    private string IntervalOf(RunScheduleSummary schedule)
    {
        // A daily schedule with a set hour shows that hour in the culture's short time pattern,
        // for example 2:30 PM in en-US. A daily schedule without an hour falls through to the
        // interval wording.
        if (schedule is { Interval: RunScheduleInterval.Daily, DailyAt: { } at })
        {
            return Text["ScheduledRunsView_DailyAt", at.ToString("t", System.Globalization.CultureInfo.CurrentCulture)];
        }

        return new ScheduleIntervalWording(IntervalText).Of(schedule.Interval);
    }

    /// <summary>When a schedule's next run waits, or that it is paused.</summary>
    private string NextOf(RunScheduleSummary schedule)
    {
        // A schedule with no next run reads as paused; the row's data-state uses the same test.
        if (schedule.Next is not { } next)
        {
            return Text["ScheduledRunsView_Paused"];
        }

        return When(next);
    }

    /// <summary>When a schedule's latest run began, with its outcome, or that it has run none.</summary>
    private string LastOf(ScheduledRunSummary? run) => run is null
        ? Text["ScheduledRunsView_Never"]
        : Text["ScheduledRunsView_LastAt", When(run.Started), OutcomeOf(run)];

    /// <summary>How a run ended, read from the run's own counts.</summary>
    private string OutcomeOf(ScheduledRunSummary run) => run switch
    {
        { Succeeded: true } => Text["ScheduledRunsView_Passed"],
        { NotPassed: 1 } => Text["ScheduledRunsView_FailedOne", run.Requests],
        _ => Text["ScheduledRunsView_Failed", run.NotPassed, run.Requests]
    };

    /// <summary>A moment on the caller's clock, to its reading.</summary>
    private string When(DateTimeOffset moment) =>
        TimeZoneInfo.ConvertTime(moment, Clock.LocalTimeZone)
            .ToString("g", System.Globalization.CultureInfo.CurrentCulture);

    /// <summary>The icon that names a run's outcome on its row.</summary>
    private static string IconOf(ScheduledRunSummary run) =>
        run.Succeeded ? "greenCheckmark" : "status/error";

    /// <summary>The state a run's outcome reads on its row: passed, failed, or never run.</summary>
    private static string StateOf(ScheduledRunSummary? run) =>
        run is null ? "never" : run.Succeeded ? "passed" : "failed";

    /// <summary>The schedules' table with its toolbar, and below it the picked schedule's runs
    /// beside the picked run's report.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals; each must stay the same for the same spot so
        // the renderer can diff one render against the next.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scheduled-runs");
        builder.AddAttribute(2, "data-state", "scheduled-runs");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "scheduled-runs-list");
        builder.OpenComponent<DataTable<RunScheduleSummary>>(5);
        builder.AddComponentParameter(6, "Columns", ScheduleColumns);
        builder.AddComponentParameter(7, "Rows", _scheduleRows);
        builder.AddComponentParameter(8, "Label", Text["ScheduledRunsView_Schedules"].Value);
        builder.AddComponentParameter(9, "Empty", Text["ScheduledRunsView_Empty"].Value);
        builder.AddComponentParameter(10, "EmptyIcon", "general/history");
        // Three rows are reserved, with the history table below reserving the same.
        builder.AddComponentParameter(11, "ReservedRows", 3);
        builder.AddComponentParameter(12, "Selected", _selected);
        builder.AddComponentParameter(13, "SelectedChanged",
            EventCallback.Factory.Create<RunScheduleSummary>(this, SelectAsync));
        // Opening a schedule row asks the host to edit it, the same as the Edit button.
        builder.AddComponentParameter(14, "OnOpen",
            EventCallback.Factory.Create<RunScheduleSummary>(this, OnEdit));
        builder.AddAttribute(15, "Toolbar", (RenderFragment)(toolbar =>
        {
            // An enabled pick shows Pause; otherwise Resume shows, disabled when nothing is
            // picked, so a paused pick can be resumed.
            if (_selected is { Enabled: true })
            {
                toolbar.OpenComponent<ToolbarButton>(16);
                toolbar.AddComponentParameter(17, "data-action", "pause");
                toolbar.AddComponentParameter(18, "Icon", "run/pause");
                toolbar.AddComponentParameter(19, "Label", Text["ScheduledRunsView_Pause"].Value);
                toolbar.AddComponentParameter(20, "OnClick",
                    EventCallback.Factory.Create(this, () => ChangeAsync(ScheduleRunsAction.Pause)));
                toolbar.CloseComponent();
            }
            else
            {
                toolbar.OpenComponent<ToolbarButton>(21);
                toolbar.AddComponentParameter(22, "data-action", "resume");
                toolbar.AddComponentParameter(23, "Icon", "run/resume");
                toolbar.AddComponentParameter(24, "Label", Text["ScheduledRunsView_Resume"].Value);
                toolbar.AddComponentParameter(25, "Disabled", _selected is null);
                toolbar.AddComponentParameter(26, "OnClick",
                    EventCallback.Factory.Create(this, () => ChangeAsync(ScheduleRunsAction.Resume)));
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<ToolbarButton>(27);
            toolbar.AddComponentParameter(28, "data-action", "run-now");
            toolbar.AddComponentParameter(29, "Icon", "run/run");
            toolbar.AddComponentParameter(30, "Label", Text["ScheduledRunsView_RunNow"].Value);
            toolbar.AddComponentParameter(31, "Disabled", _selected is null);
            toolbar.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, RunNowAsync));
            toolbar.CloseComponent();

            toolbar.OpenComponent<ToolbarButton>(33);
            toolbar.AddComponentParameter(34, "data-action", "edit");
            toolbar.AddComponentParameter(35, "Icon", "general/edit");
            toolbar.AddComponentParameter(36, "Label", Text["ScheduledRunsView_Edit"].Value);
            toolbar.AddComponentParameter(37, "Disabled", _selected is null);
            toolbar.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, EditAsync));
            toolbar.CloseComponent();

            toolbar.OpenComponent<ToolbarButton>(39);
            toolbar.AddComponentParameter(40, "data-action", "remove");
            toolbar.AddComponentParameter(41, "Icon", "general/remove");
            toolbar.AddComponentParameter(42, "Label", Text["ScheduledRunsView_Remove"].Value);
            toolbar.AddComponentParameter(43, "Disabled", _selected is null);
            toolbar.AddComponentParameter(44, "OnClick",
                EventCallback.Factory.Create(this, () => ChangeAsync(ScheduleRunsAction.Remove)));
            toolbar.CloseComponent();
        }));
        // The four cells follow the column order of ScheduleColumns.
        builder.AddAttribute(45, "Row", (RenderFragment<RunScheduleSummary>)(schedule => row =>
        {
            row.OpenComponent<TableCell>(46);
            row.AddComponentParameter(47, "Title", schedule.Name);
            row.AddAttribute(48, "ChildContent", (RenderFragment)(cell => cell.AddContent(49, schedule.Name)));
            row.CloseComponent();

            row.OpenComponent<TableCell>(50);
            row.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(52, "span");
                cell.AddAttribute(53, "class", "scheduled-runs-interval");
                cell.AddAttribute(54, "data-interval", schedule.Interval);
                cell.AddContent(55, IntervalOf(schedule));
                cell.CloseElement();
            }));
            row.CloseComponent();

            row.OpenComponent<TableCell>(56);
            row.AddAttribute(57, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(58, "span");
                cell.AddAttribute(59, "class", "scheduled-runs-next");
                // Paused when the schedule has no next run, matching NextOf's wording.
                cell.AddAttribute(60, "data-state", schedule.Next is null ? "paused" : "scheduled");
                cell.AddContent(61, NextOf(schedule));
                cell.CloseElement();
            }));
            row.CloseComponent();

            row.OpenComponent<TableCell>(62);
            row.AddAttribute(63, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(64, "span");
                cell.AddAttribute(65, "class", "scheduled-runs-last");
                cell.AddAttribute(66, "data-state", StateOf(schedule.Last));
                // The icon appears only when the schedule has run at least once; the text appears
                // in either case.
                if (schedule.Last is { } last)
                {
                    cell.OpenComponent<Icon>(67);
                    cell.AddComponentParameter(68, "Name", IconOf(last));
                    cell.CloseComponent();
                }

                cell.OpenElement(69, "span");
                cell.AddContent(70, LastOf(schedule.Last));
                cell.CloseElement();
                cell.CloseElement();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The history and the report appear only while a schedule is picked.
        if (_selected is { } selected)
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "scheduled-runs-detail");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "scheduled-runs-history");
            builder.OpenComponent<DataTable<ScheduledRunSummary>>(75);
            builder.AddComponentParameter(76, "Columns", RunColumns);
            builder.AddComponentParameter(77, "Rows", _runRows);
            // The history's label names the picked schedule.
            builder.AddComponentParameter(78, "Label", Text["ScheduledRunsView_Runs", selected.Name].Value);
            builder.AddComponentParameter(79, "Empty", Text["ScheduledRunsView_NoRun"].Value);
            builder.AddComponentParameter(80, "ReservedRows", 3);
            builder.AddComponentParameter(81, "Selected", _run);
            builder.AddComponentParameter(82, "SelectedChanged",
                EventCallback.Factory.Create<ScheduledRunSummary>(this, ChooseAsync));
            builder.AddAttribute(83, "Row", (RenderFragment<ScheduledRunSummary>)(run => row =>
            {
                row.OpenComponent<TableCell>(84);
                row.AddAttribute(85, "ChildContent", (RenderFragment)(cell => cell.AddContent(86, When(run.Started))));
                row.CloseComponent();

                row.OpenComponent<TableCell>(87);
                row.AddAttribute(88, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(89, "span");
                    cell.AddAttribute(90, "class", "scheduled-runs-last");
                    cell.AddAttribute(91, "data-state", StateOf(run));
                    cell.OpenComponent<Icon>(92);
                    cell.AddComponentParameter(93, "Name", IconOf(run));
                    cell.CloseComponent();
                    cell.OpenElement(94, "span");
                    cell.AddContent(95, OutcomeOf(run));
                    cell.CloseElement();
                    cell.CloseElement();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // A pager appears only beyond one page: 20 runs show none, 21 show one.
            if (_runsTotal > RunsPageSize)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "scheduled-runs-pager");
                builder.OpenComponent<TablePager>(98);
                builder.AddComponentParameter(99, "Value", _page);
                builder.AddComponentParameter(100, "ValueChanged",
                    EventCallback.Factory.Create<TablePage>(this, TurnAsync));
                builder.AddComponentParameter(101, "Sizes", RunsPageSizes);
                // The pager takes the total as a nullable long.
                builder.AddComponentParameter(102, "Total", (long?)_runsTotal);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "scheduled-runs-report");
            // The opened report when there is one, otherwise a hint that no report is showing.
            if (_report is { } report)
            {
                builder.OpenComponent<RunReportView>(105);
                builder.AddComponentParameter(106, "Run", report);
                builder.AddComponentParameter(107, "OnOpenResponse",
                    EventCallback.Factory.Create<Guid>(this, OnOpenResponse));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "scheduled-runs-no-report");
                builder.AddAttribute(110, "data-state", "no-report");
                builder.OpenComponent<Hint>(111);
                builder.AddComponentParameter(112, "Text", Text["ScheduledRunsView_NoReport"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
