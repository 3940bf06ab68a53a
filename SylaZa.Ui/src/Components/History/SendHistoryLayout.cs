using System.Collections.Generic;
using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Contracts.History;

namespace SylaZa.Ui.Components.History;

/// <summary>
/// One rebuilt history layout — the listing behind it, its rows, the day groups it keeps closed
/// and whether it was built under a search.
/// </summary>
public sealed record SendHistoryLayout
{
    /// <summary>
    /// Gets the listing the rows were built from.
    /// </summary>
    public required SendHistory History { get; init; }

    /// <summary>
    /// Gets the rows in context order.
    /// </summary>
    public required TreeRows Rows { get; init; }

    /// <summary>
    /// Gets the keys of the day groups the reader has chosen to close.
    /// </summary>
    public required IReadOnlySet<string> Collapsed { get; init; }

    /// <summary>
    /// Gets a value indicating whether a filter is in force, so an empty layout reads as no
    /// matches rather than a history with nothing in it.
    /// </summary>
    public bool Searched { get; init; }
}
