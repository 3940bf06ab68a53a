using System.Globalization;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>A <see cref="CollectionRun"/>, shown while and after it runs – its steps in one
/// <see cref="Tree"/>, and the selected one in detail: its request, what it was answered with or
/// why it never was, and the assertions and tests its answer was measured against.</summary>
public sealed class RunReportView : ComponentBase
{
    #region Injected

    /// <summary>Reads what the run is shown with.</summary>
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>Texts.</summary>
    [Inject] private IStringLocalizer<RunReportView> Text { get; set; } = null!;

    /// <summary>Wordings of assertion rules.</summary>
    [Inject] private IStringLocalizer<AssertionWording> AssertionText { get; set; } = null!;

    /// <summary>Wordings of scripts.</summary>
    [Inject] private IStringLocalizer<ScriptWording> ScriptText { get; set; } = null!;

    /// <summary>Wordings of iteration data refusals.</summary>
    [Inject] private IStringLocalizer<IterationDataWording> DataText { get; set; } = null!;

    #endregion

    #region Settings

    /// <summary>The run shown, empty when there is none.</summary>
    [Parameter] public CollectionRun? Run { get; set; }

    /// <summary>Raised with the history entry of the selected step's response, to open it.</summary>
    [Parameter] public EventCallback<Guid> OnOpenResponse { get; set; }

    /// <summary>Standard width of the steps area, in pixels.</summary>
    private const int TheFirstWidth = 360;

    /// <summary>No less of the steps area, in pixels.</summary>
    private const int TheLeast = 160;

    /// <summary>Width of the whole report assumed until it has been measured, in pixels.</summary>
    private const int TheUnmeasured = 1200;

    /// <summary>Scope of the component's own styles.</summary>
    private const string Scope = "b-k13iz3v5wy";

    /// <summary>The step shown, by its <see cref="RunTreeLayout"/> path – kept on the view.</summary>
    private string? _selected;

    /// <summary>What is shown of the step.</summary>
    private RunStepResult? _detail;

    /// <summary>Its position, kept for its heading.</summary>
    private int? _detailIndex;

    /// <summary>Whether the divider was just moved, so the render that follows is skipped.</summary>
    private bool _resized;

    /// <summary>Reading <see cref="_detail"/>.</summary>
    private CancellationTokenSource? _reading;

    /// <summary>Identifier of the steps area, named to the divider.</summary>
    private readonly string _stepsId = $"run-report-steps-{Guid.NewGuid():N}";

    /// <summary>Width of the steps area, in pixels.</summary>
    private int? _steps;

    /// <summary>Width of the whole report, in pixels.</summary>
    private int _area = TheUnmeasured;

    /// <summary>The run last given, so the selection is only reset for another one.</summary>
    private CollectionRun? _shown;

    /// <summary>A refusal already worded, kept until another one is shown.</summary>
    private (IterationDataRefusal Refusal, string Message)? _refusalSaid;

    /// <summary>Width of the steps area the reader left it with.</summary>
    private int StepsShown => Limits.Clamp(_steps ?? TheFirstWidth);

    /// <summary>How wide the steps area may go.</summary>
    private SplitterLimits Limits => new() { Minimum = TheLeast, Maximum = _area - TheLeast, Default = TheFirstWidth };

    /// <summary>Assertion rules' wording.</summary>
    private AssertionWording Wording => new(AssertionText);

    /// <summary>Scripts' wording.</summary>
    private ScriptWording Scripts => new(ScriptText);

    /// <summary>Iteration data refusals' wording.</summary>
    private IterationDataWording DataWording => new(DataText);

    /// <summary>Why the iteration data was refused, in words – kept beside the refusal itself and
    /// worded again only for another one.</summary>
    private string RefusalOf(IterationDataRefusal refusal)
    {
        // The cache is matched by reference, not by value, so an equal refusal that is a new
        // instance is worded again. Wording happens once per refusal rather than on every render.
        if (_refusalSaid is not { } kept || !ReferenceEquals(kept.Refusal, refusal))
            _refusalSaid = (refusal, DataWording.Of(refusal));

        // This is always set here, either kept from before or assigned just above.
        return _refusalSaid.Value.Message;
    }

    #endregion

