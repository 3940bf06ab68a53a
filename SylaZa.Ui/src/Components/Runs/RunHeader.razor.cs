/*
 * Renders a run's header from the Run parameter the parent passes in, and raises the parent's
 * Stop, Run again and Export callbacks. BuildRenderTree reads Run on each render and builds four
 * parts in order: a summary span with data attributes and the localized summary line, a progress
 * bar while the run is running, the Run again button, and the export button. The one mutable field
 * is _exporting, which decides whether the export popup is drawn. The export button toggles it,
 * and it is cleared when the popup closes or a format is chosen, which then calls OnExport.
 */
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// The header above the activity: a line summing up the run, a progress bar with Stop while
/// it runs, Run again once it stopped, and an export menu for the finished run.
/// </summary>
public sealed class RunHeader : ComponentBase
{
    /// <summary>
    /// Supplies every visible string, including the summary pieces, whose counts are passed as
    /// format arguments.
    /// </summary>
    [Inject] private IStringLocalizer<RunHeader> Text { get; set; } = default!;

    /// <summary>
    /// May be null before any run exists; both buttons are then disabled and no summary is drawn.
    /// </summary>
    [Parameter] public CollectionRun? Run { get; set; }
    [Parameter] public EventCallback OnStop { get; set; }
    [Parameter] public EventCallback OnRunAgain { get; set; }

    /// <summary>
    /// Asks for an export of the current run, in the format picked in the menu.
    /// </summary>
    [Parameter] public EventCallback<RunReportFormat> OnExport { get; set; }

    /// <summary>
    /// True while the export popup is open; it drives both the popup's rendering and the button's
    /// Expanded state.
    /// </summary>
    private bool _exporting;
    /// <summary>
    /// Made unique per instance so the popup anchors beside this header's own span, even when
    /// several headers are on the page.
    /// </summary>
    private readonly string _exportId = $"run-header-export-{Guid.NewGuid():N}";

    private const string JsonLine = "json";
    private const string JUnitLine = "junit";

    // Lines of the export menu.
    private IReadOnlyList<PopupCell> ExportLines =>
    [
        new PopupLine { Key = JsonLine, Label = Text["RunHeader_Export_Json"] },
        new PopupLine { Key = JUnitLine, Label = Text["RunHeader_Export_JUnit"] },
    ];

