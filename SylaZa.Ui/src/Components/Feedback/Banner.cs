using Jalronor.Sdk.Ui.Components.Feedback;
using SylaZa.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Icons;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// A notice that states its severity and, optionally, one action that leads somewhere.
/// </summary>
public sealed class Banner : ComponentBase
{
	/// <summary>The notice's text.</summary>
	[Parameter, EditorRequired]
	public required string Text { get; set; }

	/// <summary>How grave this is. Picks the glyph and the tint, and nothing else.</summary>
	[Parameter]
	public BannerKind Kind { get; set; }

	/// <summary>
	/// The label of the one action that leads somewhere, or <see langword="null"/> for a
	/// plain notice.
	/// </summary>
	[Parameter]
	public string? ActionLabel { get; set; }

	/// <summary>Raised when the action activates.</summary>
	[Parameter]
	public EventCallback OnAction { get; set; }

	/// <summary>
	/// Any kind other than Error or Info, including the default value, falls back to the warning
	/// glyph; Css uses the same mapping, so glyph and tint always agree.
	/// </summary>
	private string Glyph => Kind switch
	{
		BannerKind.Error => "status/error",
		BannerKind.Info => "status/info",
		_ => "status/warning",
	};

	private string Css => Kind switch
	{
		BannerKind.Error => "banner-error",
		BannerKind.Info => "banner-info",
		_ => "banner-warning",
	};

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(sequence: 0, elementName: "div");
		__builder.AddAttribute(sequence: 1, name: "class", value: "banner " + Css);
		// Stays role status whatever Kind is, so an error is announced politely like any other
		// notice.
		__builder.AddAttribute(sequence: 2, name: "role", value: "status");
		{
			__builder.OpenElement(sequence: 3, elementName: "span");
			__builder.AddAttribute(sequence: 4, name: "class", value: "banner-icon");
			{
				__builder.OpenComponent<Icon>(sequence: 5);
				__builder.AddComponentParameter(sequence: 6, name: "Name", value: RuntimeHelpers.TypeCheck((Glyph)));
				__builder.CloseComponent();
			}

			__builder.CloseElement();
			__builder.AddMarkupContent(sequence: 7, markupContent: @"
    ");
			__builder.OpenElement(sequence: 8, elementName: "span");
			__builder.AddAttribute(sequence: 9, name: "class", value: "banner-text");
			__builder.AddContent(sequence: 10, Text);
			__builder.CloseElement();
			// The action renders only with a label; setting OnAction without ActionLabel shows
			// nothing to click.
			if (ActionLabel is not null)
			{
				__builder.OpenElement(sequence: 11, elementName: "span");
				__builder.AddAttribute(sequence: 12, name: "class", value: "banner-actions");
				{
					__builder.OpenComponent<Link>(sequence: 13);
					__builder.AddComponentParameter(sequence: 14, name: "Label", value: RuntimeHelpers.TypeCheck((ActionLabel)));
					__builder.AddComponentParameter(sequence: 15, name: "OnClick", value: RuntimeHelpers.TypeCheck((EventCallback)(EventCallback.Factory.Create(this, OnAction))));
					__builder.CloseComponent();
				}

				__builder.CloseElement();
			}
		}

		__builder.CloseElement();
	}
}
