/*
 * Builds the ordered list of requests a run will make from a collection's content, holds the run's
 * settings (which requests are ticked, how many passes, an optional data file, a wait between
 * requests, whether to stop on failure), and gathers each step's outcome into a report. RunPlan
 * walks folders depth-first, so a folder's requests sit where that folder sits among its siblings,
 * in the order ChildrenOf yields them. RunReport never changes: With returns a new report with one
 * more step, and every count is recomputed from the steps on each read.
 */
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Runs;

public sealed record RunPlanRequest
{
    public required RequestId Id { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// New entries start ticked, so a fresh plan runs every request.
    /// </summary>
    public bool Checked { get; init; } = true;
}

public sealed class RunPlan
{
    public const int MinimumIterations = 1;
    public const int MaximumIterations = 100;

    public static readonly TimeSpan MaximumDelay = TimeSpan.FromSeconds(10);

    private readonly List<RunPlanRequest> _requests;

    private RunPlan(IEnumerable<RunPlanRequest> requests)
    {
        // The private list lets Check swap entries in place.
        _requests = requests.ToList();
    }

    public static RunPlan Of(CollectionContent content, FolderId? folder)
    {
        ArgumentNullException.ThrowIfNull(content);
        return new RunPlan(InOrder(content, folder));
    }

    public IReadOnlyList<RunPlanRequest> Requests => _requests;

    public IReadOnlyList<RunPlanRequest> Checked =>
        [.. _requests.Where(request => request.Checked)];

    /// <summary>
    /// Checked builds a new list on each read; for example, 4 ticked requests over 3 iterations
    /// give 12 steps.
    /// </summary>
    public int Steps => Checked.Count * Iterations;

    public int Iterations { get; private set; } = MinimumIterations;

    public string? DataFile { get; private set; }

    public TimeSpan Delay { get; private set; } = TimeSpan.Zero;

    public bool StopOnFirstFailure { get; private set; }

    public void Check(RequestId request, bool isChecked)
    {
        // An unknown id is ignored, and with duplicate ids only the first match changes. The entry
        // is swapped for a copy because the record cannot be changed in place.
        var at = _requests.FindIndex(each => each.Id == request);
        if (at >= 0)
            _requests[at] = _requests[at] with { Checked = isChecked };
    }

    public Result Repeat(int iterations)
    {
        // When a data file is set, its row count fixes Iterations, so Repeat refuses to override
        // it.
        if (DataFile is not null)
            return Result.Failure(RunErrors.IterationsOfTheData);
        // Both bounds are allowed: 1 and 100 are accepted, 0 and 101 fail.
        if (iterations < MinimumIterations || iterations > MaximumIterations)
            return Result.Failure(RunErrors.IterationsOutOfRange);
        Iterations = iterations;
        return Result.Success();
    }

    public Result ReadFrom(string path, int rows)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // Each row of the data file becomes one iteration, so the row count replaces any earlier
        // Repeat value.
        if (rows < 1 || rows > IterationData.MaximumRows)
            return Result.Failure(RunErrors.DataRowsOutOfRange);
        DataFile = path;
        Iterations = rows;
        return Result.Success();
    }

    /// <summary>How long to wait between one request and the next.</summary>
    public Result Wait(TimeSpan delay)
    {
        // Zero means no wait, and exactly ten seconds is still accepted.
        if (delay < TimeSpan.Zero || delay > MaximumDelay)
            return Result.Failure(RunErrors.DelayOutOfRange);
        Delay = delay;
        return Result.Success();
    }

    /// <summary>Whether a pass stops at the first request that does not
    /// answer as it should, leaving the rest unrun.</summary>
    public void StopAtTheFirstFailure(bool stop) => StopOnFirstFailure = stop;

    /// <summary>Every request in the Collection, checked, in the order the
    /// Requests list shows them.</summary>
    private static IEnumerable<RunPlanRequest> InOrder(CollectionContent content, FolderId? folder)
    {
        foreach (var item in content.ChildrenOf(folder))
        {
            switch (item)
            {
                case ApiRequest request:
                    yield return new RunPlanRequest
                    {
                        Id = request.Id,
                        Name = request.Name,
                    };
                    break;
                case Folder nested:
                    // A nested folder's requests are yielded where the folder sits, before its
                    // later siblings.
                    foreach (var request in InOrder(content, nested.Id))
                        yield return request;
                    break;
            }
        }
    }
}

public sealed record RunReport
{
    public required DateTimeOffset Started { get; init; }

    public DateTimeOffset? Ended { get; init; }

    public bool Interrupted { get; init; }

    public IReadOnlyList<RunStep> Steps { get; init; } = [];

    /// <summary>
    /// Interrupted steps are left out of Requests, TotalTime and AverageTime, while Passed, Failed
    /// and Errors count only their own outcome.
    /// </summary>
    public int Requests => Counted.Count();

    public int Passed => Steps.Count(step => step.Outcome == RunStepOutcome.Passed);

    public int Failed => Steps.Count(step => step.Outcome == RunStepOutcome.Failed);

    public int Errors => Steps.Count(step => step.Outcome == RunStepOutcome.Error);

    public TimeSpan TotalTime => Counted.Aggregate(TimeSpan.Zero, (total, step) => total + step.Duration);

    /// <summary>
    /// For example, 3 counted steps that took 900 ms in all average 300 ms. An empty report gives
    /// zero instead of dividing by zero.
    /// </summary>
    public TimeSpan AverageTime => Requests == 0 ? TimeSpan.Zero : TotalTime / Requests;

    /// <summary>
    /// Steps are grouped by iteration number, lowest first.
    /// </summary>
    public IReadOnlyList<IGrouping<int, RunStep>> Iterations =>
        [.. Steps.GroupBy(step => step.Iteration).OrderBy(group => group.Key)];

    private IEnumerable<RunStep> Counted => Steps.Where(step => step.Outcome != RunStepOutcome.Interrupted);

    public RunReport With(RunStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        // The new report gets a new step list with the step appended, and this report keeps its
        // own list.
        return this with { Steps = [.. Steps, step] };
    }
}
