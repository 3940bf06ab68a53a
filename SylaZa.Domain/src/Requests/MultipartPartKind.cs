namespace SylaZa.Domain.Requests;

/// <summary>
/// The two things a multipart part can hold: a plain field, or a file. Kept apart from the path
/// itself, since nothing tells a path apart from a string a field was meant to carry.
/// </summary>
public enum MultipartPartKind
{
    /// <summary>
    /// The default for a new part, since MultipartPart.Kind starts as Text.
    /// </summary>
    Text,
    File
}
