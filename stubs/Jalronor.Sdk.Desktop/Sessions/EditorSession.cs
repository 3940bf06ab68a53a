// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// The tabs an editor holds, in their groups, which group has the focus, how the groups are laid
/// out and whether the tool window is open. Equal when all of these are, group by group.
/// </summary>
public sealed record EditorSession<T>
    where T : IEditorSessionTab
{
    /// <summary>No tabs, the first group focused, laid side by side, the tool window shut.</summary>
    public static EditorSession<T> Fresh { get; } = new();

    public IReadOnlyList<EditorTabGroup<T>> Groups { get; init; } = [];

    /// <summary>The index of the focused group in <see cref="Groups"/>.</summary>
    public int FocusedGroup { get; init; }

    public EditorOrientation Orientation { get; init; }

    public bool ToolWindowOpen { get; init; }

    /// <summary>The session of these groups; a focus outside them falls to the nearest group.</summary>
    public static EditorSession<T> Of(
        IEnumerable<EditorTabGroup<T>> groups,
        int focusedGroup,
        EditorOrientation orientation,
        bool toolWindowOpen)
    {
        EditorTabGroup<T>[] kept = [.. groups];
        return new EditorSession<T>
        {
            Groups = kept,
            FocusedGroup = kept.Length == 0 ? 0 : Math.Clamp(focusedGroup, 0, kept.Length - 1),
            Orientation = orientation,
            ToolWindowOpen = toolWindowOpen,
        };
    }

    public bool Equals(EditorSession<T>? other) =>
        other is not null
        && FocusedGroup == other.FocusedGroup
        && Orientation == other.Orientation
        && ToolWindowOpen == other.ToolWindowOpen
        && Groups.SequenceEqual(other.Groups);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(FocusedGroup);
        hash.Add(Orientation);
        hash.Add(ToolWindowOpen);
        foreach (var group in Groups)
        {
            hash.Add(group);
        }

        return hash.ToHashCode();
    }
}
