namespace SylaZa.Ui;

/// <summary>
/// Where a collection window returns to once it stops showing a collection.
/// </summary>
public sealed record CollectionReturn
{
    /// <summary>The collection that was shown, or <see langword="null"/> when none was.</summary>
    public Guid? Selected { get; init; }

    /// <summary>
    /// Whether the collection could not be found, so the window must not show it again.
    /// </summary>
    public bool Gone { get; init; }
}
