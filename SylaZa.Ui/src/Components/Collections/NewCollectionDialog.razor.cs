/*
 * Collects a name for a new collection and sends a create command through the dispatcher. The
 * typed text lives in `_written`. Over-long names are caught locally while typing, and other
 * refusals come back from the command and stay until the next keystroke. On success the new id
 * goes to the parent, and nothing else changes here. On a refusal the message is shown under the
 * field and focus returns to the input.
 */
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Application.Collections;
using SylaZa.Contracts.Collections;
using SylaZa.Ui.Components.Forms;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Application.Dispatching;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// Asks for a name first.
/// </summary>
public sealed class NewCollectionDialog : ComponentBase
{
    /// <summary>
    /// Holds the raw input, untrimmed; trimming is applied only when the length is checked.
    /// </summary>
    private string _written = string.Empty;
    /// <summary>
    /// Captured during rendering so focus can be returned after a refusal.
    /// </summary>
    private LabelledInput? _name;
    /// <summary>
    /// Holds the last refusal from the command; Write clears it so an old error does not outlive an
    /// edit.
    /// </summary>
    private CollectionRefusal? _refused;
    /// <summary>
    /// Set while the command is in flight, which disables Create and makes a second submit a no-op.
    /// </summary>
    private bool _creating;

    /// <summary>
    /// Runs after the collection is in place, with its <see cref="Guid"/>.
    /// </summary>
    [Parameter] public EventCallback<Guid> OnCreated { get; set; }

    /// <summary>
    /// Runs after Cancel is clicked or Escape is pressed.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private IStringLocalizer<NewCollectionDialog> Text { get; set; } = default!;

    /// <summary>
    /// Trimmed length is measured, so surrounding spaces do not count: "  abc  " counts as 3.
    /// </summary>
    private bool TooLong => _written.Trim().Length > CollectionNameLimits.MaximumLength;

    private bool CanCreate =>
        !string.IsNullOrWhiteSpace(_written) &&
        !TooLong &&
        !_creating;

    /// <summary>
    /// The local length check wins over any stored refusal, so the length error appears while
    /// typing without a round trip. A refusal not listed here maps to null, which leaves the field
    /// unmarked.
    /// </summary>
    private string? Refusal =>
        (TooLong ? CollectionRefusal.NameTooLong : _refused) switch
        {
            CollectionRefusal.NameRequired => Text["NewCollection_NameRequired"].Value,
            CollectionRefusal.NameTooLong => Text["NewCollection_NameTooLong", CollectionNameLimits.MaximumLength].Value,
            CollectionRefusal.NameTaken => Text["NewCollection_NameTaken"].Value,
            _ => null,
        };

    private void Write(string written)
    {
        _written = written;
        _refused = null;
    }

    private async Task CreateAsync()
    {
        // Both the dialog's submit and the Create button call this, so the same guard covers both
        // paths.
        if (!CanCreate) return;
        _creating = true;
        NewCollectionAnswer answer;
        try
        {
            answer = await Dispatcher.SendAsync(new CreateCollection(_written));
        }
        finally
        {
            // In a finally block, so the flag is cleared even if sending throws; the exception
            // still propagates.
            _creating = false;
        }

        // A created id means success; the parent takes over and the dialog state is left as it is.
        if (answer.CreatedId is { } id)
        {
            await OnCreated.InvokeAsync(id);
            return;
        }

        _refused = answer.Refusal;
        // Asks for a render so the refusal is shown, then puts the cursor back in the field so the
        // name can be corrected.
        StateHasChanged();
        if (_name is not null)
            await _name.FocusAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["NewCollection_Title"].Value);
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create(this, CreateAsync));
        builder.AddComponentParameter(3, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)NameField);
        builder.AddAttribute(12, "Buttons", (RenderFragment)DialogButtons);
        builder.CloseComponent();
    }

    private void NameField(RenderTreeBuilder builder)
    {
        // Read once so Invalid and Error come from the same value.
        var refusal = Refusal;
        builder.OpenComponent<LabelledInput>(5);
        builder.AddComponentParameter(6, "Label", Text["NewCollection_Name"].Value);
        builder.AddComponentParameter(7, "Value", _written);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, Write));
        builder.AddComponentParameter(9, "Invalid", refusal is not null);
        builder.AddComponentParameter(10, "Error", refusal);
        builder.AddComponentReferenceCapture(11, input => _name = (LabelledInput)input);
        builder.CloseComponent();
    }

    private void DialogButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(13);
        builder.AddComponentParameter(14, "Label", Text["NewCollection_Cancel"].Value);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n        ");
        builder.OpenComponent<Button>(17);
        builder.AddComponentParameter(18, "Label", Text["NewCollection_Create"].Value);
        builder.AddComponentParameter(19, "Variant", ButtonVariant.Primary);
        // Disabled while the name is blank, too long or still being created.
        builder.AddComponentParameter(20, "Disabled", !CanCreate);
        builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, CreateAsync));
        builder.CloseComponent();
    }
}
