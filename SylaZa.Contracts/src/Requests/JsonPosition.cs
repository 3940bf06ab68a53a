/*
 * Immutable records for a required line-and-column position and one wrapped saved request.
 */
namespace SylaZa.Contracts.Requests;

public sealed record JsonPosition
{
    public required int Line { get; init; }
    public required int Column { get; init; }
}

public sealed record RequestAnswer
{
    public SavedRequest Request { get; init; }
}
