using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Ui.Components.History;
using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Contracts.History;
using SylaZa.Contracts.Requests;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;

namespace SylaZa.Ui.Components.History;

/// <summary>
/// Asks for the sent-history listing of a collection, its searched filter and the days the
/// reader has chosen to close.
/// </summary>
/// <param name="CollectionId">
/// The collection whose listing it reads.
/// </param>
/// <param name="Search">
/// The searched filter — <c>null</c> or blank when it is empty.
/// </param>
/// <param name="Collapsed">
/// The day groups the reader has chosen to close.
/// </param>
[NotCountedAsFeature]
public sealed record LayOutSendHistory(
    Guid CollectionId,
    string? Search,
    IReadOnlySet<string> Collapsed) : IQuery<SendHistoryLayout>
{
    /// <summary>
    /// The days to show open — when set, every day outside it is closed; <c>null</c> leaves
    /// <see cref="Collapsed"/> as it stands.
    /// </summary>
    public IReadOnlySet<string>? Expanded { get; init; }

    /// <summary>
    /// What is written on each entry.
    /// </summary>
    public RequestLabel Label { get; init; }
}

/// <summary>
/// Reads the sent-history listing and lays it out for the pane.
/// </summary>
internal sealed class LayOutSendHistoryHandler : IQueryHandler<LayOutSendHistory, SendHistoryLayout>
{
    /// <summary>
    /// The <see cref="TreeItem.Key"/> prefix that flags a row as a day group rather than a
    /// sent entry.
    /// </summary>
    public const string DayPrefix = "day:";

    private readonly IDispatcher _dispatcher;
    private readonly RelativeTime _times;
    private readonly HistoryNodes _nodes;

    /// <summary>
    /// Creates the handler.
    /// </summary>
    /// <param name="dispatcher">
    /// Reads the listing.
    /// </param>
    /// <param name="times">
    /// Writes the modified-at hints in the reader's locale.
    /// </param>
    /// <param name="nodes">
    /// Keeps tooltips on entries the rebuilt rows leave out.
    /// </param>
    public LayOutSendHistoryHandler(IDispatcher dispatcher, RelativeTime times, HistoryNodes nodes)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(times);
        ArgumentNullException.ThrowIfNull(nodes);

        _dispatcher = dispatcher;
        _times = times;
        _nodes = nodes;
    }

    /// <inheritdoc />
    public async Task<SendHistoryLayout> HandleAsync(
        LayOutSendHistory query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Collapsed);

        // A blank or whitespace search counts as no search and is sent as null; a real one is
        // trimmed before it is sent.
        var searched = !string.IsNullOrWhiteSpace(query.Search);
        var history = await _dispatcher
            .QueryAsync(
                new GetSendHistory(query.CollectionId, searched ? query.Search!.Trim() : null),
                cancellationToken)
            .ConfigureAwait(false);

        // The reader's set is copied under ordinal comparison, so the returned Collapsed never
        // aliases the query's set and day keys match byte for byte.
        var collapsed = new HashSet<string>(query.Collapsed, StringComparer.Ordinal);
        var expand = new HashSet<string>(StringComparer.Ordinal);
        var days = new List<TreeItem>(history.Days.Count);

        foreach (var day in history.Days)
        {
            // The round-trip "O" format under the invariant culture keeps a day's key the same in
            // every locale, so a closed day stays closed after the reader's locale changes.
            var key = DayPrefix + day.Day.ToString("O", CultureInfo.InvariantCulture);
            var children = new List<TreeItem>(day.Entries.Count);

            foreach (var entry in day.Entries)
            {
                children.Add(NodeOf(query.CollectionId, day, entry, query.Label));
            }

            days.Add(
                new TreeItem
                {
                    Key = key,
                    Label = _times.TitleOf(day),
                    Children = children,
                });

            // Expanded overrides Collapsed day by day: a day in it is opened, every other listed
            // day is closed, and the result is carried back in the layout's Collapsed.
            if (query.Expanded is { } expanded)
            {
                if (expanded.Contains(key))
                {
                    collapsed.Remove(key);
                }
                else
                {
                    collapsed.Add(key);
                }
            }

            // Only days left open are handed to the rows as expanded; a closed day still gets its
            // group row, with its entries hidden.
            if (!collapsed.Contains(key))
            {
                expand.Add(key);
            }
        }

        // Tooltips are pruned only against the full listing; a searched listing holds just the
        // matches, so pruning by it would drop tooltips on entries that are merely filtered out.
        if (!searched)
        {
            _nodes.Keep(
                query.CollectionId,
                history.Entries.Select(entry => entry.Id).ToHashSet());
        }

        return new SendHistoryLayout
        {
            History = history,
            Rows = TreeRows.Of(days, expand),
            Collapsed = collapsed,
            Searched = searched,
        };
    }

    /// <summary>
    /// The row one sent entry is shown by, carrying the method it sent and the status it ended
    /// with, its instant in the reader's locale and the exact instant as its tooltip.
    /// </summary>
    private TreeItem NodeOf(
        Guid collection,
        HistoryListingDay<SentSummary> day,
        HistoryEntry<SentSummary> entry,
        RequestLabel label)
    {
        // The hint is worked out on every rebuild and passed alongside the factory, so it is
        // current even when the cached row is reused.
        var hint = _times.TimeOf(day, entry);

        // The factory runs only when there is no row kept for this entry; the same entry otherwise
        // keeps the row it had.
        return _nodes.Of(collection, entry, hint, label, () =>
        {
            var sent = entry.Item;
            return new TreeItem
            {
                Key = entry.Id.ToString(),
                Label = TreeLabels.LabelOfSent(sent, label),
                Before = SentBefore.Of(sent),
                Hint = hint,
                HintAttributes = new Dictionary<string, object>
                {
                    ["data-sent-at"] = entry.LastRun.ToString("O", CultureInfo.InvariantCulture),
                },
                HintTooltip = _times.Exact(entry.LastRun),
                Title = TreeLabels.TitleOfSent(sent, label),
            };
        });
    }
}
