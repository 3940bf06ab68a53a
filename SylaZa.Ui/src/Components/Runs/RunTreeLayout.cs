using System.Globalization;

using SylaZa.Contracts.Requests;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;
using SylaZa.Contracts.Runs;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Jalronor.Sdk.Ui.Components.Trees;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// The lazy run-report tree - every iteration's steps under a collapsed node, laid out as the tree needs
/// them instead of as one table.
/// </summary>
/// <remarks>
/// Iterations arrive one step at a time while the run is still going, so each one extends the last branch
/// as they arrive, and the branches the user closed stay closed. Row keys are the iteration and step
/// indices; a tree laid out again from the same steps assigns the same keys to the same entries, so an
/// extended branch keeps its expansion too.
/// </remarks>
internal sealed class RunTreeLayout
{
    private const int DataValueLength = 24;

    private readonly List<Branch> _branches = new();

    private readonly HashSet<string> _closed = new(StringComparer.Ordinal);

    private RunTree? _tree;

    public int Laid { get; private set; }

    public RunTree LayOut(
        IReadOnlyList<RunStepResult> steps,
        IReadOnlySet<string>? expanded,
        IStringLocalizer<RunReportView> text)
    {
        // Nothing new arrived and no expansion set was handed in, so the last tree stands as it
        // was; the first call always builds, even with no steps.
        if (steps.Count == 0 && expanded is null && _tree is { } cached)
            return cached;
        if (expanded is not null)
        {
            // Refreshed whether or not steps arrived with it: the set rides out with the report the tree is built
            // for.
            _closed.Clear();
            // Only branches already laid out are judged here; one opened by this call's steps
            // starts expanded.
            foreach (var branch in _branches)
                if (!expanded.Contains(branch.Node.Key))
                    _closed.Add(branch.Node.Key);
        }

        // Each step is consumed once: a step of a new iteration opens a fresh branch, one of the last
        // branch's iteration extends it.
        var extended = new HashSet<Branch>();
        foreach (var step in steps)
        {
            // A step starts a new branch only when its iteration differs from the last branch's,
            // so steps must arrive grouped by iteration; an iteration that comes back after
            // another gets a second branch with the same key.
            if (_branches.Count == 0 || _branches[^1].Iteration != step.Iteration)
                _branches.Add(new Branch(step.Iteration, step.Data));
            var branch = _branches[^1];
            // Laid is the running step count across every call, so step keys stay unique and
            // stable however the steps are batched.
            branch.Add(step, LeafOf(Laid, step, text));
            extended.Add(branch);
            Laid++;
        }

        // Once per touched branch: its nodes are shared between the rows and the tree, both of which embed
        // the same item, and rebuilding the node once per iteration keeps the work down to once per step.
        foreach (var branch in extended)
            branch.Node = NodeOf(branch, text);

        // Expanded means not closed, so a branch never seen before shows open.
        var initial = new HashSet<string>(_branches.Count, StringComparer.Ordinal);
        var items = new TreeItem[_branches.Count];
        for (var index = 0; index < _branches.Count; index++)
        {
            items[index] = _branches[index].Node;
            if (!_closed.Contains(items[index].Key))
                initial.Add(items[index].Key);
        }

        var tree = new RunTree
        {
            Rows = TreeRows.Of(items, initial, columns: null),
            Steps = Laid
        };
        _tree = tree;
        return tree;
    }

    private sealed class Branch(int iteration, IReadOnlyList<KeyValuePair<string, string>> data)
    {
        public int Iteration { get; } = iteration;

        public IReadOnlyList<KeyValuePair<string, string>> Data { get; } = data;

        public List<TreeItem> Leaves { get; } = new();

        public int Passed { get; private set; }

        /// <summary>The worst outcome any of the iteration's steps reported - its branch's icon.</summary>
        public RunStepOutcome Worst { get; private set; }

        /// <summary>
        /// Set by NodeOf after every Add, so it is assigned before any read in LayOut.
        /// </summary>
        public TreeItem Node { get; set; } = null!;

        public void Add(RunStepResult step, TreeItem leaf)
        {
            Leaves.Add(leaf);
            if (step.Outcome is RunStepOutcome.Passed)
                Passed++;
            // A branch starts at the lowest rank, so a lone passed step leaves Worst at its
            // default outcome.
            if (Rank(step.Outcome) > Rank(Worst))
                Worst = step.Outcome;
        }

