using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Collections;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// Turns collection summaries into <see cref="ProjectEntry"/> rows, and turns a picked row's
/// key back into the collection it belongs to.
/// </summary>
public sealed class CollectionEntries(IStringLocalizer<CollectionEntries> text)
{
    /// <summary>
    /// Fails at construction rather than on the first row built.
    /// </summary>
    private IStringLocalizer<CollectionEntries> Text { get; } =
        text ?? throw new ArgumentNullException(nameof(text));

    /// <summary>
    /// One loose row per <paramref name="collections"/>, each detailed with how many requests it
    /// holds.
    /// </summary>
    public SavedProjectShelves<ProjectEntry> Of(IEnumerable<CollectionSummary> collections)
    {
        // A null sequence throws; an empty one gives shelves with no rows.
        ArgumentNullException.ThrowIfNull(collections);
        // Rows come lazily in the summaries' order; no shelves other than the loose one are made.
        return SavedProjectShelves<ProjectEntry>.LooseOnly(collections.Select(Of));
    }

    /// <summary>One collection as a <see cref="ProjectEntry"/> - its id the row's key, detailed
    /// with how many requests it holds.</summary>
    public ProjectEntry Of(CollectionSummary collection)
    {
        ArgumentNullException.ThrowIfNull(collection);
        // The row's Id round-trips through IdOf back to the collection's id.
        return new ProjectEntry
        {
            Id = KeyOf(collection.Id),
            Name = collection.Name,
            Initials = collection.Initials,
            Color = collection.Color,
            Detail = collection.Requests switch
            {
                0 => Text["CollectionEntries_NoRequests"],
                1 => Text["CollectionEntries_OneRequest"],
                var many => Text["CollectionEntries_Requests", many],
            },
        };
    }

    /// <summary>A collection's id as its row key - hyphenated, lowercase.</summary>
    public static string KeyOf(Guid id) => id.ToString("D");

    /// <summary>The collection a row's key names - <see langword="null"/> for one that names no
    /// collection.</summary>
    public static Guid? IdOf(string? key) =>
        Guid.TryParse(key, out var id) ? id : null;
}
