using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Primitives.Inputs;

/// <summary>
/// A single line of text to fill in.
///
/// <para>
/// Carries no label of its own: the panel says what the field is, so the field
/// asks for it - and only gives it a voice, as an invisible label for a reader
/// that has no ear for the panel's.
/// </para>
/// </summary>
public sealed class TextField : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The module is imported on first use only, by SelectAsync; a field that is never selected
    /// never loads it.
    /// </summary>
    const string TheScript = "./_content/SylaZa.Ui/Primitives/Inputs/TextField.razor.js";

    /// <summary>
    /// One id per instance, so two fields on the same page never share the ids their error and hint
    /// are found by.
    /// </summary>
    readonly string _named = $"text-field-{Guid.NewGuid():N}";

    ElementReference _input;
    IJSObjectReference? _script;
    /// <summary>
    /// Set and cleared by the input's own focus events; the error is shown only while it is true.
    /// </summary>
    bool _focused;
    /// <summary>
    /// Starts hidden each time the component is created, so a masked code is dots until its owner
    /// presses the button.
    /// </summary>
    bool _revealed;

    /// <summary>The text, filled in. Two-way, as <see cref="InputText"/> does it.</summary>
    [Parameter]
    public string Value { get; set; } = string.Empty;

    /// <summary>Told of a changed text - the other half of <see cref="Value"/>.</summary>
    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    /// <summary>What the field is, for a reader that has no ear at all. Required.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>Shown while the field is empty - an example filling in, not a caption: it goes the moment the field is filled in.</summary>
    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>Whether what is filled in cannot be used: it turns the field's line red.</summary>
    [Parameter]
    public bool Invalid { get; set; }

    /// <summary>
    /// What is wrong with what is filled in, told on hover or focus. Nothing while <see cref="Invalid"/> is off.
    /// </summary>
    [Parameter]
    public string? Error { get; set; }

    /// <summary>Whether the field goes unheeded.</summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>Whether what is filled in is a slug, a key or a token - it is typed in code, so it is set in a monospaced face.</summary>
    [Parameter]
    public bool Code { get; set; }

    /// <summary>
    /// Whether the field is one cell of a grid of them - the OTP box - so a marker of focus underneath it holds
    /// still, however wide the text told in the cell grows.
    /// </summary>
    [Parameter]
    public bool Cell { get; set; }

    /// <summary>
    /// What is to be filled in: the slug that will travel in the address, the public key that will verify. Said
    /// small under the field.
    /// </summary>
    [Parameter]
    public string? Hint { get; set; }

    /// <summary>
    /// Whether what is filled in is a single-use code held secret - the authenticator's, the TOTP path - shown as
    /// dots until its owner asks to see it, a button at the field's end.
    /// </summary>
    [Parameter]
    public bool Masked { get; set; }

    [Inject]
    IStringLocalizer<TextField> Text { get; set; } = default!;

    [Inject]
    IJSRuntime Script { get; set; } = default!;

    string ErrorId => $"{_named}-error";

    string HintId => $"{_named}-hint";

    bool ShowsError => Invalid && !string.IsNullOrEmpty(Error);

    /// <summary>
    /// The ids aria-describedby points to, error first: an invalid field with a hint gives
    /// "text-field-…-error text-field-…-hint". Null when there is neither, so the attribute is left
    /// off rather than set empty.
    /// </summary>
    string? Described
    {
        get
        {
            var alerts = ShowsError ? new[] { ErrorId } : [];
            var notes = string.IsNullOrEmpty(Hint) ? [] : new[] { HintId };

            var described = string.Join(' ', alerts.Concat(notes));
            return described.Length is 0 ? null : described;
        }
    }

    /// <summary>Puts the cursor in the field, to fill in.</summary>
    public ValueTask FocusAsync() => _input.FocusAsync();

    /// <summary>
    /// Puts the cursor in the field with what has been filled in selected, so typing replaces it.
    /// </summary>
    public async ValueTask SelectAsync()
    {
        // Imported once and kept; later calls reuse the same module reference until DisposeAsync.
        _script ??= await Script.InvokeAsync<IJSObjectReference>("import", TheScript);
        await _script.InvokeVoidAsync("select", _input);
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing was imported if SelectAsync was never called, so there is nothing to let go of.
        if (_script is null)
        {
            return;
        }

        try
        {
            await _script.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page is gone before the module has been let go of: there is nothing left to let go of.
        }
    }

    Task Change(ChangeEventArgs change)
    {
        // A null or non-string value from the event becomes the empty string, keeping Value never
        // null.
        Value = change.Value as string ?? string.Empty;
        return ValueChanged.InvokeAsync(Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // A switch that is off adds nothing but a space, so the class list may hold extra spaces.
        builder.AddAttribute(1, "class",
            $"text-field {(Invalid ? "text-field-invalid" : null)} {(Disabled ? "text-field-disabled" : null)} {(Code ? "text-field-code" : null)} {(Cell ? "text-field-cell" : null)} {(Masked ? "text-field-masked" : null)}");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "text-field-control");

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "text-field-input");
        // Only a masked field is ever a password input; revealing it turns it back to text without
        // losing what was typed.
        builder.AddAttribute(6, "type", Masked && !_revealed ? "password" : "text");
        builder.AddAttribute(7, "value", Value);
        builder.AddAttribute(8, "placeholder", Placeholder);
        builder.AddAttribute(9, "disabled", Disabled);
        // Null leaves the attribute off, so unmasked fields keep the browser's own autocomplete.
        builder.AddAttribute(10, "autocomplete", Masked ? "off" : null);
        builder.AddAttribute(11, "aria-label", Label);
        // Null leaves the attribute off rather than writing "false".
        builder.AddAttribute(12, "aria-invalid", Invalid ? "true" : null);
        builder.AddAttribute(13, "aria-describedby", Described);
        // oninput, not onchange, so ValueChanged hears each keystroke rather than only on leaving
        // the field.
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Change));
        builder.AddAttribute(15, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _focused = true; }));
        builder.AddAttribute(16, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _focused = false; }));
        builder.AddElementReferenceCapture(17, value => _input = value);
        builder.CloseElement();

        if (Masked)
        {
            builder.OpenElement(18, "button");
            // An explicit button type, so the toggle never submits a form the field sits in.
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "text-field-reveal");
            builder.AddAttribute(21, "disabled", Disabled);
            // The button's name tells what pressing it will do next: "hide" while revealed, "show"
            // while dotted.
            builder.AddAttribute(22, "aria-label", Text[_revealed ? "TextField_Hide" : "TextField_Show"].Value);
            builder.AddAttribute(23, "aria-pressed", _revealed ? "true" : "false");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _revealed = !_revealed; }));
            builder.OpenComponent<Icon>(25);
            builder.AddComponentParameter(26, nameof(Icon.Name), _revealed ? "general/hide" : "general/show");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Rendered even without focus so the id aria-describedby points to always exists; focus
        // only adds the class that shows it.
        if (ShowsError)
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", $"text-field-error {(_focused ? "text-field-error-shown" : null)}");
            builder.AddAttribute(29, "id", ErrorId);
            builder.AddAttribute(30, "role", "tooltip");
            builder.AddContent(31, Error);
            builder.CloseElement();
        }

        // The hint's id is on the wrapping span, so the same id is found whatever Hint renders
        // inside.
        if (!string.IsNullOrEmpty(Hint))
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "text-field-hint");
            builder.AddAttribute(34, "id", HintId);
            builder.OpenComponent<Feedback.Hint>(35);
            builder.AddComponentParameter(36, nameof(Feedback.Hint.Text), Hint);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
