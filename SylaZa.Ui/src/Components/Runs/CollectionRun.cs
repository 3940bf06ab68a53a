using SylaZa.Application.Runs;
using SylaZa.Contracts.Runs;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// One collection run as the run report shows it: what it ran (the name, the
/// command that asked, the planned steps), how it went (the totals, the refusal
/// if it never stepped, whether it was interrupted), and its tree.
///
/// The report builds one behind each selector. A selector unveiled is the same
/// run the report remembered, restored from its saved report; a selector run is
/// one the command ran on, folded in as its rows arrive.
/// </summary>
public sealed class CollectionRun
{
    public required string Name { get; init; }

    public required RunCollection Command { get; init; }

    public required Guid RunId { get; init; }

    public required DateTimeOffset Started { get; init; }

    public required int Planned { get; init; }

    public DateTimeOffset? Ended { get; private set; }

    public int Count { get; private set; }

    public RunTotals Totals { get; private set; } = RunTotals.None;

    public IterationDataRefusal? Refusal { get; private set; }

    /// True while rows can still arrive for this run.
    public bool Running => Ended is null;

    /// True once this client asked the run to stop. A closed run is never stopping.
    public bool Stopping { get; private set; }

    /// True when the run stopped before it finished its plan, or left step outcomes
    /// pending.
    public bool Interrupted { get; private set; }

    public RunTree Tree { get; private set; } = RunTree.Empty;

    /// <summary>
    /// Set by the newest step row only; read once, when the run ends.
    /// </summary>
    private bool _lastInterrupted;

    /// <summary>A collection run a report opened: its outcome fixed and its rows read, not
    /// running right now.</summary>
    public static CollectionRun Of(
        string name, RunCollection command, Guid runId, OpenedRunReport report)
    {
        // A report opened has already counted its rows, so Count starts at the planned steps
        // rather than zero.
        ArgumentNullException.ThrowIfNull(report);

        return new CollectionRun
        {
            Name = name,
            Command = command,
            RunId = runId,
            Started = report.Started,
            Planned = report.Steps,
            Count = report.Steps,
            Totals = report.Totals,
            Refusal = report.Refusal,
            Ended = report.Ended,
            Interrupted = report.Interrupted,
        };
    }

    /// <summary>Folds one update into the run: another row, the data refusing the run, or
    /// the subject's running totals.</summary>
    public void Add(RunProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);

        if (progress.Step is { } step)
        {
            // Count grows by one per row, whatever its outcome; Planned stays as set, so Count can
            // differ from it.
            Count++;

            // Only the newest row answers whether the run was left pending.
            _lastInterrupted = step.Outcome == RunStepOutcome.Interrupted;
        }

        // The data refuses the run once; the first refusal stays.
        if (Refusal is null)
        {
            Refusal = progress.Refusal;
        }

        // Totals come whole with each update and replace the last ones; they are not summed here.
        Totals = progress.Totals;
    }

    /// <summary>Lays another tree over this run. A tree can't shrink while this client can
    /// only fold more rows in, so the larger of the two is the newer.</summary>
    public void Lay(RunTree tree)
    {
        ArgumentNullException.ThrowIfNull(tree);

        // Equal sizes still replace, so a relaid tree with the same step count but new expansion
        // wins.
        if (tree.Steps >= Tree.Steps)
        {
            Tree = tree;
        }
    }

    /// <summary>The client just asked the run to stop. Its closing outcome comes back
    /// later; until then its outcome is not yet known.</summary>
    public void Stop() => Stopping = Running;

    /// <summary>The run ended: when, and whether it stopped early.</summary>
    public void End(DateTimeOffset at)
    {
        Ended = at;

        // Either this client asked to stop, or the newest row was still pending when the run
        // ended.
        Interrupted = Stopping || _lastInterrupted;
        // Cleared here so a closed run never reads as stopping.
        Stopping = false;
    }
}
