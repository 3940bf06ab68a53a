/*
 * Keeps saved run schedules in memory, gives each one a one-shot timer, and runs its collection
 * through a dispatcher when that timer fires or when RunNow asks. The schedules are read from the
 * repository once, and every public method waits for that read before touching them. One gate
 * semaphore guards the schedule list. Work done under the gate ends in a snapshot copy, which is
 * saved after the gate is released; a change counter stops an older snapshot from overwriting a
 * newer one. Runs of one collection go one at a time through a per-collection lane. Each finished
 * run is kept in the reports store, recorded on its schedule and saved, and then followers are
 * told and Ended is raised.
 */
using System.Collections.Immutable;
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SylaZa.Application.Runs;

/// <summary>Saved schedules and the runs the desktop makes on them.</summary>
public sealed class RunScheduler : IDisposable
{
    /// <summary>
    /// Each run gets a fresh async scope from this factory, and the dispatcher is resolved from
    /// that scope.
    /// </summary>
    private readonly IServiceScopeFactory _scopes;
    private readonly IRunScheduleRepository _repository;
    private readonly IScheduledRunReports _reports;
    private readonly TimeProvider _clock;
    private readonly ILogger<RunScheduler> _log;
    /// <summary>
    /// The construction time: the schedules loaded at start are armed for their next time after
    /// this instant, not after the read finishes.
    /// </summary>
    private readonly DateTimeOffset _opened;

    /// <summary>
    /// Guards _schedules and the state of every schedule in it. It is held only for in-memory work;
    /// repository reads and writes, report stores and runs all happen outside it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Puts repository writes in a row, so snapshots are written one at a time and _saved is
    /// compared and set without races.
    /// </summary>
    private readonly SemaphoreSlim _saving = new(1, 1);
    /// <summary>
    /// Cancelled by Dispose; it ends the initial read, any waits on the gate or lanes, and runs
    /// under way in the dispatcher stream.
    /// </summary>
    private readonly CancellationTokenSource _stopping = new();
    private readonly List<RunSchedule> _schedules = [];
    /// <summary>
    /// Holds at most one timer per schedule. It has its own lock because Dispose clears it without
    /// taking the gate.
    /// </summary>
    private readonly Dictionary<RunScheduleId, ITimer> _timers = [];
    /// <summary>
    /// One single-count semaphore per collection, so runs of the same collection never overlap.
    /// Lanes are created on demand and never removed.
    /// </summary>
    private readonly Dictionary<SavedProjectId, SemaphoreSlim> _lanes = [];
    /// <summary>
    /// Callbacks per collection, guarded by locking the dictionary itself.
    /// </summary>
    private readonly Dictionary<Guid, List<Action<Guid?>>> _followers = [];
    private readonly Lock _starting = new();
    /// <summary>
    /// Incremented under _gate once per snapshot. _saved is the highest change already written and
    /// is only touched under _saving.
    /// </summary>
    private long _changes;
    private long _saved;
    /// <summary>
    /// The read task shared by Start and StartAsync; whichever of them comes first creates it,
    /// under _starting.
    /// </summary>
    private Task? _started;

    /// <summary>Opens a scheduler that asks <paramref name="scopes"/> for a dispatcher for each run,
    /// reading schedules from <paramref name="repository"/> and writing reports into
    /// <paramref name="reports"/>.</summary>
    public RunScheduler
        (
            IServiceScopeFactory scopes,
            IRunScheduleRepository repository,
            IScheduledRunReports reports,
            TimeProvider clock,
            ILogger<RunScheduler> log
        )
    {
        ArgumentNullException.ThrowIfNull(scopes);
        ArgumentNullException.ThrowIfNull(repository);
        ArgumentNullException.ThrowIfNull(reports);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);

