namespace SylaZa.Domain.Requests;

/// <summary>What a request's body is.</summary>
public enum RequestBodyKind
{
    /// <summary>
    /// None sends no body at all; each other kind names how the body is written.
    /// </summary>
    None,
    Json,

    /// <summary>Plain text.</summary>
    Text,

    /// <summary>Pairs sent directly in the body, URL-encoded.</summary>
    Form,

    /// <summary>A multipart form — a text value or the contents of a file per part.</summary>
    Multipart,

    /// <summary>A single file's bytes, sent directly.</summary>
    Binary,
    GraphQl,

    /// <summary>An XML body.</summary>
    Xml
}
