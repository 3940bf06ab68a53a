using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Runs;

/// <summary>The per-run bookkeeping: a run's finished steps and a finished run's report, each
/// found again only while the run is still remembered. Every method takes the lock.</summary>
internal sealed class RunRecords
{
    /// <summary>The most runs whose steps are kept at once.</summary>
    public const int MaximumRuns = 16;
    /// <summary>The most finished runs whose reports are kept at once.</summary>
    public const int MaximumReports = 8;

    private readonly Lock gate = new();
    private readonly Dictionary<Guid, Kept> runs = [];
    private readonly LinkedList<Guid> order = [];
    private readonly LinkedList<Guid> reports = [];

    /// <summary>Appends a finished step to a run's kept steps.</summary>
    public void Add(Guid run, RunStepResult step)
    {
        using Lock.Scope scope = gate.EnterScope();
        KeptOf(run, order, MaximumRuns).Steps.Add(step);
    }

    /// <summary>Keeps a finished run's report steps.</summary>
    public void Put(Guid run, IReadOnlyList<RunStepResult> steps)
    {
        using Lock.Scope scope = gate.EnterScope();
        // A run that is already remembered keeps its entry and its place in the list it first
        // joined. Its steps are replaced rather than appended to.
        List<RunStepResult> kept = KeptOf(run, reports, MaximumReports).Steps;
        kept.Clear();
        kept.AddRange(steps);
    }

    /// <summary>The kept step at an index, when the run still remembers it.</summary>
    public RunStepResult? StepAt(Guid run, int index)
    {
        using Lock.Scope scope = gate.EnterScope();
        // This is null both for a forgotten run and for an index outside the kept steps.
        return runs.TryGetValue(run, out Kept? kept) && index >= 0 && index < kept.Steps.Count ? kept.Steps[index] : null;
    }

    /// <summary>The kept steps from an index on — none once the run is forgotten.</summary>
    public IReadOnlyList<RunStepResult> StepsOf(Guid run, int from = 0)
    {
        using Lock.Scope scope = gate.EnterScope();
        int start = Math.Max(0, from);
        // GetRange copies the steps, so the caller reads them outside the lock. A negative start
        // counts from 0, and a start at or past the end gives an empty list.
        return runs.TryGetValue(run, out Kept? kept) && start < kept.Steps.Count ? kept.Steps.GetRange(start, kept.Steps.Count - start) : [];
    }

    /// <summary>Forgets a departed run's kept steps.</summary>
    public void Forget(Guid run)
    {
        using Lock.Scope scope = gate.EnterScope();
        // Place.List names whichever list the run joined, steps or reports, so the node leaves the
        // right one.
        if (runs.Remove(run, out Kept? kept)) kept.Place.List!.Remove(kept.Place);
    }

    /// <summary>
    /// The run joins the end of the given list, so eviction drops the oldest first: the seventeenth
    /// run added through Add forgets the first, and the ninth report forgets the oldest report. An
    /// evicted run leaves the shared dictionary, so neither lookup finds it.
    /// </summary>
    private Kept KeptOf(Guid run, LinkedList<Guid> order, int most)
    {
        if (runs.TryGetValue(run, out Kept? kept)) return kept;
        kept = new(order.AddLast(run));
        runs[run] = kept;
        while (order.Count > most)
        {
            LinkedListNode<Guid>? first = order.First;
            if (first is null) break;
            order.RemoveFirst();
            runs.Remove(first.Value);
        }
        return kept;
    }

    private sealed class Kept(LinkedListNode<Guid> place)
    {
        public LinkedListNode<Guid> Place { get; } = place;
        public List<RunStepResult> Steps { get; } = [];
    }
}

/// <summary>Runs a collection's schedule at once.</summary>
public sealed record RunScheduleNow(Guid CollectionId, Guid ScheduleId) : ICommand;

internal sealed class RunScheduleNowHandler : ICommandHandler<RunScheduleNow>
{
    private readonly RunScheduler _scheduler;
    public RunScheduleNowHandler(RunScheduler scheduler) => _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

    public Task HandleAsync(RunScheduleNow command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        _scheduler.RunNow(command.CollectionId, command.ScheduleId);
        return Task.CompletedTask;
    }
}