        _scopes = scopes;
        _repository = repository;
        _reports = reports;
        _clock = clock;
        _log = log;
        // Loaded schedules are armed from this instant. If a schedule's next time has already
        // passed, its wait is clamped to zero and it fires at once.
        _opened = clock.GetUtcNow();
    }

    /// <summary>Tells of every scheduled run that has ended, after it has been kept.</summary>
    public event Action<ScheduledRunEnded>? Ended;

    /// <summary>Calls <paramref name="changed"/> whenever the collection's schedules change — with the
    /// schedule when one of them ran — until the returned token is disposed.</summary>
    public IDisposable Follow(Guid collection, Action<Guid?> changed)
    {
        ArgumentNullException.ThrowIfNull(changed);

        // The same callback may be added more than once. Disposing one token removes one
        // occurrence, because List.Remove drops only the first match.
        lock (_followers)
        {
            if (!_followers.TryGetValue(collection, out var followers))
                _followers[collection] = followers = [];

            followers.Add(changed);
        }

        return new Following(this, collection, changed);
    }

    /// <summary>Reads the saved schedules in the background, once.</summary>
    public void Start()
    {
        // Task.Run keeps the synchronous start of ReadAsync off the caller's thread. If the read
        // fails, _started stays faulted, and every later StartAsync throws that failure.
        lock (_starting)
            _started ??= Task.Run(ReadAsync);
    }

    /// <summary>Waits until the saved schedules are read — or <paramref name="cancellationToken"/>
    /// is cancelled.</summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        lock (_starting)
            _started ??= ReadAsync();

        // The token cancels only this wait; the read itself goes on until Dispose.
        return _started.WaitAsync(cancellationToken);
    }

    /// <summary>The schedules of <paramref name="collection"/>, in the order they were made.</summary>
    public async Task<IReadOnlyList<RunScheduleSummary>> ListAsync(Guid collection, CancellationToken cancellationToken)
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var now = _clock.GetUtcNow();
            var summaries = new List<RunScheduleSummary>();
            // The order is list order: schedules read from the repository first, then created ones
            // appended.
            foreach (var schedule in _schedules.Where(schedule => schedule.Collection.Value == collection))
                summaries.Add(RunScheduleTranslation.ToContract(schedule, now, _clock.LocalTimeZone));

            return summaries;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Makes, changes, pauses or takes away a saved schedule.</summary>
    public async Task<ScheduleRunsAnswer> ChangeAsync(ScheduleRuns command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        RunSchedule? removed = null;
        ScheduleRunsAnswer answer;
        Kept? kept;
        try
        {
            answer = Change(command, out removed);
            // The snapshot is taken inside the gate, so it holds exactly this change. A refused
            // command changed nothing, so nothing is saved or told.
            kept = answer.Refusal is null ? Snapshot() : null;
        }
        finally
        {
            _gate.Release();
        }

        if (kept is not null)
            await SaveAsync(kept, cancellationToken).ConfigureAwait(false);

        // Uses no cancellation, so the removed schedule's reports are dropped even when the
        // caller's token is cancelled after the save.
        if (removed is not null)
            await _reports.ForgetAsync(removed.Collection, removed.Id, CancellationToken.None).ConfigureAwait(false);

        if (answer.Refusal is null)
            Tell(command.CollectionId, schedule: null);

        return answer;
    }

    /// <summary>The finished runs of the collection's schedules that have not yet been seen.</summary>
    public async Task<int> UnseenAsync(Guid collection, CancellationToken cancellationToken)
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var total = 0;
            foreach (var schedule in _schedules)
            {
                if (schedule.Collection.Value == collection)
                    total += schedule.Unseen;
            }

            return total;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>One page of the runs the schedule has recorded, newest first.</summary>
    public async Task<ScheduledRunsPage> ListRunsAsync
        (
            Guid collection,
            Guid schedule,
            int from,
            int count,
            CancellationToken cancellationToken
        )
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var found = _schedules.FirstOrDefault(each => each.Collection.Value == collection && each.Id.Value == schedule);
            if (found is null)
                return new ScheduledRunsPage { Runs = [], Total = 0 };

            // Runs are stored oldest first, so the page reads them from the end. With 10 runs,
            // from 3 and count 5: start 3, takes min(5, 7) = 5, and the indexes read are 6, 5, 4,
            // 3, 2.
            var runs = found.Runs;
            var start = Math.Max(0, from);
            // A start past the end or a negative count gives takes 0: an empty page that still
            // carries Total.
            var takes = Math.Max(0, Math.Min(count, runs.Count - start));
            var page = new ScheduledRunSummary[takes];
            for (var index = 0; index < takes; index++)
                page[index] = RunScheduleTranslation.ToContract(runs[runs.Count - 1 - start - index]);

            return new ScheduledRunsPage { Runs = page, Total = runs.Count };
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Starts a run of the schedule now, on top of its plan — already running or not.</summary>
    public void RunNow(Guid collection, Guid schedule) =>
        _ = RunAsync(new SavedProjectId(collection), new RunScheduleId(schedule));

    /// <summary>Marks every finished run of the collection's schedules as seen.</summary>
    public async Task SeeAsync(Guid collection, CancellationToken cancellationToken)
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        var any = false;
        Kept? kept = null;
        try
        {
            foreach (var schedule in _schedules.Where(schedule => schedule.Collection.Value == collection))
                any |= schedule.See();

            kept = any ? Snapshot() : null;
        }
        finally
        {
            _gate.Release();
        }

        // Saving and telling happen only when some schedule actually changed.
        if (kept is not null)
        {
            await SaveAsync(kept, cancellationToken).ConfigureAwait(false);
            Tell(collection, null);
        }
    }

    /// <summary>Takes away the schedules of a collection — all of its folders, or just <paramref name="folders"/>
    /// when it is not <see langword="null"/> — and any run of theirs still under way.</summary>
    public async Task ForgetAsync(Guid collection, IReadOnlyCollection<Guid>? folders, CancellationToken cancellationToken)
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        Kept? kept = null;
        List<RunSchedule> removed;
        try
        {
            // With folders given, only schedules whose folder is in the set are taken; schedules
            // with no folder are kept.
            removed = _schedules
                .Where(schedule => schedule.Collection.Value == collection
                                && (folders is null || schedule.Folder is { } folder && folders.Contains(folder.Value)))
                .ToList();

            foreach (var schedule in removed)
            {
                _schedules.Remove(schedule);
                // Disarming stops future firings. A run already under way goes on, but KeepAsync
                // then finds no schedule and drops its report.
                Disarm(schedule.Id);
            }

            kept = removed.Count > 0 ? Snapshot() : null;
        }
        finally
        {
            _gate.Release();
        }

        if (kept is not null)
            await SaveAsync(kept, cancellationToken).ConfigureAwait(false);

        // With no folders, the whole collection's reports are forgotten, whether or not any
        // schedule was removed.
        if (folders is null)
            await _reports.ForgetAsync(new SavedProjectId(collection), cancellationToken).ConfigureAwait(false);
        else
        {
            foreach (var schedule in removed)
                await _reports.ForgetAsync(schedule.Collection, schedule.Id, cancellationToken).ConfigureAwait(false);
        }

        if (removed.Count > 0)
            Tell(collection, null);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Cancelling first makes firings and runs that are in flight stop waiting. Then every
        // timer is disposed under the timers lock.
        _stopping.Cancel();
        lock (_timers)
        {
            foreach (var timer in _timers.Values)
                timer.Dispose();

            _timers.Clear();
        }
    }

    private async Task ReadAsync()
    {
        // The repository read happens before the gate is taken; only the merge into the list is
        // done under it.
        var read = await _repository.ReadAsync(_stopping.Token).ConfigureAwait(false);
        await _gate.WaitAsync(_stopping.Token).ConfigureAwait(false);
        try
        {
            _schedules.AddRange(read);
            // Public methods await StartAsync before changing the list, so at this point it holds
            // only the schedules that were read.
            foreach (var schedule in _schedules)
                Arm(schedule, _opened);
        }
        finally
        {
            _gate.Release();
        }
    }

    private ScheduleRunsAnswer Change(ScheduleRuns command, out RunSchedule? removed)
    {
        removed = null;
        var at = _clock.GetUtcNow();
        var collection = new SavedProjectId(command.CollectionId);

        if (command.Action is ScheduleRunsAction.Create)
        {
            // Counts by SavedProjectId equality across every schedule of the collection, paused
            // ones included.
            if (_schedules.Count(schedule => schedule.Collection == collection) >= RunSchedule.MaximumPerCollection)
                return ScheduleRunsAnswer.Refused(RunScheduleRefusal.TooMany);

            var plan = PlanOf(command);
            // The plan validates itself; its refusal is translated into the contract's refusal.
            if (plan.Refusal() is { } refusal)
                return ScheduleRunsAnswer.Refused(RunScheduleTranslation.RefusalOf(refusal));

            var schedule = RunSchedule.Create
            (
                new RunScheduleId(Guid.NewGuid()),
                collection,
                command.FolderId is { } folder ? new FolderId(folder) : null,
                command.Name,
                EnvironmentOf(command),
                plan,
                RunScheduleTranslation.ToDomain(command.Interval, command.DailyAt),
                at
            );
            _schedules.Add(schedule);
            Arm(schedule, at);

            return ScheduleRunsAnswer.Made(schedule.Id.Value);
        }

        var existing = _schedules.FirstOrDefault(each => each.Collection == collection && each.Id.Value == command.ScheduleId);
        if (existing is null)
            return ScheduleRunsAnswer.Refused(RunScheduleRefusal.NotFound);

        switch (command.Action)
        {
            case ScheduleRunsAction.Change:
                var changed = PlanOf(command);
                if (changed.Refusal() is { } diagnosis)
                    return ScheduleRunsAnswer.Refused(RunScheduleTranslation.RefusalOf(diagnosis));

                // A blank name keeps the old name. The environment is always replaced, so a
                // command without an environment id clears it.
                existing.Change
                (
                    string.IsNullOrWhiteSpace(command.Name) ? existing.Name : command.Name,
                    EnvironmentOf(command),
                    changed,
                    RunScheduleTranslation.ToDomain(command.Interval, command.DailyAt),
                    at
                );
                break;

            case ScheduleRunsAction.Pause:
                existing.Pause();
                break;

            case ScheduleRunsAction.Resume:
                existing.Resume(at);
                break;

            // Any action other than Create, Change, Pause or Resume removes the schedule. The
            // caller then forgets its reports outside the gate.
            default:
                _schedules.Remove(existing);
                Disarm(existing.Id);
                removed = existing;
                return ScheduleRunsAnswer.Made(existing.Id.Value);
        }

        // Arm always disarms first, so the old timer is replaced, or stays cancelled when
        // NextAfter gives no time.
        Arm(existing, at);
        return ScheduleRunsAnswer.Made(existing.Id.Value);
    }

    private void Arm(RunSchedule schedule, DateTimeOffset after)
    {
        Disarm(schedule.Id);
        // No next time means no timer at all; the schedule then waits for a later Arm.
        if (schedule.NextAfter(after, _clock.LocalTimeZone) is not { } next)
            return;

        var id = schedule.Id;
        var collection = schedule.Collection;
        // The wait is measured against the current clock and clamped at zero, so an overdue time
        // fires at once. The infinite period makes the timer one-shot, and FireAsync arms the next
        // one.
        var wait = next - _clock.GetUtcNow();
        lock (_timers)
            _timers[id] = _clock.CreateTimer(_ => _ = FireAsync(collection, id, next), null,
                wait < TimeSpan.Zero ? TimeSpan.Zero : wait, Timeout.InfiniteTimeSpan);
    }

    private void Disarm(RunScheduleId id)
    {
        lock (_timers)
        {
            if (_timers.Remove(id, out var timer))
                timer.Dispose();
        }
    }

    private async Task FireAsync(SavedProjectId collection, RunScheduleId id, DateTimeOffset due)
    {
        try
        {
            await _gate.WaitAsync(_stopping.Token).ConfigureAwait(false);
            try
            {
                var schedule = _schedules.FirstOrDefault(schedule => schedule.Id == id);
                // A schedule that was removed or paused between arming and firing does not run and
                // is not re-armed.
                if (schedule is null || !schedule.Enabled)
                    return;

                var now = _clock.GetUtcNow();
                // The re-arm happens before the run, from the later of due and now. A timer that
                // fires early (due > now) cannot pick the same time again, and one that fires late
                // at 10:00:02 for 10:00 arms from 10:00:02.
                Arm(schedule, due > now ? due : now);
            }
            finally
            {
                _gate.Release();
            }

            // The run happens after the gate is released; it waits only for the collection's lane.
            await RunAsync(collection, id).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_stopping.IsCancellationRequested)
        {
            // The scheduler is stopping.
        }
    }

    private async Task RunAsync(SavedProjectId collection, RunScheduleId id)
    {
        var lane = LaneOf(collection);
        try
        {
            // RunNow may come before the read has finished, so the run waits for it first.
            await StartAsync(_stopping.Token).ConfigureAwait(false);
            await lane.WaitAsync(_stopping.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_stopping.IsCancellationRequested)
        {
            // The lane was not taken here, so returning without releasing it is correct.
            return;
        }

        try
        {
            var run = await PlanOfAsync(collection, id).ConfigureAwait(false);
            // Null means the schedule was removed while the run waited in the lane; nothing is run
            // or recorded.
            if (run is null)
                return;

            var started = _clock.GetUtcNow();
            ScheduledRunReport report;
            try
            {
                // Any failure not caused by stopping becomes an interrupted report with no steps,
                // and that report is still kept.
                report = await RunAsync(collection, run.Value).ConfigureAwait(false);
            }
            catch (Exception error) when (!_stopping.IsCancellationRequested)
            {
                RunSchedulerLog.RunFailed(_log, id.Value, error);
                report = new ScheduledRunReport { Started = started, Ended = _clock.GetUtcNow(), Interrupted = true };
            }

            await KeepAsync(collection, id, report).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_stopping.IsCancellationRequested)
        {
            // The scheduler is stopping.
        }
        catch (Exception error)
        {
            // Failures while keeping or saving are logged, so they never escape the discarded run
            // task.
            RunSchedulerLog.RunNotKept(_log, id.Value, error);
        }
        finally
        {
            // Reached only after the lane was acquired, so every acquire is paired with a release.
            lane.Release();
        }
    }

    private async Task<(RunCollection, EnvironmentId?)?> PlanOfAsync(SavedProjectId collection, RunScheduleId id)
    {
        await _gate.WaitAsync(_stopping.Token).ConfigureAwait(false);
        try
        {
            var schedule = _schedules.FirstOrDefault(schedule => schedule.Id == id);
            if (schedule is null)
                return null;

            // The plan is copied into the contract under the gate, so later changes to the
            // schedule don't reach a run that has started.
            return
            (
                new RunCollection
                {
                    CollectionId = collection.Value,
                    FolderId = schedule.Folder?.Value,
                    Unchecked = schedule.Plan.Unchecked.Select(request => request.Value).ToHashSet(),
                    Iterations = schedule.Plan.Iterations,
                    DataFile = schedule.Plan.DataFile,
                    Delay = schedule.Plan.Delay,
                    StopOnFirstFailure = schedule.Plan.StopOnFirstFailure
                },
                schedule.Environment
            );
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<ScheduledRunReport> RunAsync(SavedProjectId collection, (RunCollection, EnvironmentId?) run)
    {
        var started = _clock.GetUtcNow();
        var steps = new List<RunStepResult>();
        var totals = RunTotals.None;
        var interrupted = false;
        IterationDataRefusal? refusal = null;

        // The scope lives for the whole stream and is disposed with the dispatcher when the run
        // ends.
        await using var scope = _scopes.CreateAsyncScope();
        var dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();

        // The environment contents are held for the length of the stream and disposed after it.
        using var contents = ScheduledEnvironmentContents.Use(collection, run.Item2);
        await foreach (var progress in dispatcher.Stream(run.Item1, _stopping.Token).ConfigureAwait(false))
        {
            if (progress.Step is { } step)
            {
                steps.Add(step);
                // Only the last step counts: an error step followed by a passing one leaves
                // interrupted false.
                interrupted = step.Outcome is Contracts.Runs.RunStepOutcome.Error;
            }
            // The first refusal seen is kept, while the totals are those of the last progress.
            refusal ??= progress.Refusal;
            totals = progress.Totals;
        }

        return new ScheduledRunReport
        {
            Started = started,
            Ended = _clock.GetUtcNow(),
            Interrupted = interrupted,
            Steps = steps,
            Refusal = refusal,
            Totals = totals
        };
    }

    private async Task KeepAsync(SavedProjectId collection, RunScheduleId id, ScheduledRunReport report)
    {
        var reportKept = true;
        try
        {
            // The report is stored outside the gate with no cancellation. If that fails, the run
            // is still recorded, but marked incomplete.
            await _reports.KeepAsync(collection, id, report, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception error)
        {
            RunSchedulerLog.ReportNotKept(_log, id.Value, error);
            reportKept = false;
        }

        (ScheduledRunEnded Ended, IReadOnlyList<ScheduledRun> Dropped)? recorded = null;
        Kept? kept = null;
        // No cancellation here, so a finished run is always recorded once its report has been
        // handled.
        await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            var schedule = _schedules.FirstOrDefault(schedule => schedule.Id == id);
            if (schedule is not null)
            {
                recorded = Record(collection, schedule, report, reportKept);
                kept = Snapshot();
            }
        }
        finally
        {
            _gate.Release();
        }

        // The schedule was removed while running, so its reports, including the one just stored,
        // are forgotten.
        if (recorded is null || kept is null)
        {
            await _reports.ForgetAsync(collection, id, CancellationToken.None).ConfigureAwait(false);
            return;
        }

        var (ended, dropped) = recorded.Value;
        try
        {
            // A failed save is only logged, so followers and Ended still hear of the run.
            await SaveAsync(kept, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception error)
        {
            RunSchedulerLog.SchedulesNotSaved(_log, error);
        }

        // Runs that Record pushed out lose their stored reports, matched by their start time.
        if (dropped.Count > 0)
            await _reports.ForgetAsync(collection, id, dropped.Select(run => run.Started).ToArray(), CancellationToken.None).ConfigureAwait(false);

        Tell(collection.Value, id.Value);
        Ended?.Invoke(ended);
    }

    private static (ScheduledRunEnded Ended, IReadOnlyList<ScheduledRun> Dropped) Record
        (
            SavedProjectId collection,
            RunSchedule schedule,
            ScheduledRunReport report,
            bool reportKept
        )
    {
        // The last run before this one, used for Recovered: this run must succeed and the previous
        // one must exist and have failed.
        var before = schedule.Last;
        var run = new ScheduledRun
        {
            Started = report.Started,
            Ended = report.Ended,
            Requests = report.Totals.Requests,
            Passed = report.Totals.Passed,
            Failed = report.Totals.Failed,
            Errors = report.Totals.Errors,
            Incomplete = report.Interrupted || report.Refusal is not null || !reportKept
        };

        var dropped = schedule.Record(run);
        var ended = new ScheduledRunEnded
        {
            CollectionId = collection.Value,
            ScheduleId = schedule.Id.Value,
            Name = schedule.Name,
            Run = RunScheduleTranslation.ToContract(run),
            Recovered = run.Succeeded && before is { Succeeded: false }
        };

        return (ended, dropped);
    }

    private Kept Snapshot()
    {
        // Copies the schedules so that saving outside the gate never sees later changes. It must
        // be called under the gate, because _changes is incremented without atomics.
        var copies = _schedules.Select(Copy).ToList();
        var change = ++_changes;
        return new(change, copies);
    }

    private async Task SaveAsync(Kept kept, CancellationToken cancellationToken)
    {
        await _saving.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            // Skips snapshots older than the last one written. If change 6 is saved before change
            // 5, _saved becomes 6 and change 5 returns without writing. A failed write leaves
            // _saved as it was.
            if (kept.Change <= _saved)
                return;

            await _repository.SaveAsync(kept.Schedules, cancellationToken).ConfigureAwait(false);
            _saved = kept.Change;
        }
        finally
        {
            _saving.Release();
        }
    }

    private void Tell(Guid collection, Guid? schedule)
    {
        Action<Guid?>[] followers;
        // The list is copied under the lock and the callbacks run outside it, so a callback may
        // follow or stop following without deadlock. Exceptions from a callback reach the caller
        // of Tell.
        lock (_followers)
            followers = _followers.TryGetValue(collection, out var list) ? [.. list] : [];

        foreach (var followed in followers)
            followed(schedule);
    }

    private static RunSchedule Copy(RunSchedule schedule) => RunSchedule.Restore
    (
        schedule.Id,
        schedule.Collection,
        schedule.Folder,
        schedule.Name,
        schedule.Environment,
        schedule.Plan,
        schedule.Interval,
        schedule.Enabled,
        schedule.Since,
        schedule.Runs.ToArray()
    );

    private SemaphoreSlim LaneOf(SavedProjectId collection)
    {
        // Both the lookup and the creation happen under the lock, so each collection gets exactly
        // one lane.
        lock (_lanes)
        {
            if (!_lanes.TryGetValue(collection, out var lane))
            {
                lane = new SemaphoreSlim(1, 1);
                _lanes[collection] = lane;
            }

            return lane;
        }
    }

    private static ScheduledPlan PlanOf(ScheduleRuns command) => new()
    {
        Unchecked = command.Unchecked.Select(request => new RequestId(request)).ToHashSet(),
        Iterations = command.Iterations,
        DataFile = command.DataFile,
        Delay = command.Delay,
        StopOnFirstFailure = command.StopOnFirstFailure
    };

    private static EnvironmentId? EnvironmentOf(ScheduleRuns command) =>
        command.EnvironmentId is { } id ? new EnvironmentId(id) : null;

    /// <summary>
    /// A snapshot paired with the change number given to it by Snapshot.
    /// </summary>
    private sealed record Kept(long Change, IReadOnlyList<RunSchedule> Schedules);

    private sealed class Following(RunScheduler scheduler, Guid collection, Action<Guid?> changed) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            // Interlocked makes a second Dispose a no-op, even when two threads dispose at the
            // same time.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;

            lock (scheduler._followers)
            {
                if (scheduler._followers.TryGetValue(collection, out var followers))
                {
                    followers.Remove(changed);
                    // An empty list is removed, so collections no longer followed leave no entry
                    // behind.
                    if (followers.Count == 0)
                        scheduler._followers.Remove(collection);
                }
            }
        }
    }
}
