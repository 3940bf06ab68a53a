/*
 * Renders one paragraph with class "not-found", both at /not-found and as the page the router
 * shows when no route matches.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui;

[Route("/not-found")]
public class NotFoundPage : ComponentBase
{
    [Inject]
    private IStringLocalizer<NotFoundPage> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "p");
        __builder.AddAttribute(1, "class", "not-found");
        // The text is looked up by key in the localizer's resources for NotFoundPage.
        __builder.AddContent(2, Text["NotFoundPage_Text"]);

        __builder.CloseElement();
    }
}
