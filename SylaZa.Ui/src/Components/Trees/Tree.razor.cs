using SylaZa.Contracts.Requests;
using SylaZa.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Components.Trees;

public sealed partial class Tree : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The module path under _content resolves only while the static web assets of this library are
    /// served beside the app.
    /// </summary>
    private const string TheScript = "./_content/SylaZa.Ui/Components/Trees/Tree.razor.js";
    /// <summary>
    /// A fresh suffix for every instance, so two trees on one page never share a row identifier.
    /// </summary>
    private readonly string _named = $"tree-{Guid.NewGuid():N}";
    private ElementReference _tree;
    // The behaviour module loaded beside the tree once there is a
    // tree on the page, null for the trees that never render.
    private IJSObjectReference? _script;
    /// <summary>
    /// The row last scrolled into view, so that a render which leaves the focused row unchanged
    /// calls no script.
    /// </summary>
    private string? _shown;

    /// <summary>The tree to show, each level in the order given.</summary>
    [Parameter, EditorRequired] public required IReadOnlyList<TreeItem> Items { get; set; }

    /// <summary>The accessible name of the tree.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The focused row, null when none has focus.</summary>
    [Parameter] public Guid? Selected { get; set; }

    /// <summary>Raised with the focused row, changing it keeps it in sight.</summary>
    [Parameter] public EventCallback<Guid> SelectedChanged { get; set; }

    /// <summary>The folders that are open.</summary>
    [Parameter] public IReadOnlySet<Guid> Expanded { get; set; } = new HashSet<Guid>();

    /// <summary>Raised with the open folders, changing them opens or closes one.</summary>
    [Parameter] public EventCallback<IReadOnlySet<Guid>> ExpandedChanged { get; set; }

    /// <summary>Raised with where to open the menu of the focused row.</summary>
    [Parameter] public EventCallback<TreeMenuRequest> OnMenu { get; set; }

    /// <summary>Raised when one is activated, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnOpen { get; set; }

    /// <summary>Raised when one asks to be renamed, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnRename { get; set; }

    /// <summary>Raised when one asks to be deleted, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnRemove { get; set; }

    [Inject] private IJSRuntime Script { get; set; } = default!;

    // The tree flattened into the rows on the screen, a folder closed
    // with its children left out.
    private IReadOnlyList<TreeRow> Rows => Shown(Items, 1, null).ToList();

    // The focused row that is on the screen, null when it is closed in
    // a folder behind it or nothing has focus at all.
    private string? ActiveId => Selected is { } selected && Rows.Any(row => row.Item.Id == selected)
        ? RowId(selected) : null;

    /// <summary>Gives this tree the keyboard focus, to be called after it opens.</summary>
    public ValueTask FocusAsync() => _tree.FocusAsync();

    /// <summary>
    /// A tree that never finished its first render has no module to release, and it returns at
    /// once.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_script is null)
        {
            return;
        }

        try
        {
            // The element is released before the module goes, because the module is the one
            // holding it.
            await _script.InvokeVoidAsync("release", _tree);
            await _script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page went before the module came back.
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Loaded beside the tree only, so no other page carries it.
            _script = await Script.InvokeAsync<IJSObjectReference>("import", TheScript);
            // Called once only, straight after the import, with the same element that later calls
            // of show and release pass in.
            await _script.InvokeVoidAsync("keep", _tree);
        }

        // Follow the focused row at the first render after it changes,
        // activedescendant does not scroll by itself. Never while nothing
        // has focus on the screen: then there is no row to follow.
        var active = ActiveId;

        // An unchanged focused row scrolls nothing, which keeps a parent that re-renders often
        // from pulling the view back on every render.
        if (active == _shown)
        {
            return;
        }

        // Recorded even when it is null, so a row that closes in a folder and then comes back into
        // view scrolls again.
        _shown = active;

        if (_script is not null && active is not null)
        {
            await _script.InvokeVoidAsync("show", _tree, active);
        }
    }

    // The rows of the folders that are open, depth first, folders mixed
    // with the requests of the level as they are given.
    private IEnumerable<TreeRow> Shown(IReadOnlyList<TreeItem> items, int level, Guid? parent)
    {
        foreach (var item in items)
        {
            yield return new TreeRow(item, level, parent);

            if (item.Kind == TreeItemKind.Folder && Expanded.Contains(item.Id))
            {
                foreach (var inner in Shown(item.Children, level + 1, item.Id))
                {
                    yield return inner;
                }
            }
        }
    }

    // The identifier of a row as the tree labels it, shared with the
    // attribute the activedescendant points at.
    private string RowId(Guid id) => $"{_named}-{id:N}";

    /// <summary>
    /// Choosing the row that already has focus raises nothing, so the parent does not re-render for
    /// no change.
    /// </summary>
    private Task SelectAsync(Guid id) =>
        id == Selected ? Task.CompletedTask : SelectedChanged.InvokeAsync(id);

    private Task ToggleAsync(Guid id)
    {
        // A new set each time rather than a change to the parameter, since the parent owns
        // Expanded and a changed set has to come back through ExpandedChanged.
        var expanded = new HashSet<Guid>(Expanded);

        // Remove reports whether the folder was open, so one call both closes an open folder and
        // tells a closed one to open.
        if (!expanded.Remove(id))
        {
            expanded.Add(id);
        }

        return ExpandedChanged.InvokeAsync(expanded);
    }

    // The one path the keyboard and the pointer both reach for the menu
    // of a row, which is then the focused one whichever asks.
    private async Task MenuAsync(Guid id, PopupPoint point)
    {
        // Focus moves first, so the menu opens for the row that is focused once it shows.
        await SelectAsync(id);
        await OnMenu.InvokeAsync(new(id, point, null));
    }

    // A pointer press that lands below every row, the menu of the
    // collection itself.
    private Task EmptyMenuAsync(MouseEventArgs pressed) =>
        OnMenu.InvokeAsync(new(null, new(pressed.ClientX, pressed.ClientY), null));

    private Task PressAsync(KeyboardEventArgs pressed)
    {
        var rows = Rows;
        // With no focused row, or one hidden in a closed folder, the index is -1 and both arrows
        // land on the first row.
        var index = Selected is { } current ? IndexOf(rows, current) : -1;
        var row = index >= 0 ? rows[index] : null;

        return pressed.Key switch
        {
            "ArrowDown" when rows.Count > 0 => SelectAsync(rows[index < 0 ? 0 : Math.Min(index + 1, rows.Count - 1)].Item.Id),
            "ArrowUp" when rows.Count > 0 => SelectAsync(rows[index < 0 ? 0 : Math.Max(index - 1, 0)].Item.Id),
            "ArrowRight" when row?.Item is { Kind: TreeItemKind.Folder } => Deeper(row!),
            "ArrowLeft" when row is not null => Shallower(row),
            "Enter" when row?.Item is { Kind: TreeItemKind.Request } => OnOpen.InvokeAsync(row!.Item.Id),
            "F2" when row is not null => OnRename.InvokeAsync(row.Item.Id),
            "Delete" when row is not null => OnRemove.InvokeAsync(row.Item.Id),
            "ContextMenu" or "F10" when row is not null && (pressed.Key == "ContextMenu" || pressed.ShiftKey) => OnMenu.InvokeAsync(new(row.Item.Id, null, RowId(row.Item.Id))),
            _ => Task.CompletedTask
        };
    }

    // The folder an arrow-right opens first, then steps into, which is
    // the first of its children.
    private Task Deeper(TreeRow folder) =>
        !Expanded.Contains(folder.Item.Id)
            ? ToggleAsync(folder.Item.Id)
            : folder.Item.Children.Count > 0 ? SelectAsync(folder.Item.Children[0].Id) : Task.CompletedTask;

    // The folder an open folder closes, than the folder one sits in.
    private Task Shallower(TreeRow row) =>
        row.Item.Kind == TreeItemKind.Folder && Expanded.Contains(row.Item.Id)
            ? ToggleAsync(row.Item.Id)
            : row.Parent is { } parent ? SelectAsync(parent) : Task.CompletedTask;

    /// <summary>
    /// A linear scan, which is enough while each key press already rebuilds every row of the tree.
    /// </summary>
    private static int IndexOf(IReadOnlyList<TreeRow> rows, Guid id)
    {
        for (var index = 0; index < rows.Count; index++)
        {
            if (rows[index].Item.Id == id)
            {
                return index;
            }
        }

        return -1;
    }
}
