using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Runs;

/// <summary>
/// What the previous step answered, fed back into the next one — the piece
/// that lets "log in, then hit this with the token" exist at all.
/// </summary>
public sealed record RunStepResult
{
    public required int Iteration { get; init; }

    /// <summary>
    /// Several steps can share a request across iterations, so pairing this with Iteration is what
    /// tells one step's result from another's.
    /// </summary>
    public required Guid RequestId { get; init; }

    public required string Name { get; init; }

    public required RequestMethod Method { get; init; }

    public required RunStepOutcome Outcome { get; init; }

    /// <summary>
    /// Answered or Failed alike: a 500 still hands the next step
    /// <c>response.status</c>.
    /// </summary>
    public required Sending.SendAnswer Answer { get; init; }

    /// <summary>
    /// Time spent on this step only; the reported outcome does not depend on it.
    /// </summary>
    public required TimeSpan Duration { get; init; }

    /// <summary>
    /// Null when the step left no history entry to link back to.
    /// </summary>
    public Guid? HistoryEntry { get; init; }

    /// <summary>
    /// The data row this iteration drew — zero pairs with no data file,
    /// so a step's <c>{{name}}</c> tokens resolve identically across a
    /// scheduled run's "Nx iterations" and a config with no csv at all.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, string>> Data { get; init; }
        = Array.Empty<KeyValuePair<string, string>>();
}
