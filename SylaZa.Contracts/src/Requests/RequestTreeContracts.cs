namespace SylaZa.Contracts.Requests;

public enum TreeItemKind
{
    Folder = 0,
    Request = 1,
}

// Bounds of the collection tree's folders and requests.
public static class TreeItemLimits
{
    public const int FolderNameMaximumLength = 100;
    /// <summary>
    /// Twice the folder cap; neither cap matches the 60 of collection and environment names.
    /// </summary>
    public const int RequestNameMaximumLength = 200;
    public const int MaximumDepth = 6;
}
