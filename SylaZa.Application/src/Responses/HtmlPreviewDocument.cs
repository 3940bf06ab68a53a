namespace SylaZa.Application.Responses;

/// <summary>The document an HTML preview of a kept response shows.</summary>
public sealed record HtmlPreviewDocument
{
    /// <summary>Whether the response is still kept.</summary>
    public required bool Kept { get; init; }

    /// <summary>The document, inert to the network, if any.</summary>
    public byte[]? Content { get; init; }
}
