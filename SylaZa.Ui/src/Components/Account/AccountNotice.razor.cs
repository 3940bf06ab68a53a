using BannerKind = Jalronor.Sdk.Ui.Components.Feedback.BannerKind;
using SylaZa.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Account;

/// <summary>
/// A titled notice that asks for something before the rest of the screen can be
/// used, labelled by its title for the screen reader.
/// </summary>
public sealed class AccountNotice : ComponentBase
{
    /// <summary>
    /// Unique per instance so the aria-labelledby link below points to this notice's own heading
    /// when several notices are shown.
    /// </summary>
    private readonly string _id = $"account-notice-{Guid.NewGuid():N}";

    /// <summary>
    /// What is needed.
    /// </summary>
    [Parameter, EditorRequired] public required string Title { get; set; }

    /// <summary>
    /// The explanation, shown in the banner.
    /// </summary>
    [Parameter, EditorRequired] public required string Text { get; set; }

    /// <summary>
    /// How the notice is toned.
    /// </summary>
    [Parameter] public BannerKind Kind { get; set; }

    /// <summary>
    /// Anything said in full below the banner.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The answers.
    /// </summary>
    [Parameter] public RenderFragment? Buttons { get; set; }

    private string TitleId => _id + "-title";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var titleId = TitleId;
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "account-notice");
        // Names the section by its h2 for screen readers; the id must match the one set on the
        // heading.
        builder.AddAttribute(2, "aria-labelledby", titleId);

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "account-notice-title");
        builder.AddAttribute(6, "id", titleId);
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n    ");

        builder.OpenComponent<Banner>(10);
        builder.AddComponentParameter(11, "Text", Text);
        builder.AddComponentParameter(12, "Kind", Kind);
        builder.CloseComponent();

        // The paragraph wrapper is only emitted when there is extra content, so no empty paragraph
        // appears.
        if (ChildContent is not null)
        {
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "account-notice-text");
            builder.AddContent(16, ChildContent);
            builder.CloseElement();
        }

        // The button container is always emitted, even with no Buttons, so the layout stays the
        // same.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "account-notice-buttons");
        builder.AddContent(20, Buttons);
        builder.CloseElement();

        builder.CloseElement();
    }
}
