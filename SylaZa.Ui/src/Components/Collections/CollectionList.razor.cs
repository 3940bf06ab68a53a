using SylaZa.Contracts.Collections;
using SylaZa.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// The collections, down the Collections panel.
/// </summary>
public sealed class CollectionList : ComponentBase, IAsyncDisposable
{
    /// <summary>The script, by the path it is loaded from.</summary>
    private const string TheScript = "./_content/SylaZa.Ui/Components/Collections/CollectionList.razor.js";

    /// <summary>How this list's rows are named in the document.</summary>
    private readonly string _named = $"collections-{Guid.NewGuid():N}";

    /// <summary>How the script is loaded.</summary>
    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    /// <summary>The collections shown.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<CollectionSummary> Items { get; set; }

    /// <summary>The collection chosen.</summary>
    [Parameter]
    public Guid? Selected { get; set; }

    /// <summary>Called when a different collection is chosen.</summary>
    [Parameter]
    public EventCallback<Guid> SelectedChanged { get; set; }

    /// <summary>Called for the menu of the collection the menu is opened on.</summary>
    [Parameter]
    public EventCallback<CollectionMenuRequest> OnMenu { get; set; }

    /// <summary>Called when a collection is asked to open.</summary>
    [Parameter]
    public EventCallback<Guid> OnOpen { get; set; }

    /// <summary>Called when a collection is asked to be removed.</summary>
    [Parameter]
    public EventCallback<Guid> OnRemove { get; set; }

    /// <summary>The list's name, which becomes its heading to a reader of the page.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>The id of the row of the chosen collection, if it is in the list.</summary>
    private string? ActiveId => Selected is { } selected && Items.Any(item => item.Id == selected) ? RowId(selected) : null;

    /// <summary>The list element, which the script and the keys are given.</summary>
    private ElementReference _list;

    /// <summary>The script this holds the scroll with.</summary>
    private IJSObjectReference? _script;

    /// <summary>The row the scroll was last asked of, why the page's script is not asked twice for a row it has already scrolled to.</summary>
    private string? _shown;

    /// <summary>Takes the keyboard, that its keys reach the list rather than the page and its other handlers.</summary>
    public ValueTask FocusAsync() => _list.FocusAsync();

    /// <summary>Gives the page's script back.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_script is null)
        {
            return;
        }

        try
        {
            await _script.InvokeVoidAsync("release", _list);
            await _script.DisposeAsync();
        }
        catch (JSDisconnectedException) { /* The circuit is already gone; the page's script goes with it. */ }
    }

    /// <summary>Brings the page's script up on the first render, and holds the scroll on the row that now has the focus.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Imported on the first render only, because the list element exists in the document
            // only after it.
            _script = await Script.InvokeAsync<IJSObjectReference>("import", TheScript);
            await _script.InvokeVoidAsync("keep", _list);
        }

        // Runs on every render, not just the first, so a choice made by click, key or the page is
        // scrolled to once the row is in the document.
        var active = ActiveId;
        // Both null, as when nothing is chosen or the chosen collection is not listed, also counts
        // as unchanged.
        if (active == _shown)
        {
            // Nothing the page's script is told of has changed.
            return;
        }

        // Recorded even when the active row is null, so choosing the same collection again after
        // it left the list scrolls to it again.
        _shown = active;
        if (_script is not null && active is not null)
        {
            await _script.InvokeVoidAsync("show", _list, active);
        }
    }

    /// <summary>The id of the row a collection is on, which the page's script is asked for and the keyboard focus.</summary>
    private string RowId(Guid id) => $"{_named}-{id:N}";

    /// <summary>Chooses a collection.</summary>
    /// <param name="id">The collection chosen.</param>
    private Task SelectAsync(Guid id) => SelectedChanged.InvokeAsync(id);

    /// <summary>Chooses a collection and opens its menu where the right press was.</summary>
    /// <param name="id">The collection.</param>
    /// <param name="point">Where it was pressed.</param>
    private async Task MenuAsync(Guid id, PopupPoint point)
    {
        await SelectAsync(id);
        await OnMenu.InvokeAsync(new CollectionMenuRequest(id, point, null));
    }

    /// <summary>Takes a key pressed on the list.</summary>
    /// <param name="pressed">The key.</param>
    private Task PressAsync(KeyboardEventArgs pressed)
    {
        // The chosen collection, if it is still in the list.
        var chosen = Selected is { } selected && Items.Any(item => item.Id == selected) ? selected : (Guid?)null;

        switch (pressed.Key)
        {
            // The menu key alone, or Shift+F10, opens the menu; it is placed by the row's id
            // rather than a point, as no pointer press gave one.
            case "ContextMenu" or "F10" when chosen is { } menu && (pressed.Key == "ContextMenu" || pressed.ShiftKey):
                return OnMenu.InvokeAsync(new CollectionMenuRequest(menu, null, RowId(menu)));

            case "Delete" when chosen is { } removed:
                return OnRemove.InvokeAsync(removed);

            case "Enter" when chosen is { } opened:
                return OnOpen.InvokeAsync(opened);
        }

        // Only the up and down arrows move the choice; other keys fall through here and do
        // nothing.
        var forward = pressed.Key switch { "ArrowDown" => 1, "ArrowUp" => -1, _ => 0 };
        if (forward == 0 || Items.Count == 0)
        {
            return Task.CompletedTask;
        }

        // The list is copied to find the index; -1 when nothing is chosen or the chosen one is not
        // listed.
        var at = Selected is { } current ? Items.ToList().FindIndex(item => item.Id == current) : -1;
        // From no known row, either arrow chooses the first; otherwise the move stops at the ends,
        // so with three rows Up on index 0 stays at 0.
        var to = at < 0 ? 0 : Math.Clamp(at + forward, 0, Items.Count - 1);
        // Nothing is raised when the move is stopped at an end.
        return to == at ? Task.CompletedTask : SelectAsync(Items[to].Id);
    }

    /// <summary>The list and a row for each collection.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "collection-list");
        builder.AddAttribute(2, "role", "listbox");
        // Makes the list focusable, so it takes the keys itself while the active row is named
        // through aria-activedescendant.
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "aria-activedescendant", ActiveId);
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        // Stops the browser's own menu anywhere in the list, including the space between rows.
        builder.AddEventPreventDefaultAttribute(7, "oncontextmenu", true);
        builder.AddElementReferenceCapture(8, element => _list = element);
        foreach (var collection in Items)
        {
            builder.OpenComponent<CollectionListItem>(9);
            builder.AddComponentParameter(10, "Collection", collection);
            builder.AddComponentParameter(11, "Id", RowId(collection.Id));
            builder.AddComponentParameter(12, "Selected", Selected == collection.Id);
            builder.AddComponentParameter(13, "OnSelect", EventCallback.Factory.Create<Guid>(this, SelectAsync));
            builder.AddComponentParameter(14, "OnOpen", EventCallback.Factory.Create<Guid>(this, OnOpen));
            builder.AddComponentParameter(15, "OnMenu", EventCallback.Factory.Create<PopupPoint>(this, point => MenuAsync(collection.Id, point)));
            // Keyed by the collection so each row keeps its component when the list is reordered
            // or a collection is removed.
            builder.SetKey(collection.Id);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
