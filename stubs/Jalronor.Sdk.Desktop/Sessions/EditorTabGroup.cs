// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>One group of tabs, in order, and the key of the one showing. Equal when the tabs and the selection are.</summary>
public sealed record EditorTabGroup<T>
    where T : IEditorSessionTab
{
    /// <summary>A group with no tabs.</summary>
    public static EditorTabGroup<T> Empty { get; } = new();

    public IReadOnlyList<T> Tabs { get; init; } = [];

    /// <summary>The key of the tab showing; null when the group has none.</summary>
    public string? Selected { get; init; }

    /// <summary>The group of these tabs; a selection none of them carries falls to the first tab.</summary>
    public static EditorTabGroup<T> Of(IEnumerable<T> tabs, string? selected)
    {
        T[] kept = [.. tabs];
        return new EditorTabGroup<T>
        {
            Tabs = kept,
            Selected = kept.Any(tab => string.Equals(tab.Key, selected, StringComparison.Ordinal))
                ? selected
                : kept.Length > 0 ? kept[0].Key : null,
        };
    }

    /// <summary>This group with the tab added after its last, keeping the selection.</summary>
    public EditorTabGroup<T> Opened(T tab) => Of([.. Tabs, tab], Selected);

    public bool Equals(EditorTabGroup<T>? other) =>
        other is not null
        && string.Equals(Selected, other.Selected, StringComparison.Ordinal)
        && Tabs.SequenceEqual(other.Tabs);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Selected, StringComparer.Ordinal);
        foreach (var tab in Tabs)
        {
            hash.Add(tab);
        }

        return hash.ToHashCode();
    }
}