        /// <summary><c>Failed</c> out-ranks <c>Error</c>: a failed step sets the branch's icon over one that got no response.</summary>
        private static int Rank(RunStepOutcome outcome) => outcome switch
        {
            RunStepOutcome.Failed => 3,
            RunStepOutcome.Error => 2,
            RunStepOutcome.Interrupted => 1,
            _ => 0
        };
    }

    /// <summary>
    /// Reads back the step index StepKey wrote, e.g. "step-12" gives 12; iteration keys, null and
    /// unparsable text give null.
    /// </summary>
    public static int? IndexOf(string? key)
    {
        const string Prefix = "step-";
        return key is not null
                && key.StartsWith(Prefix, StringComparison.Ordinal)
                && int.TryParse(key.AsSpan(Prefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)
            ? index
            : null;
    }

    public static string IconOf(RunStepOutcome outcome) => outcome switch
    {
        RunStepOutcome.Passed => "greenCheckmark",
        RunStepOutcome.Failed => "status/error",
        _ => "status/warning"
    };

    private static string IterationKey(int iteration) =>
        FormattableString.Invariant($"iteration-{iteration}");

    private static string StepKey(int index) => FormattableString.Invariant($"step-{index}");

    private static TreeItem LeafOf(int index, RunStepResult step, IStringLocalizer<RunReportView> text) => new()
    {
        Key = StepKey(index),
        Label = step.Name,
        Icon = IconOf(step.Outcome),
        Before = MethodOf(step.Method),
        Hint = text["RunReportView_Milliseconds",
            Math.Round(step.Duration.TotalMilliseconds).ToString("N0", CultureInfo.CurrentCulture)]
    };

    private static TreeItem NodeOf(Branch branch, IStringLocalizer<RunReportView> text) => new()
    {
        Key = IterationKey(branch.Iteration),
        Label = text["RunReportView_Iteration", branch.Iteration + 1],
        Icon = IconOf(branch.Worst),
        Hint = HintOf(branch, text),
        // The tests count on these two: the hint's a translated phrase and the data can hold any number of
        // values, so neither is dependably a number of its own.
        HintAttributes = new Dictionary<string, object?>
        {
            ["data-passed"] = branch.Passed,
            ["data-steps"] = branch.Leaves.Count
        },
        // The iteration's data in full - the hint cuts long values.
        HintTooltip = branch.Data.Count == 0 ? null
            : string.Join('\n', branch.Data.Select(pair => text["RunReportView_IterationValue", pair.Key, pair.Value].Value)),
        Children = [.. branch.Leaves]
    };

    /// <summary>The progress already made stays after the data - a long hint of the data would push it off the
    /// row - and <c>title</c> has the whole of it where the cut made it.</summary>
    private static string HintOf(Branch branch, IStringLocalizer<RunReportView> text)
    {
        if (branch.Data.Count == 0)
            return text["RunReportView_IterationHint", branch.Passed, branch.Leaves.Count];

        // With no data the hint above is passed and step counts only; here the cut values follow
        // those counts.
        var values = string.Join(" · ",
            branch.Data.Select(pair => text["RunReportView_IterationValue", pair.Key, Cut(pair.Value)].Value));
        return text["RunReportView_IterationDataHint", branch.Passed, branch.Leaves.Count, values];
    }

    /// <summary>
    /// With a length of 24, a 30-character value keeps its first 23 characters plus the ellipsis,
    /// so the cut value is 24 characters long.
    /// </summary>
    private static string Cut(string value) =>
        value.Length <= DataValueLength ? value : $"{value[..(DataValueLength - 1)]}…";

    public static RenderFragment MethodOf(RequestMethod method) => builder =>
    {
        // Sequence numbers are fixed literals, as the render tree diffing expects.
        builder.OpenComponent<SylaZa.Ui.Components.Requests.RequestMethodText>(0);
        builder.AddComponentParameter(1, nameof(SylaZa.Ui.Components.Requests.RequestMethodText.Method), method);
        builder.AddComponentParameter(2, nameof(SylaZa.Ui.Components.Requests.RequestMethodText.Column), true);
        builder.CloseComponent();
    };
}
