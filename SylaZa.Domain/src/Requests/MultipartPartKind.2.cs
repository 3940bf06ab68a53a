namespace SylaZa.Domain.Requests;

/// <summary>What a multipart form's part carries — a value of its own, or the contents of a file.</summary>
public enum MultipartPartKind
{
    /// <summary>
    /// Whether a part's value is sent as given or taken from a file.
    /// </summary>
    Text,
    File
}
