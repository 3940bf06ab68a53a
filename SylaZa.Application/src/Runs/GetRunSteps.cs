using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Handlers;
using SylaZa.Contracts.Runs;

namespace SylaZa.Application.Runs;

/// <summary>Everything a retained run still has from a given frame (query).</summary>
/// <remarks>
/// How the detail view catches up: a detail that subscribed late asks for the
/// suffix it does not have yet.
/// </remarks>
[NotCountedAsFeature]
public sealed record GetRunSteps(Guid RunId, int From) : IQuery<IReadOnlyList<RunStepResult>>;

/// <summary>The <see cref="GetRunSteps"/> handler (lives in the Application).</summary>
internal sealed class GetRunStepsHandler : IQueryHandler<GetRunSteps, IReadOnlyList<RunStepResult>>
{
    private readonly RunRecords _records;

    public GetRunStepsHandler(RunRecords records)
    {
        ArgumentNullException.ThrowIfNull(records);
        _records = records;
    }

    /// <summary>
    /// The result is read synchronously, so the cancellation token is not consulted.
    /// </summary>
    public Task<IReadOnlyList<RunStepResult>> HandleAsync(GetRunSteps query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // From is a zero-based frame offset: a detail that already holds 3 steps asks with From =
        // 3 to receive steps 3 onward, and asking with 0 returns the full trail.
        return Task.FromResult(_records.StepsOf(query.RunId, query.From));
    }
}