    /// <summary>
    /// The summary line: steps against planned, passed, failed, errors and the total time,
    /// wrapped in the interrupted wording when the run was interrupted.
    /// </summary>
    private string SummaryOf(CollectionRun run)
    {
        var totals = run.Totals;
        var sections = new[]
        {
            Text["RunHeader_Steps", run.Count, run.Planned],
            totals.Passed == 1 ? Text["RunHeader_Passed_One"] : Text["RunHeader_Passed_Many", totals.Passed],
            totals.Failed == 1 ? Text["RunHeader_Failed_One"] : Text["RunHeader_Failed_Many", totals.Failed],
            totals.Errors == 1 ? Text["RunHeader_Errors_One"] : Text["RunHeader_Errors_Many", totals.Errors],
            Text["RunHeader_Time", totals.TotalTime.TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture)],
        };
        // For example, the pieces become "3 of 5 steps · 2 passed · 1 failed · …" before any
        // interrupted wrapping.
        var body = string.Join(" · ", sections);
        return run.Interrupted ? Text["RunHeader_Interrupted", body] : body;
    }

    /// <summary>
    /// The state the summary is in: running, interrupted, failed or passed.
    /// </summary>
    private static string StateOf(CollectionRun? run) =>
        run switch
        {
            { Running: true } => "running",
            { Interrupted: true } => "interrupted",
            { Refusal: not null } => "failed",
            { Totals: { Failed: > 0 } or { Errors: > 0 } } => "failed",
            _ => "passed",
        };

    private Task ExportAsync(string key)
    {
        // Closes the popup before the export is raised, so the menu is gone whatever the callback
        // does.
        _exporting = false;
        // Any key other than the JUnit one maps to Json.
        return OnExport.InvokeAsync(key == JUnitLine ? RunReportFormat.JUnit : RunReportFormat.Json);
    }

    private void ToggleExport()
    {
        _exporting = !_exporting;
    }

    private void CloseExport()
    {
        _exporting = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Takes Run once, so the null check and every read below use the same reference.
        var run = Run;
        if (run is not null)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "run-header-summary");
            // StateOf checks Running first, then Interrupted, then Refusal, then the failure and
            // error counts, so a running run reads "running" even if steps have already failed.
            builder.AddAttribute(2, "data-state", StateOf(run));
            builder.AddAttribute(3, "data-steps", run.Count);
            builder.AddAttribute(4, "data-iterations", run.Totals.Iterations);
            builder.AddAttribute(5, "data-planned", run.Planned);
            builder.AddAttribute(6, "data-passed", run.Totals.Passed);
            builder.AddAttribute(7, "data-failed", run.Totals.Failed);
            builder.AddAttribute(8, "data-errors", run.Totals.Errors);
            builder.AddContent(10, SummaryOf(run));
            builder.CloseElement();

            // The progress bar, with its Stop action, exists only while the run is running.
            if (run.Running)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "run-header-progress");
                builder.OpenComponent<ProgressBar>(14);
                builder.AddComponentParameter(15, "Label", (string)Text["RunHeader_Progress", run.Name]);
                builder.AddComponentParameter(16, "ShowsLabel", false);
                builder.AddComponentParameter(17, "Value", (double?)run.Count);
                // Keeps the maximum at least 1, so a run that planned 0 steps still gets a
                // positive range.
                builder.AddComponentParameter(18, "Maximum", (double)Math.Max(run.Planned, 1));
                // Passes the run's Stopping flag on to the bar.
                builder.AddComponentParameter(19, "Stopping", run.Stopping);
                builder.AddComponentParameter(20, "OnStop", EventCallback.Factory.Create(this, OnStop));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.OpenComponent<ToolbarButton>(21);
        builder.AddComponentParameter(22, "data-action", "run-again");
        builder.AddComponentParameter(23, "Icon", "run/rerun");
        builder.AddComponentParameter(24, "Label", (string)Text["RunHeader_RunAgain"]);
        // Enabled only when a run exists and is not running; a null run or a running one leaves it
        // disabled.
        builder.AddComponentParameter(25, "Disabled", !(Run is { Running: false }));
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, OnRunAgain));
        builder.CloseComponent();
        // Puts a line break between the two toolbar buttons in the markup.
        builder.AddMarkupContent(27, "\r\n");

        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "id", _exportId);
        builder.AddAttribute(30, "class", "run-header-export");
        builder.OpenComponent<ToolbarButton>(32);
        builder.AddComponentParameter(33, "data-action", "export");
        builder.AddComponentParameter(34, "Icon", "general/download");
        builder.AddComponentParameter(35, "Label", (string)Text["RunHeader_Export"]);
        builder.AddComponentParameter(36, "Dropdown", true);
        builder.AddComponentParameter(37, "Expanded", (bool?)_exporting);
        // The run must also have taken at least one step, so a stopped run with Count 0 cannot be
        // exported.
        builder.AddComponentParameter(38, "Disabled", !(Run is { Running: false, Count: > 0 }));
        // Each click flips the popup open or closed.
        builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, ToggleExport));
        builder.CloseComponent();
        builder.CloseElement();

        // The popup is drawn only while _exporting is true and is positioned beside the span that
        // carries _exportId.
        if (_exporting)
        {
            builder.OpenComponent<Popup>(40);
            builder.AddComponentParameter(41, "Cells", ExportLines);
            builder.AddComponentParameter(42, "Label", (string)Text["RunHeader_Export"]);
            builder.AddComponentParameter(43, "Origin", PopupOrigin.Beside(_exportId));
            builder.AddComponentParameter(44, "OnChoose", EventCallback.Factory.Create<string>(this, ExportAsync));
            // Dismissing the popup without a choice only clears the flag, and nothing is exported.
            builder.AddComponentParameter(45, "OnClose", EventCallback.Factory.Create(this, CloseExport));
            builder.CloseComponent();
        }
    }
}
