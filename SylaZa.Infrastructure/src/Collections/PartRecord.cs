/*
 * Immutable named entry whose other fields stay null when unset.
 */
namespace SylaZa.Infrastructure.Collections;

internal sealed record PartRecord
{
    public string Name { get; init; } = null!;
    public string? Kind { get; init; }
    public string? Value { get; init; }
    /// <summary>
    /// Nullable, so unset is distinct from false.
    /// </summary>
    public bool? Enabled { get; init; }
    public string? ContentType { get; init; }
    public string? Description { get; init; }
}
