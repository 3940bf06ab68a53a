// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>A tab an editor shows.</summary>
public interface IEditorTab : IEditorSessionTab
{
    string Title { get; }

    /// <summary>Whether the tab holds changes not saved.</summary>
    bool Modified { get; }
}

/// <summary>One group of an editor's tabs, in order, and the one showing.</summary>
public sealed class EditorWorkspaceGroup<T>
    where T : class, IEditorTab
{
    private readonly List<T> _tabs = [];

    internal EditorWorkspaceGroup(int id) => Id = id;

    /// <summary>The group's number, unique in its workspace.</summary>
    public int Id { get; }

    public IReadOnlyList<T> Tabs => _tabs;

    /// <summary>The tab showing; null when the group has none.</summary>
    public T? SelectedTab => Selected is { } key ? _tabs.Find(tab => tab.Key == key) : null;

    internal string? Selected { get; set; }

    internal List<T> Held => _tabs;
}

/// <summary>
/// The tabs an editor holds, in one group or more laid beside each other, and which group has the
/// focus. Every change raises <see cref="Changed"/>.
/// </summary>
public sealed class EditorWorkspace<T>
    where T : class, IEditorTab
{
    private readonly List<EditorWorkspaceGroup<T>> _groups = [];
    private int _nextGroup;
    private int _focused;
    private bool _toolWindowOpen;

    public EditorWorkspace() => _groups.Add(NewGroup());

    /// <summary>Raised after the tabs, the selection, the focus or the split change.</summary>
    public event Action? Changed;

    public IReadOnlyList<EditorWorkspaceGroup<T>> Groups => _groups;

    /// <summary>The group with the focus.</summary>
    public EditorWorkspaceGroup<T> Focused => _groups[_focused];

    /// <summary>The index of the group with the focus.</summary>
    public int FocusedGroup => _focused;

    /// <summary>Whether no group holds a tab.</summary>
    public bool IsEmpty => _groups.TrueForAll(group => group.Tabs.Count == 0);

    /// <summary>The share of the first group when there are two.</summary>
    public double SplitFraction { get; private set; } = 0.5;

    internal EditorOrientation Orientation { get; private set; }

    /// <summary>Sets the share of the first group.</summary>
    public void ResizeSplit(double fraction)
    {
        var share = Math.Clamp(double.IsFinite(fraction) ? fraction : 0.5, 0.1, 0.9);
        if (share.Equals(SplitFraction))
        {
            return;
        }

        SplitFraction = share;
        Changed?.Invoke();
    }

    /// <summary>Shows <paramref name="tab"/>: in place of the tab with its key where one is open (the focused group first), else as a new tab of the focused group.</summary>
    public void Open(T tab)
    {
        ArgumentNullException.ThrowIfNull(tab);
        var at = Focused.Held.FindIndex(each => each.Key == tab.Key) >= 0
            ? _focused
            : _groups.FindIndex(group => group.Held.Exists(each => each.Key == tab.Key));
        if (at >= 0)
        {
            var group = _groups[at];
            group.Held[group.Held.FindIndex(each => each.Key == tab.Key)] = tab;
            group.Selected = tab.Key;
            _focused = at;
        }
        else
        {
            var group = Focused;
            var selected = group.Selected is { } key ? group.Held.FindIndex(each => each.Key == key) : -1;
            group.Held.Insert(selected + 1, tab);
            group.Selected = tab.Key;
        }

        Changed?.Invoke();
    }

    /// <summary>Closes the tab with <paramref name="key"/> in every group.</summary>
    public void Close(string key) => CloseWhere(tab => tab.Key == key);

    /// <summary>Closes every tab <paramref name="closing"/> picks, in every group.</summary>
    public void CloseWhere(Func<T, bool> closing)
    {
        ArgumentNullException.ThrowIfNull(closing);
        var changed = false;
        foreach (var group in _groups)
        {
            foreach (var tab in group.Held.Where(closing).ToList())
            {
                Remove(group, tab.Key);
                changed = true;
            }
        }

        if (changed)
        {
            DropEmptyGroups();
            Changed?.Invoke();
        }
    }

    /// <summary>Puts <paramref name="next"/> in place of the tab with <paramref name="key"/>, in every group.</summary>
    public void Replace(string key, T next)
    {
        ArgumentNullException.ThrowIfNull(next);
        var changed = false;
        foreach (var group in _groups)
        {
            var at = group.Held.FindIndex(each => each.Key == key);
            if (at < 0)
            {
                continue;
            }

            group.Held[at] = next;
            if (group.Selected == key)
            {
                group.Selected = next.Key;
            }

            changed = true;
        }

        if (changed)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>Takes the tabs, selection, focus and layout <paramref name="session"/> holds, in place of these.</summary>
    public void FromSession(EditorSession<T> session)
    {
        ArgumentNullException.ThrowIfNull(session);
        _groups.Clear();
        foreach (var kept in session.Groups)
        {
            var group = NewGroup();
            group.Held.AddRange(kept.Tabs);
            group.Selected = kept.Selected;
            _groups.Add(group);
        }

        if (_groups.Count == 0)
        {
            _groups.Add(NewGroup());
        }

        _focused = Math.Clamp(session.FocusedGroup, 0, _groups.Count - 1);
        Orientation = session.Orientation;
        _toolWindowOpen = session.ToolWindowOpen;
        Changed?.Invoke();
    }

    /// <summary>The session of these tabs.</summary>
    public EditorSession<T> ToSession() =>
        EditorSession<T>.Of(_groups.Select(group => EditorTabGroup<T>.Of(group.Tabs, group.Selected)), _focused, Orientation, _toolWindowOpen);

    internal void Select(EditorWorkspaceGroup<T> group, string key)
    {
        var at = _groups.IndexOf(group);
        if (at < 0 || !group.Held.Exists(each => each.Key == key))
        {
            return;
        }

        group.Selected = key;
        _focused = at;
        Changed?.Invoke();
    }

    internal void Focus(EditorWorkspaceGroup<T> group)
    {
        var at = _groups.IndexOf(group);
        if (at >= 0 && at != _focused)
        {
            _focused = at;
            Changed?.Invoke();
        }
    }

    internal void CloseIn(EditorWorkspaceGroup<T> group, string key)
    {
        if (!_groups.Contains(group) || !group.Held.Exists(each => each.Key == key))
        {
            return;
        }

        Remove(group, key);
        DropEmptyGroups();
        Changed?.Invoke();
    }

    private static void Remove(EditorWorkspaceGroup<T> group, string key)
    {
        var at = group.Held.FindIndex(each => each.Key == key);
        group.Held.RemoveAt(at);
        if (group.Selected == key)
        {
            group.Selected = group.Held.Count == 0 ? null : group.Held[Math.Min(at, group.Held.Count - 1)].Key;
        }
    }

    private void DropEmptyGroups()
    {
        var focused = Focused;
        if (_groups.Count > 1)
        {
            _groups.RemoveAll(group => group.Tabs.Count == 0);
            if (_groups.Count == 0)
            {
                _groups.Add(focused);
            }
        }

        var at = _groups.IndexOf(focused);
        _focused = at >= 0 ? at : Math.Clamp(_focused, 0, _groups.Count - 1);
    }

    private EditorWorkspaceGroup<T> NewGroup() => new(_nextGroup++);
}

/// <summary>What an editor area hands its panel: the tab, the group it shows in, the panel's element id and whether it is hidden behind another tab.</summary>
public sealed record EditorPanel<T>
    where T : class, IEditorTab
{
    public required T Tab { get; init; }

    public required int Group { get; init; }

    public required string Id { get; init; }

    public bool Hidden { get; init; }
}
