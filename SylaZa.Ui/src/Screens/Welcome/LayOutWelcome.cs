using System.Globalization;
using SylaZa.Contracts.Collections;
using SylaZa.Ui.Components.Collections;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Welcome;

/// <summary>Lays out the welcome screen: the matching collections and the tab list.</summary>
/// <param name="Saved">The saved collections.</param>
/// <param name="Search">The collection name search text.</param>
/// <param name="Selected">The highlighted entry, if any.</param>
[NotCountedAsFeature]
public sealed record LayOutWelcome(SavedCollections Saved, string? Search, Guid? Selected)
    : IQuery<WelcomeLayout>;

/// <summary>Lays out the welcome screen.</summary>
internal sealed class LayOutWelcomeHandler : IQueryHandler<LayOutWelcome, WelcomeLayout> {
    // Leaf open/closed lives in the browser: the persisted map — deliberately nothing in
    // this frame.
    private static readonly IReadOnlySet<string> NoFolderClosed = new HashSet<string>();

    private readonly CollectionEntries _entries;

    public LayOutWelcomeHandler(IStringLocalizer<CollectionEntries> text) {
        ArgumentNullException.ThrowIfNull(text);
        _entries = new CollectionEntries(text);
    }

    public Task<WelcomeLayout> HandleAsync(
        LayOutWelcome query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Saved);

        // A blank or whitespace-only search trims to empty, so every saved collection is shown; a
        // null search is treated the same way.
        var shown = Found(query.Saved.Collections, query.Search?.Trim() ?? string.Empty);
        // Sized to the match count, so filling it never forces a resize.
        var byId = new Dictionary<Guid, CollectionSummary>(shown.Count);
        foreach (var entry in shown) {
            byId[entry.Id] = entry; // last one wins on a duplicated ID
        }

        // The selection is built even when that ID was filtered out, so the highlight may name no
        // shown line.
        var selection = query.Selected is { } id
            ? ProjectListSelection.OfProject(CollectionEntries.KeyOf(id))
            : null;
        // Lines keep the order of Shown, which is the saved order.
        var lines = ProjectListLines.Of(_entries.Of(shown), NoFolderClosed, selection);

        return Task.FromResult(new WelcomeLayout {
            Shown = shown,
            ShownById = byId,
            Lines = lines
        });
    }

    /// <summary>The saved collections filtered by the search text: trimmed, and empty means all, ordinary
    /// case- and accent-insensitive substring on the current culture.</summary>
    private static IReadOnlyList<CollectionSummary> Found(
        IReadOnlyList<CollectionSummary> collections,
        string sought)
    {
        // The empty case hands back the caller's own list rather than a copy, so Shown may be the
        // same instance as Saved.Collections.
        if (sought.Length == 0) {
            return collections;
        }

        var compare = CultureInfo.CurrentCulture.CompareInfo;
        var found = new List<CollectionSummary>();
        foreach (var collection in collections) {
            // IgnoreNonSpace drops diacritics, so a search for "cafe" matches a name containing
            // "Café"; the culture can change which letters count as equal.
            if (compare.IndexOf(collection.Name, sought,
                    CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0) {
                found.Add(collection);
            }
        }

        return found;
    }
}
