/*
 * Immutable record of request settings in which only RequestId is typed non-nullable.
 */
namespace SylaZa.Infrastructure.Collections;

internal sealed record OperationRecord
{
    public string RequestId { get; init; } = null!;
    public string? Key { get; init; }
    public string? Method { get; init; }
    public string? Url { get; init; }
    /// <summary>
    /// Record equality compares these arrays by reference.
    /// </summary>
    public string[]? Query { get; init; }
    public string[]? Headers { get; init; }
    public string? BodySchema { get; init; }
    public string? Auth { get; init; }
}
