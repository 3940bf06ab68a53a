using System.Runtime.CompilerServices;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using RunStepOutcome = SylaZa.Contracts.Runs.RunStepOutcome;

namespace SylaZa.Application.Runs;

/// <summary>
/// The collection runner: sends every checked request of the collection (or of one folder) in the
/// order the tree shows them, once per iteration, each through the single send, and streams one
/// progress item per step with the run's totals so far.
/// </summary>
/// <remarks>
/// A data file that cannot be read is the run's only progress, a refusal, and nothing is sent.
/// The command's Stop ends the run between steps; a step cut short by it is reported as
/// interrupted and is the last one. The caller's own token ends the stream as a cancellation.
/// </remarks>
internal sealed class RunCollectionHandler : IStreamCommandHandler<RunCollection, RunProgress>
{
    private readonly IDispatcher _dispatcher;
    private readonly IterationDataReader _data;
    private readonly RunRecords _records;
    private readonly ICollectionContentRepository _contents;
    private readonly ISecretStore _store;
    private readonly SavedProjectSecrets _secrets;
    private readonly TimeProvider _clock;

    public RunCollectionHandler(IDispatcher dispatcher, IterationDataReader data, RunRecords records, ICollectionContentRepository contents, ISecretStore store, SavedProjectSecrets secrets, TimeProvider clock)
    {
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _data = data ?? throw new ArgumentNullException(nameof(data));
        _records = records ?? throw new ArgumentNullException(nameof(records));
        _contents = contents ?? throw new ArgumentNullException(nameof(contents));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    }

    public async IAsyncEnumerable<RunProgress> Handle(RunCollection command, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        using var stopping = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, command.Stop);
        var stop = stopping.Token;
        var runId = command.RunId ?? Guid.NewGuid();

        // One reading of the collection and its secrets for the whole run, shared by every send
        // and its scripts; what a step saves drops the cached reading, so the next step reads it.
        var readings = new SendReadings(_contents, _store, _secrets);

        (IterationData? Data, IterationDataRefusal? Refusal, CollectionContent Content) read;
        try
        {
            read = await ReadAsync(command, readings, stop).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (command.Stop.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // Stopped before the first step: there is nothing to report.
            yield break;
        }

        var (data, refusal, content) = read;
        if (refusal is not null)
        {
            yield return new RunProgress { Refusal = refusal, Totals = RunTotals.None, Planned = 0 };
            yield break;
        }

        // With a data file its rows are the iterations, and the count asked for does not apply.
        var iterations = Math.Max(data?.Count ?? command.Iterations, 0);
        var plan = RunPlan.Of(content, command.FolderId is { } folder ? new FolderId(folder) : null);
        foreach (var left in command.Unchecked)
        {
            plan.Check(new RequestId(left), false);
        }

        var steps = plan.Checked;
        var planned = steps.Count * iterations;
        var saved = content.Requests.ToDictionary(request => request.Id);
        var variables = new RunVariables();
        var totals = new Totals();
        var first = true;

        for (var iteration = 0; iteration < iterations; iteration++)
        {
            var row = data?.Rows[iteration];
            foreach (var entry in steps)
            {
                var request = saved[entry.Id];
                // The pause goes between requests, never before the first.
                if (!first && command.Delay > TimeSpan.Zero && !await WaitAsync(command.Delay, stop).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield break;
                }

                first = false;
                cancellationToken.ThrowIfCancellationRequested();
                if (command.Stop.IsCancellationRequested)
                {
                    yield break;
                }

                var draft = SavedDrafts.Of(request);
                var inRun = new SendingInRun
                {
                    Iteration = iteration,
                    IterationCount = iterations,
                    RequestName = request.Name,
                    Variables = variables,
                    Data = row!,
                    Readings = readings,
                };
                var began = _clock.GetTimestamp();
                var answer = await SendAsync(new SendRequest(draft) { CollectionId = command.CollectionId, RequestId = request.Id.Value, InRun = inRun }, stop).ConfigureAwait(false);
                var duration = _clock.GetElapsedTime(began);
                cancellationToken.ThrowIfCancellationRequested();

                // A step that got no answer because the run was stopped under it was cut short,
                // not failed.
                var outcome = answer is null || answer.Response is null && command.Stop.IsCancellationRequested
                    ? RunStepOutcome.Interrupted
                    : OutcomeOf(answer);
                answer ??= SendAnswer.Failed(FailureTranslation.ToContract(SendFailure.Cancelled()));

                var step = new RunStepResult
                {
                    Iteration = iteration,
                    RequestId = request.Id.Value,
                    Name = request.Name,
                    Method = draft.Method,
                    Outcome = outcome,
                    Answer = command.WithResponses ? answer : WithoutTheResponse(answer),
                    Duration = duration,
                    HistoryEntry = inRun.HistoryEntry,
                    Data = row?.Texts ?? [],
                };
                totals.Add(step, iteration);
                _records.Add(runId, step);
                yield return new RunProgress { Step = step, Totals = totals.Now, Planned = planned };

                if (outcome is RunStepOutcome.Interrupted || command.StopOnFirstFailure && outcome is not RunStepOutcome.Passed)
                {
                    yield break;
                }
            }
        }
    }

