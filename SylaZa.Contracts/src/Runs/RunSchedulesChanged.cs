namespace SylaZa.Contracts.Runs;

/// <summary>
/// <see cref="ScheduleId"/> is null when the source can only say "something
/// changed" (a source filtering by scope needs the row to know).
/// </summary>
public sealed record RunSchedulesChanged
{
    /// <summary>
    /// A null id means every row may have changed, so listeners must reload the whole list.
    /// </summary>
    public Guid? ScheduleId { get; init; }

    public required int Unseen { get; init; }
}