    #region Changes

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Runs are compared by reference. A new instance of the same run therefore clears the
        // selection, while parameter sets that hand the same instance back keep it.
        if (ReferenceEquals(_shown, Run))
            return; // The same run again.

        // Everything tied to the previous run's selection is dropped together, so the detail of a
        // step from one run is never shown under another.
        _shown = Run;
        _selected = null;
        _detail = null;
        _detailIndex = null;
        // This cancels a read still in flight. SelectAsync then discards its result because
        // `_reading` no longer matches and `Run` has changed.
        _reading?.Cancel();
    }

    /// <inheritdoc />
    protected override bool ShouldRender()
    {
        // The flag is reset here so that only the single render following a divider move is
        // skipped. Any later change renders as usual.
        bool resized = _resized;
        _resized = false;
        return !resized;
    }

    /// <summary>Keeps the width the divider was moved to – the divider has already shown it, so no
    /// render follows.</summary>
    private void Resize(int width)
    {
        // The divider has already applied this width to the page through the CSS variable it was
        // given. Rendering again would only repeat it, hence the flag.
        _steps = width;
        _resized = true;
    }

    #endregion

    #region Answers

    /// <summary>Lays the tree over the steps there are, taken from the dispatcher again.</summary>
    /// <param name="expanded">Ids of the expanded steps.</param>
    private async Task ExpandAsync(IReadOnlySet<string> expanded)
    {
        // There is no run to ask the dispatcher about, so expanding does nothing.
        if (Run is not { } run)
            return; // Nothing to read from.

        // The read is not cancellable and runs even if the run changes meanwhile. It lays the tree
        // on the run captured at the start, not on whatever `Run` is by then.
        RunTree tree = await Dispatcher.QueryAsync(new GetRunTree(run.RunId) { Expanded = expanded }, CancellationToken.None);
        run.Lay(tree);
    }

    /// <summary>Loads the step at the given path. <paramref name="key"/> is null once nothing is
    /// selected any more.</summary>
    private async Task SelectAsync(string? key)
    {
        // The selection is taken at once, so the tree shows it even before the detail arrives or
        // if it never does.
        _selected = key;
        // A read of a previously chosen step is abandoned here. Its own token makes its query stop
        // or its result be ignored.
        _reading?.Cancel();
        _reading = null;

        // With no run, or a path that gives no step index, the detail is cleared rather than left
        // showing an earlier step.
        if (Run is not { } run || RunTreeLayout.IndexOf(key) is not { } index)
        {
            _detail = null;
            _detailIndex = null;
            return;
        }

        using CancellationTokenSource reading = new();
        // This source marks the latest read. Every later check compares against it by reference to
        // tell a stale read from the current one.
        _reading = reading;

        try
        {
            RunStepResult? detail = await Dispatcher.QueryAsync(new GetRunStep(run.RunId, index), reading.Token);
            // The result is applied only if no newer selection replaced this read and the run is
            // still the one it was read from. Without this, a slow earlier read could overwrite a
            // later one.
            if (ReferenceEquals(_reading, reading) && ReferenceEquals(Run, run))
            {
                _detail = detail;
                // The index is kept only alongside a detail, so the heading never carries the
                // position of a step that was not found.
                _detailIndex = detail is null ? null : index;
            }
        }
        catch (OperationCanceledException) when (reading.IsCancellationRequested)
        {
            // Another step was chosen while this one was being read.
        }
        finally
        {
            // `_reading` is cleared only if it is still this read. A newer read started in the
            // meantime must keep its own source. This runs before the `using` disposes the source,
            // so a later Cancel never reaches a disposed one.
            if (ReferenceEquals(_reading, reading))
                _reading = null;
        }
    }

    /// <summary>What came back – a status line, the script thrown, or what explains there is none.</summary>
    private string OutcomeOf(RunStepResult? step) => step switch
    {
        null => Text["RunReportView_NotSent"],
        { Outcome: RunStepOutcome.Interrupted } => Text["RunReportView_Interrupted"],
        { Answer.Response: { } response } => $"{response.StatusCode} {response.ReasonPhrase}".TrimEnd(),
        { Answer.Failure: { } failure } => FailureOf(failure),
        { Answer.Script: { } script } => Text["RunReportView_ScriptRefused", Scripts.Of(script.Problem)],
        { Answer.Variables: not null } => Text["RunReportView_VariablesRefused"],
        _ => Text["RunReportView_NotSent"],
    };

    /// <summary>Why a send failed, in words.</summary>
    private string FailureOf(FailedAnswer failure) => failure.Reason switch
    {
        SendFailureReason.HostNotFound => Text["RunReportView_HostNotFound", failure.Host ?? string.Empty],
        SendFailureReason.ConnectionRefused => Text["RunReportView_ConnectionRefused", failure.Host ?? string.Empty, failure.Port.GetValueOrDefault()],
        SendFailureReason.TimedOut => Text["RunReportView_TimedOut", (failure.After ?? TimeSpan.Zero).TotalSeconds],
        _ => failure.Message is { Length: > 0 } message
            ? Text["RunReportView_NoResponse_Message", message]
            : Text["RunReportView_NoResponse"],
    };

    /// <summary>Why an <see cref="AssertionOutcome"/> did not hold – its own message, or what was
    /// measured instead.</summary>
    private string DetailOf(AssertionOutcome outcome) => outcome switch
    {
        { Reason: not null } when outcome.Message is { Length: > 0 } message => message,
        { Reason: not null } => Text["RunReportView_Assertion_NotEvaluated"],
        { Assertion.Subject: AssertionSubject.JsonSchema } => Text["RunReportView_Assertion_SchemaErrors", outcome.SchemaErrors.Count],
        { Actual: { } actual } => Text["RunReportView_Assertion_Actual", actual],
        _ => Text["RunReportView_Assertion_ActualNone"],
    };

    /// <summary>The state an outcome is styled by.</summary>
    private static string OutcomeState(RunStepOutcome outcome) => outcome switch
    {
        RunStepOutcome.Passed => "passed",
        RunStepOutcome.Failed => "failed",
        RunStepOutcome.Error => "error",
        _ => "interrupted",
    };

    /// <summary>One step's duration, in whole milliseconds.</summary>
    private string Milliseconds(TimeSpan duration)
        => Text["RunReportView_Milliseconds", Math.Round(duration.TotalMilliseconds).ToString("N0", CultureInfo.CurrentCulture)];

    /// <summary>Remembers how wide the report is, the ruler of how wide the steps area may go.</summary>
    private void Measure(int area) => _area = Math.Max(320, area);

    #endregion

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "run-report");
        builder.AddAttribute(2, "data-state", "run-report");
        builder.AddAttribute(3, Scope);

        if (Run is not { } run)
        {
            Empty(builder, 4, "no-run", Text["RunReportView_NoRun"]);
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "run-report-body");
            // The width is clamped into the limits, so a stored width from a wider window shrinks
            // to fit.
            builder.AddAttribute(12, "style", $"--run-report-steps-width: {StepsShown}px");
            builder.AddAttribute(13, Scope);

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "id", _stepsId);
            builder.AddAttribute(16, "class", "run-report-steps");
            builder.AddAttribute(17, Scope);
            // A refused iteration data file is shown in place of the steps. The steps are never
            // drawn alongside it.
            if (run.Refusal is { } refusal)
            {
                // Empty uses sequence numbers from its start through start+6, so callers keep
                // their starts that far apart: 20 to 26 here and 30 to 36 below.
                Empty(builder, 20, "data-refused", RefusalOf(refusal), IterationDataWording.KeyOf(refusal));
            }
            else if (run.Count == 0)
            {
                Empty(builder, 30, "starting", Text["RunReportView_Starting"]);
            }
            else
            {
                builder.OpenComponent<Tree>(40);
                builder.AddComponentParameter(41, "Rows", run.Tree.Rows);
                builder.AddComponentParameter(42, "Label", (string)Text["RunReportView_Steps"]);
                builder.AddComponentParameter(43, "Selected", _selected);
                // The tree reports the selected path, and loading the detail happens
                // asynchronously in SelectAsync.
                builder.AddComponentParameter(44, "SelectedChanged", EventCallback.Factory.Create<string>(this, SelectAsync));
                builder.AddComponentParameter(45, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, ExpandAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The spaces between blocks are kept as markup, so the elements are separated by
            // whitespace as they would be in written markup.
            builder.AddMarkupContent(46, " ");
            builder.OpenComponent<Splitter>(50);
            builder.AddComponentParameter(51, "Orientation", default(SplitterOrientation));
            builder.AddComponentParameter(52, "Side", default(SplitterSide));
            builder.AddComponentParameter(53, "Size", StepsShown);
            builder.AddComponentParameter(54, "Limits", Limits);
            // The divider is pointed at the steps area by its id. That id is unique per instance,
            // so two reports do not steer each other.
            builder.AddComponentParameter(55, "Controls", _stepsId);
            // This must name the same variable the style on the body sets, or moves by the divider
            // and renders would disagree.
            builder.AddComponentParameter(56, "Variable", "--run-report-steps-width");
            builder.AddComponentParameter(57, "Label", (string)Text["RunReportView_Resize"]);
            builder.AddComponentParameter(58, "OnResize", EventCallback.Factory.Create<int>(this, Resize));
            // Each change of the whole report's width moves the limits the steps width is clamped
            // by.
            builder.AddComponentParameter(59, "OnAreaResize", EventCallback.Factory.Create<int>(this, Measure));
            builder.CloseComponent();
            builder.AddMarkupContent(60, " ");

            builder.OpenElement(61, "section");
            builder.AddAttribute(62, "class", "run-report-detail");
            builder.AddAttribute(63, "aria-label", (string)Text["RunReportView_Detail"]);
            builder.AddAttribute(64, Scope);
            if (_detail is { } step)
                Step(builder, step);
            else
                Empty(builder, 70, "no-step", Text["RunReportView_NoStep"]);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>A hint in place of what there is not, with the state it is styled by.</summary>
    private static void Empty(RenderTreeBuilder builder, int sequence, string state, string text, string? refusal = null)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "run-report-empty");
        builder.AddAttribute(sequence + 2, "data-state", state);
        // The refusal's key is written only when given, so other hints carry no `data-refusal`
        // attribute.
        if (refusal is not null)
            builder.AddAttribute(sequence + 3, "data-refusal", refusal);
        builder.AddAttribute(sequence + 4, Scope);
        builder.OpenComponent<Hint>(sequence + 5);
        builder.AddComponentParameter(sequence + 6, "Text", text);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>The selected step – its heading, its outcome, its checks and the way to its response.</summary>
    private void Step(RenderTreeBuilder builder, RunStepResult step)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "run-report-detail-title");
        builder.AddAttribute(102, "data-state", "step");
        // This is the zero-based index of the step, as used to read it.
        builder.AddAttribute(103, "data-step", _detailIndex);
        builder.AddAttribute(104, Scope);
        builder.OpenComponent<RequestMethodText>(105);
        builder.AddComponentParameter(106, "Method", step.Method);
        builder.CloseComponent();
        builder.AddMarkupContent(107, " ");
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "run-report-detail-name");
        builder.AddAttribute(110, Scope);
        builder.AddContent(111, step.Name);
        builder.CloseElement();
        builder.AddMarkupContent(112, " ");
        builder.OpenComponent<Hint>(113);
        // Iterations are counted from zero but shown from one, so iteration 0 reads as 1.
        builder.AddComponentParameter(114, "Text", (string)Text["RunReportView_StepHint", step.Iteration + 1, Milliseconds(step.Duration)]);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(115, " ");
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "run-report-outcome");
        builder.AddAttribute(118, "data-state", OutcomeState(step.Outcome));
        builder.AddAttribute(119, Scope);
        builder.OpenComponent<Icon>(120);
        builder.AddComponentParameter(121, "Name", RunTreeLayout.IconOf(step.Outcome));
        builder.CloseComponent();
        builder.AddMarkupContent(122, " ");
        builder.OpenElement(123, "span");
        builder.AddAttribute(124, "class", "run-report-outcome-text");
        builder.AddAttribute(125, Scope);
        builder.AddContent(126, OutcomeOf(step));
        builder.CloseElement();
        builder.CloseElement();

        // Assertions and tests are shown only with a response and only when there are some.
        // Failures and refusals show neither group.
        if (step.Answer.Response is { Assertions.Count: > 0 } withAssertions)
        {
            builder.OpenComponent<DialogGroup>(130);
            builder.AddComponentParameter(131, "Title", (string)Text["RunReportView_Assertions"]);
            builder.AddComponentParameter(132, "ChildContent", (RenderFragment)(inner => Assertions(inner, withAssertions.Assertions)));
            builder.CloseComponent();
        }

        if (step.Answer.Response is { Tests.Count: > 0 } withTests)
        {
            builder.OpenComponent<DialogGroup>(140);
            builder.AddComponentParameter(141, "Title", (string)Text["RunReportView_Tests"]);
            builder.AddComponentParameter(142, "ChildContent", (RenderFragment)(inner => Tests(inner, withTests.Tests)));
            builder.CloseComponent();
        }

        // The link appears only when the step has a stored response to open.
        if (step.HistoryEntry is { } entry)
        {
            builder.OpenElement(150, "span");
            builder.AddAttribute(151, "class", "run-report-open");
            builder.AddAttribute(152, Scope);
            builder.OpenComponent<Link>(153);
            builder.AddComponentParameter(154, "Label", (string)Text["RunReportView_OpenResponse"]);
            // The entry is captured per render, so the link opens the response of the step shown
            // when it was drawn.
            builder.AddComponentParameter(155, "OnClick", EventCallback.Factory.Create(this, () => OnOpenResponse.InvokeAsync(entry)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>The assertions the answer was measured against, each with why it failed.</summary>
    private void Assertions(RenderTreeBuilder builder, IReadOnlyList<AssertionOutcome> outcomes)
    {
        // Sequence numbers start again at 0 because this content is built into the dialog group's
        // own fragment, not into the view's tree.
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "run-report-checks");
        builder.AddAttribute(2, "data-state", "assertions");
        builder.AddAttribute(3, Scope);
        foreach (AssertionOutcome outcome in outcomes)
        {
            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "class", "run-report-check");
            builder.AddAttribute(6, "data-state", outcome.Passed ? "passed" : "failed");
            builder.AddAttribute(7, "data-subject", outcome.Assertion.Subject);
            builder.AddAttribute(8, "data-comparison", outcome.Assertion.Comparison);
            builder.AddAttribute(9, "data-expected", outcome.Assertion.Expected);
            builder.AddAttribute(10, "data-actual", outcome.Actual);
            builder.AddAttribute(11, Scope);
            builder.OpenComponent<Icon>(12);
            builder.AddComponentParameter(13, "Name", outcome.Passed ? "greenCheckmark" : "status/error");
            builder.CloseComponent();
            builder.AddMarkupContent(14, " ");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "run-report-check-text");
            builder.AddAttribute(17, Scope);
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "run-report-check-name");
            builder.AddAttribute(20, Scope);
            builder.AddContent(21, Wording.RuleOf(outcome.Assertion));
            builder.CloseElement();
            // Only failed assertions explain themselves. Passed ones show just their rule.
            if (!outcome.Passed)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "run-report-check-message");
                builder.AddAttribute(24, Scope);
                builder.AddContent(25, DetailOf(outcome));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The tests the scripts ran, each with its problem.</summary>
    private void Tests(RenderTreeBuilder builder, IReadOnlyList<ScriptTestOutcome> tests)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "run-report-checks");
        builder.AddAttribute(2, "data-state", "tests");
        builder.AddAttribute(3, Scope);
        foreach (ScriptTestOutcome test in tests)
        {
            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "class", "run-report-check");
            builder.AddAttribute(6, "data-state", test.Passed ? "passed" : "failed");
            builder.AddAttribute(7, Scope);
            builder.OpenComponent<Icon>(8);
            builder.AddComponentParameter(9, "Name", test.Passed ? "greenCheckmark" : "status/error");
            builder.CloseComponent();
            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "run-report-check-text");
            builder.AddAttribute(13, Scope);
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "run-report-check-name");
            builder.AddAttribute(16, Scope);
            builder.AddContent(17, Scripts.NameOf(test));
            builder.CloseElement();
            // A test shows a message only when it has a problem, whether or not it passed.
            if (test.Problem is { } problem)
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "run-report-check-message");
                builder.AddAttribute(20, Scope);
                builder.AddContent(21, Scripts.Of(problem));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    #endregion
}
