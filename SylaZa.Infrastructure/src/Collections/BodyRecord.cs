/*
 * Immutable request-body shape in which every property is nullable; Fields holds RowRecord rows
 * and Parts holds PartRecord entries.
 */
namespace SylaZa.Infrastructure.Collections;

internal sealed record BodyRecord
{
    public string? Type { get; init; }

    public string? Text { get; init; }

    public RowRecord[]? Fields { get; init; }

    public PartRecord[]? Parts { get; init; }

    public string? Path { get; init; }

    public string? ContentType { get; init; }

    public string? Query { get; init; }

    public string? Variables { get; init; }
}
