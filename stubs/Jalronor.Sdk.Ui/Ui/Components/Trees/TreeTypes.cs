// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>One node of a tree, with its children (null: a leaf).</summary>
public sealed record TreeItem
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    public string? Icon { get; init; }
    /// <summary>What is drawn before the label (a method badge...).</summary>
    public RenderFragment? Before { get; init; }
    /// <summary>A short word after the label.</summary>
    public string? Hint { get; init; }
    public IReadOnlyDictionary<string, object?>? HintAttributes { get; init; }
    public string? HintTooltip { get; init; }
    /// <summary>The row's tooltip.</summary>
    public string? Title { get; init; }
    /// <summary>A row that only says something (no match...): it cannot be chosen.</summary>
    public bool Placeholder { get; init; }
    /// <summary>A row drawn faded (waiting to be cut...).</summary>
    public bool Muted { get; init; }
    /// <summary>The range of the label marked (what a search matched); null marks nothing.</summary>
    public Range? Highlight { get; init; }
    public IReadOnlyList<TreeItem>? Children { get; init; }
}

/// <summary>A tree's nodes with the keys that are expanded and, for a checkable tree, checked.</summary>
public sealed class TreeRows
{
    TreeRows(IReadOnlyList<TreeItem> items, IReadOnlySet<string> expanded, IReadOnlySet<string>? @checked)
    {
        Items = items;
        Expanded = expanded;
        Checked = @checked;
        Shown = [.. Flatten(items, 0, null)];
    }

    public static TreeRows Empty { get; } = new([], new HashSet<string>(), null);

    public IReadOnlyList<TreeItem> Items { get; }
    public IReadOnlySet<string> Expanded { get; }
    /// <summary>The checked keys; null when the tree has no checkboxes.</summary>
    public IReadOnlySet<string>? Checked { get; }
    /// <summary>The rows drawn: the nodes under expanded parents, in order.</summary>
    public IReadOnlyList<TreeRow> Shown { get; }
    public int Count => Shown.Count;

    public static TreeRows Of(IReadOnlyList<TreeItem> items, IReadOnlySet<string> expanded, IReadOnlySet<string>? @checked = null, IReadOnlyList<string>? columns = null) =>
        new(items, expanded, @checked);

    IEnumerable<TreeRow> Flatten(IReadOnlyList<TreeItem> items, int level, string? parent)
    {
        foreach (var item in items)
        {
            yield return new TreeRow(item, level, parent);
            if (item.Children is { Count: > 0 } children && Expanded.Contains(item.Key))
                foreach (var row in Flatten(children, level + 1, item.Key)) yield return row;
        }
    }
}

/// <summary>One drawn row: the node, its depth and its parent's key.</summary>
public sealed record TreeRow(TreeItem Item, int Level, string? Parent);

/// <summary>A drag or key move: the node, its new parent (null: the top) and its place among the parent's children.</summary>
public sealed record TreeMove(string Key, string? Parent, int Position);

/// <summary>A menu asked for on a row (Key) or on the empty tree (null), opening at Origin.</summary>
public sealed record TreeMenuRequest
{
    public string? Key { get; init; }
    public required PopupOrigin Origin { get; init; }
}
