// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>How a history keeps its items: how many a scope keeps, and the text a search looks in.</summary>
public sealed record HistoryOptions<T>
{
    /// <summary>The newest entries a scope keeps; older ones are forgotten. Zero or less keeps all.</summary>
    public int MaxPerScope { get; init; }

    /// <summary>The text of an item a search looks in; null searches nothing but finds all.</summary>
    public Func<T, string>? SearchText { get; init; }
}
