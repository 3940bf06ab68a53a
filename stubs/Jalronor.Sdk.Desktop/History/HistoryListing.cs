// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>A scope's entries, newest first, the same entries by day, and the file set aside when the scope's history could not be read.</summary>
public sealed record HistoryListing<T>
{
    public required IReadOnlyList<HistoryEntry<T>> Entries { get; init; }

    public required IReadOnlyList<HistoryListingDay<T>> Days { get; init; }

    /// <summary>Where the unreadable history was moved, until the note is dismissed; null otherwise.</summary>
    public string? SetAside { get; init; }
}
