namespace SylaZa.Contracts.Sending;

/// <summary>
/// An image answer delivered as bytes, for the preview window to show, with its
/// dimensions when they are known.
/// </summary>
public sealed record ResponseImage
{
    /// <summary>The image's bytes, for the preview window to show.</summary>
    public required ReadOnlyMemory<byte> Bytes { get; init; }

    /// <summary>The answer's content type.</summary>
    public required string ContentType { get; init; }

    /// <summary>The image's width, pixels; null when unknown.</summary>
    public int? Width { get; init; }

    /// <summary>The image's height, pixels; null when unknown.</summary>
    public int? Height { get; init; }
}
