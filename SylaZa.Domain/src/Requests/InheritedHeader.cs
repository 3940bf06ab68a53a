namespace SylaZa.Domain.Requests;

/// <summary>A header contributed by a folder above a request: which folder it comes from, by what
/// name, and the header itself.</summary>
public sealed record InheritedHeader
{
    /// <summary>
    /// The header is required, while the folder and its name may be left unset.
    /// </summary>
    public required KeyValueEntry Entry { get; init; }

    public FolderId? Folder { get; init; }

    /// <summary>The folder's name, carried so no second query is needed.</summary>
    public string? FolderName { get; init; }
}
