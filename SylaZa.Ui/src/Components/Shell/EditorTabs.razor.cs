using System.Globalization;
using SylaZa.Contracts.Requests;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// The row of open requests above the editor: an element per open request, the selected one marked, and the panel
/// beneath. Its shortcuts are kept by the script beside it while the strip is on the screen.
/// </summary>
public sealed class EditorTabs : ComponentBase, IAsyncDisposable
{
    /// <summary>The script beside this component's markup, fetched on the first render and kept for the component's life.</summary>
    private const string TheScript = "./_content/SylaZa.Ui/Components/Shell/EditorTabs.razor.js";

    /// <summary>The prefix of the elements' ids, which is what names an element back to the panel.</summary>
    private readonly string _named = $"editor-tab-{Guid.NewGuid():N}";

    /// <summary>The strip to keep the shortcuts on while it is on the screen.</summary>
    private ElementReference _root;

    /// <summary>The script beside the markup, brought on the first render and spoken to from then on.</summary>
    private IJSObjectReference? _script;

    /// <summary>The strip back as the file hands it the shortcuts.</summary>
    private DotNetObjectReference<EditorTabs>? _self;

    /// <summary>The open requests, selected one included, in their order.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<OpenTab> Tabs { get; set; }

    /// <summary>The request the editor shows, if any — its element marked as selected.</summary>
    [Parameter] public Guid? Selected { get; set; }

    /// <summary>What the strip is, read by a screen reader.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>An element chosen on the strip.</summary>
    [Parameter] public EventCallback<Guid> OnSelect { get; set; }

    /// <summary>
    /// A request to let go of — by the close icon, the middle button, or the shortcut. Whatever the page is to do
    /// about the copy held in the editor is its own to decide; the strip asks no question.
    /// </summary>
    [Parameter] public EventCallback<Guid> OnClose { get; set; }

    /// <summary>A shortcut asking to save the copy held in the editor.</summary>
    [Parameter] public EventCallback<Guid> OnSave { get; set; }

    /// <summary>The panel laid under the strip for the selected request.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>The shortcuts are served to <see cref="ShortcutAsync"/> through the file.</summary>
    [Inject] private IJSRuntime Script { get; set; } = null!;

    /// <summary>What the shortcut asks about is the selected element's, so the request closed or saved is the one the
    /// editor shows.</summary>
    [JSInvokable]
    public Task ShortcutAsync(string key) => Selected is not { } selected
        ? Task.CompletedTask
        : key.ToUpperInvariant() switch
        {
            "W" => OnClose.InvokeAsync(selected),
            "S" => OnSave.InvokeAsync(selected),
            _ => Task.CompletedTask
        };

    /// <summary>
    /// Disposal may come before the first render has finished importing, so a null script is
    /// skipped.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_script is not null)
        {
            try
            {
                // Release is called before the module is disposed, because after DisposeAsync the
                // reference can no longer be used.
                await _script.InvokeVoidAsync("release", _root);
                await _script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }

        // The .NET reference is disposed last, after the script has let go of it, so no shortcut
        // reaches a disposed object.
        _self?.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Script and reference are made once; later renders reuse them, since the strip's root
        // element stays the same.
        if (!firstRender) return;

        // The reference exists before the import so it can go to "keep" right away.
        _self = DotNetObjectReference.Create(this);
        _script = await Script.InvokeAsync<IJSObjectReference>("import", TheScript);
        await _script.InvokeVoidAsync("keep", _root, _self);
    }

    /// <summary>The element's id on the strip; the selected element's id is what the panel is labelled by.</summary>
    private string TabId(Guid id) => $"{_named}-{id.ToString("N", CultureInfo.InvariantCulture)}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "editor-tabs");
        builder.AddElementReferenceCapture(2, reference => _root = reference);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "editor-tabs-strip");
        builder.AddAttribute(5, "role", "tablist");
        builder.AddAttribute(6, "aria-label", Label);
        // Each tab is keyed by its request, so closing or reordering moves the matching EditorTab
        // rather than reusing another's state.
        foreach (var tab in Tabs)
        {
            builder.OpenComponent<EditorTab>(7);
            builder.AddComponentParameter(8, "Id", TabId(tab.Id));
            builder.AddComponentParameter(9, "Request", tab.Id);
            builder.AddComponentParameter(10, "Name", tab.Name);
            builder.AddComponentParameter(11, "Method", tab.Method);
            builder.AddComponentParameter(12, "Modified", tab.Modified);
            builder.AddComponentParameter(13, "Selected", tab.Id == Selected);
            // The lambda takes this iteration's tab, so each element reports its own request.
            builder.AddComponentParameter(14, "OnSelect", EventCallback.Factory.Create(this, () => OnSelect.InvokeAsync(tab.Id)));
            builder.AddComponentParameter(15, "OnClose", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(tab.Id)));
            builder.SetKey(tab.Id);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "editor-tabs-panel");
        builder.AddAttribute(18, "role", "tabpanel");
        // With no selection the attribute is null and so left off, instead of naming a tab that is
        // not there.
        builder.AddAttribute(19, "aria-labelledby", Selected is { } selected ? TabId(selected) : null);
        builder.AddContent(20, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