    /// <summary>The data file's rows, when the run has one, and the collection's content.</summary>
    private async Task<(IterationData? Data, IterationDataRefusal? Refusal, CollectionContent Content)> ReadAsync(RunCollection command, SendReadings readings, CancellationToken stop)
    {
        IterationData? data = null;
        if (!string.IsNullOrEmpty(command.DataFile))
        {
            var (rows, refusal) = await _data.ReadAsync(command.DataFile, stop).ConfigureAwait(false);
            if (refusal is not null)
            {
                return (null, refusal, null!);
            }

            data = rows;
        }

        var content = (await readings.Contents.ReadAsync(new SavedProjectId(command.CollectionId), stop).ConfigureAwait(false)).Content;
        return (data, null, content);
    }

    /// <summary>The answer of one send, or null when the run's Stop cancelled it on the way.</summary>
    private async Task<SendAnswer?> SendAsync(SendRequest send, CancellationToken stop)
    {
        try
        {
            return await _dispatcher.SendAsync(send, stop).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>Waits the pause between two requests; false when the run was stopped meanwhile.</summary>
    private async Task<bool> WaitAsync(TimeSpan delay, CancellationToken stop)
    {
        try
        {
            await Task.Delay(delay, _clock, stop).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            return false;
        }
    }

    /// <summary>
    /// A response passes when every assertion and every script test held; a step with no response
    /// (not sent, or no answer from the server) is an error.
    /// </summary>
    private static RunStepOutcome OutcomeOf(SendAnswer answer) => answer.Response is { } response
        ? response.Assertions.All(assertion => assertion.Passed) && response.Tests.All(test => test.Passed)
            ? RunStepOutcome.Passed
            : RunStepOutcome.Failed
        : RunStepOutcome.Error;

    /// <summary>The answer without the response's headers and body, kept only when the run asks for responses.</summary>
    private static SendAnswer WithoutTheResponse(SendAnswer answer) => answer.Response is { } response
        ? answer with { Response = response with { Headers = [], BodyText = null, HtmlPreview = null } }
        : answer;

    /// <summary>
    /// The run's totals as the steps come in. Interrupted steps count toward no total or time, as
    /// in <see cref="RunReport"/>.
    /// </summary>
    private sealed class Totals
    {
        private int _steps;
        private int _iterations;
        private int _requests;
        private int _passed;
        private int _failed;
        private int _errors;
        private TimeSpan _time;

        public RunTotals Now => new()
        {
            Steps = _steps,
            Iterations = _iterations,
            Requests = _requests,
            Passed = _passed,
            Failed = _failed,
            Errors = _errors,
            TotalTime = _time,
            AverageTime = _requests == 0 ? TimeSpan.Zero : _time / _requests,
        };

        public void Add(RunStepResult step, int iteration)
        {
            _steps++;
            // Iterations are zero-based and run in order, so the one in hand tells how many began.
            _iterations = Math.Max(_iterations, iteration + 1);
            if (step.Outcome is RunStepOutcome.Interrupted)
            {
                return;
            }

            _requests++;
            _time += step.Duration;
            switch (step.Outcome)
            {
                case RunStepOutcome.Passed:
                    _passed++;
                    break;
                case RunStepOutcome.Failed:
                    _failed++;
                    break;
                default:
                    _errors++;
                    break;
            }
        }
    }
}
