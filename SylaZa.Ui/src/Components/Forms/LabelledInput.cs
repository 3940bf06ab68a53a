using SylaZa.Ui.Primitives.Inputs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Forms;

/// <summary>
/// An inline <c>Label: [control]</c> pair. Clicking the label focuses the control, which
/// is the reason to reach for it over a bare <see cref="TextField"/>.
/// </summary>
/// <remarks>
/// By default the pair is a <c>&lt;label&gt;</c> wrapping its own text field. When the
/// caller supplies <see cref="ChildContent"/>, the pair is a <c>&lt;div&gt;</c> around
/// that content instead.
/// </remarks>
public sealed class LabelledInput : ComponentBase
{
	/// <summary>
	/// Set only when the built-in field renders; stays null while ChildContent supplies the
	/// control, which makes FocusAsync and SelectAsync no-ops.
	/// </summary>
	private TextField? _field;

	/// <summary>The label's text, which also names the control for assistive technology.</summary>
	[Parameter, EditorRequired]
	public required string Label { get; set; }

	/// <summary>The value, <see cref="string.Empty"/> when unset.</summary>
	[Parameter]
	public string Value { get; set; } = string.Empty;

	/// <summary>
	/// Raised when the control's value changes.
	/// </summary>
	[Parameter]
	public EventCallback<string> ValueChanged { get; set; }

	/// <summary>Whether to mark the control as failing validation.</summary>
	[Parameter]
	public bool Invalid { get; set; }

	/// <summary>The message shown alongside the control while it is <see cref="Invalid"/>.</summary>
	[Parameter]
	public string? Error { get; set; }

	/// <summary>Whether to mask the value.</summary>
	[Parameter]
	public bool Masked { get; set; }

	/// <summary>
	/// When set, this is rendered in place of the built-in text field, for a select, a
	/// radio set or another control; the <see cref="Value"/>, <see cref="Invalid"/>,
	/// <see cref="Error"/> and <see cref="Masked"/> parameters are then ignored.
	/// </summary>
	[Parameter]
	public RenderFragment? ChildContent { get; set; }

	/// <summary>
	/// Moves focus into the built-in text field; does nothing when the caller supplies the control.
	/// </summary>
	/// <returns>A task that completes once the control is focused.</returns>
	public ValueTask FocusAsync() => _field?.FocusAsync() ?? ValueTask.CompletedTask;

	/// <summary>
	/// Moves focus into the built-in text field and selects its text.
	/// </summary>
	/// <returns>
	/// A task that completes once the control is focused and its text is selected.
	/// </returns>
	public ValueTask SelectAsync() => _field?.SelectAsync() ?? ValueTask.CompletedTask;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// The two branches use disjoint sequence numbers, 0–15 and 16–24, so switching between
		// them replaces the whole subtree instead of diffing a label against a div.
		if (ChildContent is null)
		{
			// The common case: the component owns the control, so a `<label>` wrapping
			// it makes a click on the text focus the field.
			__builder.OpenElement(sequence: 0, elementName: "label");
			__builder.AddAttribute(sequence: 1, name: "class", value: "labelled-input");
			{
				__builder.OpenElement(sequence: 2, elementName: "span");
				__builder.AddAttribute(sequence: 3, name: "class", value: "labelled-input-label");
				__builder.AddContent(sequence: 4, Label);
				__builder.CloseElement();
				__builder.AddMarkupContent(sequence: 5, markupContent: @"
        ");
				__builder.OpenElement(sequence: 6, elementName: "span");
				__builder.AddAttribute(sequence: 7, name: "class", value: "labelled-input-control");
				{
					__builder.OpenComponent<TextField>(sequence: 8);
					// The field also gets Label so it keeps an accessible name of its own, beside
					// the visible span.
					__builder.AddComponentParameter(sequence: 9, name: "Label", value: RuntimeHelpers.TypeCheck((Label)));
					__builder.AddComponentParameter(sequence: 10, name: "Value", value: RuntimeHelpers.TypeCheck((Value)));
					// Forwards the caller's callback unchanged; LabelledInput holds no copy of the
					// value, so Value must be fed back by the caller for typing to stick.
					__builder.AddComponentParameter(sequence: 11, name: "ValueChanged", value: RuntimeHelpers.TypeCheck((EventCallback<string>)(EventCallback.Factory.Create<string>(this, ValueChanged))));
					__builder.AddComponentParameter(sequence: 12, name: "Invalid", value: RuntimeHelpers.TypeCheck((Invalid)));
					__builder.AddComponentParameter(sequence: 13, name: "Error", value: RuntimeHelpers.TypeCheck((Error)));
					__builder.AddComponentParameter(sequence: 14, name: "Masked", value: RuntimeHelpers.TypeCheck((Masked)));
					__builder.AddComponentReferenceCapture(sequence: 15, componentReferenceCaptureAction: (__value) => _field = ((TextField)__value));
					__builder.CloseComponent();
				}

				__builder.CloseElement();
			}

			__builder.CloseElement();
			return;
		}

		// The caller owns the control, so this is a `<div>` rather than a `<label>`: a
		// label wrapping a `<select>` or a `<fieldset>` would make the label's accessible
		// name swallow the whole subtree.
		__builder.OpenElement(sequence: 16, elementName: "div");
		__builder.AddAttribute(sequence: 17, name: "class", value: "labelled-input");
		{
			__builder.OpenElement(sequence: 18, elementName: "span");
			__builder.AddAttribute(sequence: 19, name: "class", value: "labelled-input-label");
			__builder.AddContent(sequence: 20, Label);
			__builder.CloseElement();
			__builder.AddMarkupContent(sequence: 21, markupContent: @"
        ");
			__builder.OpenElement(sequence: 22, elementName: "span");
			__builder.AddAttribute(sequence: 23, name: "class", value: "labelled-input-control");
			// The label span is not associated with this content, so the caller's control has to
			// carry its own accessible name.
			__builder.AddContent(sequence: 24, ChildContent);
			__builder.CloseElement();
		}

		__builder.CloseElement();
	}
}
