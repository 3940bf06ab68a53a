namespace SylaZa.Contracts.Requests;

/// <summary>
/// A folder's authored credentials, with where they were authored.
/// <c>FolderId</c> is null for the project's own band, which has no folder to name.
/// </summary>
public sealed record InheritedAuthRow
{
    /// <summary>
    /// Defaults to AuthDraft.None when a row is built without credentials.
    /// </summary>
    public AuthDraft Auth { get; init; } = AuthDraft.None;

    /// <summary>
    /// Null marks the project's own band; there is no folder to name.
    /// </summary>
    public Guid? FolderId { get; init; }

    public string? FolderName { get; init; }
}
