namespace SylaZa.Contracts.Layout;

/// <summary>
/// Layout values for the collection pane's width and the response pane's share,
/// together with their bounds and defaults.
/// </summary>
public sealed record WindowLayoutAnswer
{
    /// <summary>
    /// Init-only: a changed layout is a new instance, e.g. via a with-expression.
    /// </summary>
    public required int CollectionWidth { get; init; }

    public required int KeptCollectionWidth { get; init; }

    // The collection width's bounds.
    public required int MinimumCollectionWidth { get; init; }
    public required int MaximumCollectionWidth { get; init; }

    public required int DefaultCollectionWidth { get; init; }

    // The response pane's share.
    public required double ResponseShare { get; init; }
    /// <summary>
    /// Nothing here keeps values inside these bounds or in order.
    /// </summary>
    public required double MinimumResponseShare { get; init; }
    public required double MaximumResponseShare { get; init; }
    public required double DefaultResponseShare { get; init; }
}
