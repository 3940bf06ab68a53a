namespace SylaZa.Domain.Requests;

/// <summary>What a folder above a request contributes to the auth it sends: which folder it comes
/// from, by what name, and the login itself.</summary>
public sealed record InheritedAuth
{
    /// <summary>
    /// The login is required, while the folder and its name may be left unset.
    /// </summary>
    public required RequestAuth Auth { get; init; }

    public FolderId? Folder { get; init; }

    /// <summary>The folder's name, carried so no second query is needed.</summary>
    public string? FolderName { get; init; }
}
