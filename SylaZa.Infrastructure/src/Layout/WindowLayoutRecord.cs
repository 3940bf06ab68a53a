namespace SylaZa.Infrastructure.Layout;

/// <summary>
/// The window layout as it is kept on disk. A field missing reads as null, and the reader puts the
/// first-launch value in its place.
/// </summary>
internal sealed record WindowLayoutRecord
{
    /// <summary>The width of the collection pane, in pixels.</summary>
    public int? CollectionWidth { get; init; }

    /// <summary>The share of the height the response pane takes.</summary>
    public double? ResponseShare { get; init; }
}
