/*
 * Keeps sent summaries two ways, as a flat list and grouped by listing day, plus an optional
 * SetAside string.
 */
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Contracts.History;

// The send history as the drawer wants it.
public sealed record SendHistory
{
    public required IReadOnlyList<HistoryEntry<SentSummary>> Entries { get; init; }

    public required IReadOnlyList<HistoryListingDay<SentSummary>> Days { get; init; }

    public string? SetAside { get; init; }

    /// <summary>
    /// Both lists are empty and SetAside stays null.
    /// </summary>
    public static SendHistory None { get; } = new()
    {
        Entries = [],
        Days = [],
    };
}
