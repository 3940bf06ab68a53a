namespace SylaZa.Contracts.Requests;

/// <summary>
/// One authored header on the walk-up, with where it was authored.
/// <c>FolderId</c> is null for a header served as authored — the request's own and
/// every fork's own, which no folder names.
/// </summary>
public sealed record InheritedHeaderRow
{
    public required string Name { get; init; }

    public required string Value { get; init; }

    /// <summary>
    /// Starts as an empty string, though the type still admits null.
    /// </summary>
    public string? Description { get; init; } = string.Empty;

    /// <summary>
    /// Null for the request's own headers and each fork's own, served as authored; otherwise the
    /// folder that authored it.
    /// </summary>
    public Guid? FolderId { get; init; }

    public string? FolderName { get; init; }
}
