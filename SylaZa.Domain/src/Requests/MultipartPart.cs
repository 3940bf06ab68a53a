namespace SylaZa.Domain.Requests;

/// <summary>
/// One part of a multipart request body: a form field or a file, each either sent or switched off
/// without losing what it held. A file part holds the path of the file to send.
/// </summary>
public sealed record MultipartPart
{
    /// <summary>
    /// May be empty; such a part is kept but never sent, as Counts shows.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>The field's text, or the path of the file to send.</summary>
    public required string Value { get; init; }
    /// <summary>A part that isn't sent still keeps its value and stays in the body.</summary>
    public required bool Enabled { get; init; }
    /// <summary>A text part, or a file part.</summary>
    public MultipartPartKind Kind { get; init; } = MultipartPartKind.Text;

    /// <summary>
    /// The part's own media type. Empty means "let the part be sent as the file's own type, or let
    /// the HTTP stack decide when it is a text field".
    /// </summary>
    public string ContentType { get; init; } = string.Empty;

    /// <summary>What the part is for.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Whether this part is sent: it is on and carries a name. A part without one has no field to
    /// send it as.
    /// </summary>
    public bool Counts => Enabled && Name.Length > 0;

    /// <summary>True for a file part that names a file.</summary>
    public bool HasFile => Kind == MultipartPartKind.File && Value.Length > 0;

    /// <summary>The media type this part is sent as, or null when the HTTP stack should decide.</summary>
    public string? SentContentType =>
        string.IsNullOrWhiteSpace(ContentType)
            ? (Kind == MultipartPartKind.File ? FileMediaTypes.Of(Value) : null)
            : ContentType;
}
