/*
 * Edits the name of an existing collection and sends a rename command through the dispatcher. The
 * field starts with the current name, and its text is selected after the first render. The
 * component can end in three ways: a success goes to OnRenamed, a collection that is already gone
 * goes to OnGone, and a cancel goes to OnCancel. Any other refusal stays in the dialog as an error
 * under the field, and focus returns there. Length checks and the clearing of refusals on typing
 * work the same way as when creating.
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
/// Can end without renaming, when the collection was deleted while the dialog was open.
/// </summary>
public sealed class RenameCollectionDialog : ComponentBase
{
    /// <summary>
    /// Raw input; only its trimmed length is checked, and it is sent untrimmed.
    /// </summary>
    private string _written = string.Empty;
    private LabelledInput? _name;
    /// <summary>
    /// Last refusal from the command, cleared by Write on every edit.
    /// </summary>
    private CollectionRefusal? _refused;
    /// <summary>
    /// Blocks repeat submits while the command runs.
    /// </summary>
    private bool _renaming;

    /// <summary>
    /// The collection being renamed.
    /// </summary>
    [Parameter, EditorRequired] public required CollectionSummary Collection { get; set; }

    /// <summary>
    /// Runs once the new name is in place.
    /// </summary>
    [Parameter] public EventCallback<Guid> OnRenamed { get; set; }

    /// <summary>
    /// Runs once the collection turns out to be gone, so there is nothing left to rename.
    /// </summary>
    [Parameter] public EventCallback OnGone { get; set; }

    /// <summary>
    /// Runs after Cancel is clicked or Escape is pressed.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private IStringLocalizer<RenameCollectionDialog> Text { get; set; } = default!;

    /// <summary>
    /// Surrounding spaces are ignored, so "  abc  " counts as 3 characters.
    /// </summary>
    private bool TooLong => _written.Trim().Length > CollectionNameLimits.MaximumLength;

    private bool CanRename =>
        !string.IsNullOrWhiteSpace(_written) &&
        !TooLong &&
        !_renaming;

    /// <summary>
    /// The local length error takes precedence over a stored refusal. NotFound and any unlisted
    /// value map to null, so the field is not marked invalid for them.
    /// </summary>
    private string? Refusal =>
        (TooLong ? CollectionRefusal.NameTooLong : _refused) switch
        {
            CollectionRefusal.NameRequired => Text["RenameCollection_NameRequired"].Value,
            CollectionRefusal.NameTooLong => Text["RenameCollection_NameTooLong", CollectionNameLimits.MaximumLength].Value,
            CollectionRefusal.NameTaken => Text["RenameCollection_NameTaken"].Value,
            _ => null,
        };

    /// <summary>
    /// Filled once at initialisation, so a later change to the Collection parameter does not
    /// overwrite what has been typed.
    /// </summary>
    protected override void OnInitialized()
    {
        _written = Collection.Name;
    }

    /// <summary>
    /// Selecting has to wait until after render, because the input reference is only captured
    /// during rendering. Selecting the whole name lets the first keystroke replace it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && _name is not null)
            await _name.SelectAsync();
    }

    private void Write(string written)
    {
        _written = written;
        _refused = null;
    }

    private async Task RenameAsync()
    {
        // Guards both the dialog submit and the Rename button.
        if (!CanRename) return;
        _renaming = true;
        CollectionChangeAnswer answer;
        try
        {
            // Targets the Id of the current Collection parameter, not a copy taken at
            // initialisation.
            answer = await Dispatcher.SendAsync(new RenameCollection(Collection.Id, _written));
        }
        finally
        {
            // Cleared in finally so a thrown send does not leave the button disabled.
            _renaming = false;
        }

        // No refusal means the rename succeeded.
        if (answer.Refusal is null)
        {
            await OnRenamed.InvokeAsync(Collection.Id);
            return;
        }

        // A missing collection ends the dialog through OnGone instead of showing an error, since
        // nothing is left to rename.
        if (answer.Refusal == CollectionRefusal.NotFound)
        {
            await OnGone.InvokeAsync();
            return;
        }

        _refused = answer.Refusal;
        // Renders the refusal before returning focus to the field.
        StateHasChanged();
        if (_name is not null)
            await _name.FocusAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["RenameCollection_Title"].Value);
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create(this, RenameAsync));
        builder.AddComponentParameter(3, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)NameField);
        builder.AddAttribute(12, "Buttons", (RenderFragment)DialogButtons);
        builder.CloseComponent();
    }

    private void NameField(RenderTreeBuilder builder)
    {
        // Read once so Invalid and Error agree.
        var refusal = Refusal;
        builder.OpenComponent<LabelledInput>(5);
        builder.AddComponentParameter(6, "Label", Text["RenameCollection_Name"].Value);
        builder.AddComponentParameter(7, "Value", _written);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, Write));
        builder.AddComponentParameter(9, "Invalid", refusal is not null);
        builder.AddComponentParameter(10, "Error", refusal);
        // Supplies the reference used by SelectAsync and FocusAsync.
        builder.AddComponentReferenceCapture(11, input => _name = (LabelledInput)input);
        builder.CloseComponent();
    }

    private void DialogButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(13);
        builder.AddComponentParameter(14, "Label", Text["RenameCollection_Cancel"].Value);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n        ");
        builder.OpenComponent<Button>(17);
        builder.AddComponentParameter(18, "Label", Text["RenameCollection_Rename"].Value);
        builder.AddComponentParameter(19, "Variant", ButtonVariant.Primary);
        // Disabled for a blank or too-long name and while renaming.
        builder.AddComponentParameter(20, "Disabled", !CanRename);
        builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, RenameAsync));
        builder.CloseComponent();
    }
}
