using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using Jalronor.Sdk.Ui.Components.Editor;

namespace SylaZa.Ui.Components.Editor;

/// <summary>
/// Shows and edits a script or a body.
/// </summary>
/// <remarks>
/// The script paints the text into the element this component renders; the page sizes the box it is put in.
/// </remarks>
public sealed class CodeEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>The script, by the path it is loaded from.</summary>
    public const string Script = "./_content/SylaZa.Ui/Components/Editor/CodeEditor.razor.js";

    /// <summary>The text shown and edited, set by the editor's change event or by the page.</summary>
    [Parameter, EditorRequired]
    public required string Value { get; set; }

    /// <summary>Called when Value changes.</summary>
    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    /// <summary>The language whose colouring is used.</summary>
    [Parameter]
    public CodeLanguage Language { get; set; }

    /// <summary>Whether the text is shown rather than edited; shown by default, for editing turns it off.</summary>
    [Parameter]
    public bool ReadOnly { get; set; } = true;

    /// <summary>The editor's name, which becomes its heading to a reader of the page.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>How the script is loaded.</summary>
    [Inject]
    private IJSRuntime Scripts { get; set; } = null!;

    /// <summary>Where the editor is put.</summary>
    private ElementReference _host;

    /// <summary>The script, loaded once and used for every instance.</summary>
    private IJSObjectReference? _module;

    /// <summary>What listens for the editor changing the text.</summary>
    private DotNetObjectReference<CodeEditor>? _listener;

    /// <summary>The text last set on the editor, to tell a change made from here from one made there.</summary>
    private string? _written;

    /// <summary>The colouring the instance was made with, to make it again when the language changes.</summary>
    private CodeLanguage? _made;

    /// <summary>Whether the instance was made read-only.</summary>
    private bool _madeReadOnly;

    /// <summary>Whether the component has been taken off the page.</summary>
    private bool _disposed;

    /// <summary>Called by the script when the text is edited.</summary>
    /// <param name="value">The text now.</param>
    [JSInvokable]
    public Task ChangedAsync(string value)
    {
        // Recording the editor's own text first means the next render sees Value equal to _written
        // and does not write the same text back into the editor.
        _written = value;
        return ValueChanged.InvokeAsync(value);
    }

    /// <summary>Releases the editor and the script.</summary>
    public async ValueTask DisposeAsync()
    {
        // Set before any await, so an import still under way in the first render sees it and gives
        // the script back rather than mounting on a page that has gone.
        _disposed = true;
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("dispose", _host);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { /* The circuit is already gone; the editor goes with the page. */ }
            // Cleared even after a lost circuit, so the after-render step finds no script and does
            // nothing more.
            _module = null;
        }

        _listener?.Dispose();
        _listener = null;
    }

    /// <summary>Brings the editor up on the first render, redoes it when the language or read-only changes, and writes a changed value into it.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
            if (_disposed)
            {
                // The page left while the script was coming.
                await module.DisposeAsync();
                return;
            }

            _module = module;
            await MountAsync();
            return;
        }

        // Renders that come before the import has finished, or after disposal, have no script to
        // call.
        if (_module is null)
        {
            return;
        }

        // A change of language or of read-only makes the instance again rather than patching it,
        // and the text goes in with the new mount, so no separate write follows.
        if (_made != Language || _madeReadOnly != ReadOnly)
        {
            await _module.InvokeVoidAsync("dispose", _host);
            await MountAsync();
            return;
        }

        // Ordinal, so only a value that differs from the last one set here or reported from there
        // is written; writing the editor's own text back would disturb the editor's state while
        // typing.
        if (!String.Equals(_written, Value, StringComparison.Ordinal))
        {
            _written = Value;
            await _module.InvokeVoidAsync("write", _host, Value);
        }
    }

    /// <summary>Brings the editor up on the element, with its colouring, its listener, and whether it can be edited.</summary>
    /// <returns>When it is shown.</returns>
    private async Task MountAsync()
    {
        _made = Language;
        _madeReadOnly = ReadOnly;
        _written = Value;
        // The listener is made the first time the editor can be edited and then kept across
        // remounts; a read-only editor is given none, so it never calls back.
        _listener ??= ReadOnly ? null : DotNetObjectReference.Create(this);
        await _module!.InvokeVoidAsync("mount", _host, Value, Language.ToString(), Label, ReadOnly, ReadOnly ? null : _listener);
    }

    /// <summary>The element the editor is put in.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "code-editor");
        // Renders the language on the element so a change of language also changes the markup.
        builder.AddAttribute(2, "data-language", Language);
        builder.AddElementReferenceCapture(3, element => _host = element);
        builder.CloseElement();
    }
}
