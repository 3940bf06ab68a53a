namespace SylaZa.Contracts.Requests;

/// <summary>
/// One directory's contents for the host's file-system tree: the items the host
/// injects as a directory is expanded in the collection tree — and nothing more, which is the
/// reason expansion is lazy. <see cref="SylaZa.Contracts.Editing.TreeContents"/> is the
/// same answer without the branch: the startup read, which expands nothing.
/// </summary>
public sealed record TreeBranch
{
    /// <summary>The folder expanded. Null expands the collection root again.</summary>
    public required Guid? Folder { get; init; }

    /// <summary>Files and subfolders, one level deep, in first-appearance order.</summary>
    public required IReadOnlyList<TreeItem> Items { get; init; }
}
