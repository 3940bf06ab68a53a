using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Handlers;
using SylaZa.Contracts.Runs;

namespace SylaZa.Application.Runs;

/// <summary>One request/response pair of a retained run, on demand — the detail view's step panel fetches only the step it opens (query).</summary>
[NotCountedAsFeature]
public sealed record GetRunStep(Guid RunId, int Index) : IQuery<RunStepResult>;

/// <summary>The <see cref="GetRunStep"/> handler (lives in the Application).</summary>
internal sealed class GetRunStepHandler : IQueryHandler<GetRunStep, RunStepResult>
{
    private readonly RunRecords _records;

    public GetRunStepHandler(RunRecords records)
    {
        ArgumentNullException.ThrowIfNull(records);
        _records = records;
    }

    /// <summary>
    /// No await is needed: the step is read synchronously and wrapped in a completed task.
    /// </summary>
    public Task<RunStepResult> HandleAsync(GetRunStep query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The index is passed through unchecked; whatever StepAt does for a missing run or an
        // index out of range reaches the caller unchanged.
        return Task.FromResult(_records.StepAt(query.RunId, query.Index));
    }
}
