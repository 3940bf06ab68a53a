namespace SylaZa.Contracts.Scripts;

/// <summary>
///     Which script something came from: the request's own, the collection's, or a folder's,
///     named by the folder.
/// </summary>
public sealed record ScriptOrigin
{
    /// <summary>The request's own script.</summary>
    public static ScriptOrigin Request { get; } = new() { Kind = ScriptOriginKind.Request };

    /// <summary>The collection's script.</summary>
    public static ScriptOrigin Collection { get; } = new() { Kind = ScriptOriginKind.Collection };

    /// <summary>The kind of scope the script belongs to.</summary>
    public ScriptOriginKind Kind { get; init; }

    /// <summary>The folder's name for a folder's script; null otherwise.</summary>
    public string? FolderName { get; init; }

    /// <summary>The script of the folder named <paramref name="name" />.</summary>
    public static ScriptOrigin OfFolder(string name) => new() { Kind = ScriptOriginKind.Folder, FolderName = name };
}
