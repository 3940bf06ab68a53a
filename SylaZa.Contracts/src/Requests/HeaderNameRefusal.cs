namespace SylaZa.Contracts.Requests;

/// <summary>
/// Why no header row may keep a name — null when none does.
/// The character that fails, and where the first of them sits.
/// </summary>
public sealed record HeaderNameRefusal
{
    /// <summary>
    /// Only the first failing character is kept, even when several rows fail.
    /// </summary>
    public required string Character { get; init; }

    public required int Position { get; init; }
}
