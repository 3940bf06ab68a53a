namespace SylaZa.Application.Requests;

/// <summary>
/// A collection's content as the file holds it, with what became of it on the way in.
/// </summary>
public sealed record StoredContent
{
    /// <summary>
    /// The content as the file holds it now.
    /// </summary>
    public required SylaZa.Domain.Requests.CollectionContent Content { get; init; }

    /// <summary>
    /// The file the content used to sit in, renamed aside because it could not be
    /// read, or <see langword="null" /> when nothing was moved. The caller decides
    /// whether to tell the user.
    /// </summary>
    public string MovedAside { get; init; }
}
