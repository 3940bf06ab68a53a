// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>The entries of a history last run on one day, newest first.</summary>
public sealed record HistoryListingDay<T>
{
    public required DateOnly Day { get; init; }

    public required HistoryDayKind Kind { get; init; }

    public required IReadOnlyList<HistoryEntry<T>> Entries { get; init; }
}
