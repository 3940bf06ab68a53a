using System.Diagnostics.CodeAnalysis;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Runs;

/// <summary>
/// Creates or deletes the period schedule of the collection's runs.
/// </summary>
/// <remarks>
/// Tuple arguments stay out of a feature's body: three of them say
/// nothing on a call site (which identifier goes where), so they live here and the feature passes
/// structures instead.
/// </remarks>
public sealed record ScheduleRuns : ICommand<ScheduleRunsAnswer>
{
    /// <summary>
    /// Copies every property by hand; a property added to the record must also be added here, or
    /// copies made through this constructor silently drop it.
    /// </summary>
    [SetsRequiredMembers]
    private ScheduleRuns(ScheduleRuns original)
    {
        Action = original.Action;
        CollectionId = original.CollectionId;
        ScheduleId = original.ScheduleId;
        FolderId = original.FolderId;
        Name = original.Name;
        EnvironmentId = original.EnvironmentId;
        Interval = original.Interval;
        DailyAt = original.DailyAt;
        Unchecked = original.Unchecked;
        Iterations = original.Iterations;
        DataFile = original.DataFile;
        Delay = original.Delay;
        StopOnFirstFailure = original.StopOnFirstFailure;
    }

    /// <summary>
    /// Defaults for a new command: a daily interval, no skipped requests and one iteration; Name
    /// starts empty, not null.
    /// </summary>
    public ScheduleRuns()
    {
        Name = string.Empty;
        // Day is the interval a command gets when the caller sets none.
        Interval = RunScheduleInterval.Daily;
        // An empty set means no request is skipped; it is created per instance so commands never
        // share one set.
        Unchecked = new HashSet<Guid>();
        // One iteration unless the caller asks for more.
        Iterations = 1;
    }

    /// <summary>
    /// Required, so every command names whether it schedules or deletes.
    /// </summary>
    public required ScheduleRunsAction Action { get; init; }

    public required Guid CollectionId { get; init; }

    /// <summary>
    /// The schedule a <see cref="ScheduleRunsAction.Remove"/> removes.
    /// </summary>
    public Guid? ScheduleId { get; init; }

    /// <summary>
    /// The folder every schedule this creates starts at.
    /// </summary>
    public Guid? FolderId { get; init; }

    public string Name { get; init; }

    public Guid? EnvironmentId { get; init; }

    public RunScheduleInterval Interval { get; init; }

    public TimeOnly DailyAt { get; init; }

    /// <summary>
    /// The request identities the schedule skips.
    /// </summary>
    public IReadOnlySet<Guid> Unchecked { get; init; }

    public int Iterations { get; init; }

    public string? DataFile { get; init; }

    public TimeSpan Delay { get; init; }

    public bool StopOnFirstFailure { get; init; }
}

/// <summary>
/// Handles <see cref="ScheduleRuns"/>.
/// </summary>
internal sealed class ScheduleRunsHandler : ICommandHandler<ScheduleRuns, ScheduleRunsAnswer>
{
    private readonly RunScheduler _scheduler;

    public ScheduleRunsHandler(RunScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(scheduler);

        _scheduler = scheduler;
    }

    /// <summary>
    /// A null command is rejected before the scheduler sees it; creation and deletion both go
    /// through ChangeAsync.
    /// </summary>
    public Task<ScheduleRunsAnswer> HandleAsync(ScheduleRuns command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        return _scheduler.ChangeAsync(command, cancellationToken);
    }
}
