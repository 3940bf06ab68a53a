using System.Collections.Immutable;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
///     What the tree in the tool window shows: which folders are open and where the Active ring
///     sits. Kept apart from the screen and from the panel, so that both can be recreated and come
///     back where they left.
///
///     Carries no failures: it only remembers.
/// </summary>
public sealed class CollectionTreeState
{
    /// <summary>
    /// Kept in step with _expandedKeys; only KeepExpanded and Open write either.
    /// </summary>
    ImmutableHashSet<Guid> _expanded = ImmutableHashSet<Guid>.Empty;

    // The same ids, spelt out: the rows of the tree are keyed by the text.
    ImmutableHashSet<string> _expandedKeys
        = ImmutableHashSet<string>.Empty.WithComparer(StringComparer.Ordinal);

    string? _selectedKey;

    /// <summary>
    ///     Raised when the folders the tree shows open change.
    /// </summary>
    public event Action? ExpandedChanged;

    /// <summary>
    ///     Raised when the selected row changes.
    /// </summary>
    public event Action? SelectedChanged;

    /// <summary>
    ///     Which folders are open.
    /// </summary>
    public IReadOnlySet<Guid> Expanded => _expanded;

    /// <summary>
    ///     The same folders, as the keys of the tree's rows.
    /// </summary>
    public IReadOnlySet<string> ExpandedKeys => _expandedKeys;

    /// <summary>
    ///     The id behind the row the Active ring sits on, or none when its key is not an id.
    /// </summary>
    public Guid? Selected => IdOf(SelectedKey);

    /// <summary>
    ///     The key of the tree's row for an id.
    /// </summary>
    public static string KeyOf(Guid id) => id.ToString();

    /// <summary>
    ///     The id behind a row's key, or none where the key is not one.
    /// </summary>
    public static Guid? IdOf(string? key) => Guid.TryParse(key, out var id) ? id : null;

    /// <summary>
    ///     Put the Active ring on the tree's row for it. Keys that are neither an id nor one of the
    ///     favourites put none.
    /// </summary>
    public void Select(string? key)
    {
        var id = IdOf(key);

        // Normalises the key through the id, so differently spelt forms of one id end up as the
        // same key and do not raise SelectedChanged twice.
        SelectedKey = id is not null
            ? KeyOf(id.Value)
            : CollectionTreeNodes.IsInTheFavorites(key) ? key : null;
    }

    /// <summary>
    ///     Where the ring is. Setting the value it already has is a no-op, nothing is told again.
    /// </summary>
    public string? SelectedKey
    {
        get => _selectedKey;
        private set
        {
            // Ordinal string comparison; null to null counts as unchanged.
            if (_selectedKey == value)
            {
                return;
            }

            _selectedKey = value;
            SelectedChanged?.Invoke();
        }
    }

    /// <summary>
    ///     The folders the tree reports open, as the keys of its rows; keys that are not ids are
    ///     skipped.
    /// </summary>
    public void Expand(IReadOnlySet<string> keys)
    {
        ArgumentNullException.ThrowIfNull(keys);

        // Keys that do not parse as ids, such as favourites rows, are dropped rather than kept
        // open.
        KeepExpanded(keys.Select(IdOf).OfType<Guid>());
    }

    /// <summary>
    ///     The folders it shows open, the rest closed.
    /// </summary>
    public void ExpandFolders(IEnumerable<Guid> folders)
    {
        ArgumentNullException.ThrowIfNull(folders);

        KeepExpanded(folders);
    }

    /// <summary>
    ///     Open one folder: where it already is open, nothing is told again.
    /// </summary>
    public void ExpandFolder(Guid folder)
    {
        if (_expanded.Contains(folder))
        {
            return;
        }

        // A one-folder Open; the check above only saves building the array, since Open also skips
        // unchanged sets.
        Open(new[] { folder });
    }

    /// <summary>
    ///     Close every folder.
    /// </summary>
    public void CollapseAll() => KeepExpanded(Array.Empty<Guid>());

    /// <summary>
    ///     Put the id on screen: open exactly the folders above it (<paramref name="above" />), and
    ///     ring it.
    /// </summary>
    public void Reveal(Guid id, IEnumerable<Guid> above)
    {
        ArgumentNullException.ThrowIfNull(above);

        KeepExpanded(above);
        // Folders are set before the ring moves, so listeners of SelectedChanged already see the
        // row's parents open.
        SelectedKey = KeyOf(id);
    }

    /// <summary>
    ///     Like <see cref="Reveal" />, but keeps the folders that are already open.
    /// </summary>
    public void Follow(Guid id, IEnumerable<Guid> above)
    {
        ArgumentNullException.ThrowIfNull(above);

        Open(above);
        SelectedKey = KeyOf(id);
    }

    /// <summary>
    ///     Opens exactly the folders that were open and rings the row that had the ring, or none.
    /// </summary>
    public void Restore(IEnumerable<Guid> expanded, Guid? selected)
    {
        ArgumentNullException.ThrowIfNull(expanded);

        KeepExpanded(expanded);
        SelectedKey = selected is { } id ? KeyOf(id) : null;
    }

    /// <summary>
    ///     Closes every folder and takes the ring off.
    /// </summary>
    public void Forget() => Restore(Array.Empty<Guid>(), null);

    /// <summary>
    ///     Take the Active ring off a row whose id is no longer there.
    /// </summary>
    public void KeepTheSelectionWhile(Func<Guid, bool> isThere)
    {
        ArgumentNullException.ThrowIfNull(isThere);

        // A favourites key yields no id here and so keeps its ring.
        if (CollectionTreeNodes.IdOf(SelectedKey) is { } id && !isThere(id))
        {
            SelectedKey = null;
        }
    }

    /// <summary>
    /// Replaces both sets together and always raises ExpandedChanged, even when the folders match
    /// what was open.
    /// </summary>
    void KeepExpanded(IEnumerable<Guid> folders)
    {
        _expanded = folders.ToImmutableHashSet();
        // Rebuilt from the ids rather than the input, so duplicates collapse and the two sets
        // always hold the same folders.
        _expandedKeys = _expanded.Select(KeyOf).ToImmutableHashSet(StringComparer.Ordinal);
        ExpandedChanged?.Invoke();
    }

    void Open(IEnumerable<Guid> folders)
    {
        var expanded = _expanded;
        var keys = _expandedKeys;

        foreach (var folder in folders)
        {
            expanded = expanded.Add(folder);
            keys = keys.Add(KeyOf(folder));
        }

        // ImmutableHashSet.Add returns the same instance when the item is already there, so an
        // unchanged reference means every folder was open and no event is raised.
        if (ReferenceEquals(expanded, _expanded))
        {
            return;
        }

        _expanded = expanded;
        _expandedKeys = keys;
        ExpandedChanged?.Invoke();
    }
}
