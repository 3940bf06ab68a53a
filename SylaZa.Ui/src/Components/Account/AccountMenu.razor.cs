/*
 * Renders the account button in the header and, while it is open, a popup anchored to that button
 * that shows the current plan and offers two actions. The `_open` flag drives both halves:
 * clicking the button flips it, and it decides whether the popup is rendered at all. Picking a
 * line or closing the popup resets it before anything else happens. In the demo host both actions
 * stay visible but are disabled and carry a hint explaining why.
 */
using Jalronor.Sdk.ApiClient.ProductAccess;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Navigation;
using Jalronor.Sdk.Desktop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Account;

/// <summary>
/// Shows who the session belongs to, lets them open the account site, and signs
/// them out.
/// </summary>
public sealed class AccountMenu : ComponentBase
{
    private const string Manage = "manage";
    private const string SignOut = "sign-out";

    /// <summary>
    /// A fresh Guid per instance keeps the id unique when several menus render on one page, because
    /// the popup finds the button through this id.
    /// </summary>
    private readonly string _id = $"account-menu-{Guid.NewGuid():N}";
    private bool _open;

    /// <summary>
    /// Whether the header behind it is filled.
    /// </summary>
    [Parameter] public bool Light { get; set; }

    /// <summary>
    /// Runs when the user signs out.
    /// </summary>
    [Parameter] public EventCallback OnSignOut { get; set; }

    [Inject] private ProductAccess Account { get; set; } = default!;
    [Inject] private JalronorSite Site { get; set; } = default!;
    [Inject] private IStringLocalizer<AccountMenu> Text { get; set; } = default!;
    [Inject] private DesktopHostKind Host { get; set; }

    /// <summary>
    /// Demo mode is read from the injected host kind, so it is fixed for the life of the component.
    /// </summary>
    private bool InTheDemo => Host == DesktopHostKind.Demo;

    /// <summary>
    /// The hint is null outside the demo, so enabled lines show no hint.
    /// </summary>
    private string? Unavailable =>
        InTheDemo ? Text["AccountMenu_UnavailableInTheDemo"].Value : null;

    /// <summary>
    /// Expression-bodied, so the list is rebuilt on every read and always reflects the current
    /// localisation and demo state.
    /// </summary>
    private IReadOnlyList<PopupLine> Lines =>
    [
        new()
        {
            // Ids are the constants that ChooseAsync switches on; a line with any other id does
            // nothing when chosen.
            Id = Manage,
            Label = Text["AccountMenu_Manage"],
            Icon = "general/externalLink",
            Disabled = InTheDemo,
            Hint = Unavailable,
        },
        new()
        {
            Id = SignOut,
            Label = Text["AccountMenu_SignOut"],
            Icon = "general/exit",
            SeparatorBefore = true,
            Disabled = InTheDemo,
            Hint = Unavailable,
        },
    ];

    /// <summary>
    /// Known plan ids map to localised names; both "renromex.unsubscribed" and a missing plan show as
    /// no plan, and any other id is shown raw.
    /// </summary>
    private string PlanName => Account.PlanId switch
    {
        "renromex.personal" => Text["AccountMenu_Plan_Personal"],
        "renromex.business" => Text["AccountMenu_Plan_Business"],
        "renromex.unsubscribed" or null => Text["AccountMenu_Plan_None"],
        var other => other,
    };

    /// <summary>
    /// The handler is wrapped in an EventCallback bound to this component, so Blazor re-renders
    /// after each toggle.
    /// </summary>
    private void Toggle() => _open = !_open;

    private Task ChooseAsync(PopupLine line)
    {
        // Closing first means the popup is gone on the next render, whatever the chosen action
        // does.
        _open = false;
        // Manage opens the account's subscription page with no cancellation; sign-out is left to
        // the parent.
        return line.Id switch
        {
            Manage => Site.SubscriptionAsync(CancellationToken.None),
            SignOut => OnSignOut.InvokeAsync(),
            _ => Task.CompletedTask,
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HeaderDropdown>(0);
        builder.AddComponentParameter(1, "Id", _id);
        builder.AddComponentParameter(2, "Label", Account.Name);
        builder.AddComponentParameter(3, "Light", Light);
        builder.AddComponentParameter(4, "Expanded", _open);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, Toggle));
        builder.CloseComponent();

        // When closed, only the header button is rendered.
        if (!_open) return;

        builder.OpenComponent<Popup>(6);
        builder.AddComponentParameter(7, "Lines", Lines);
        builder.AddComponentParameter(8, "Label", Text["AccountMenu_Label"].Value);
        builder.AddComponentParameter(9, "Width", "var(--space-projects-popup-width)");
        builder.AddComponentParameter(10, "AnchorId", _id);
        builder.AddComponentParameter(11, "LeftToTheAnchor", true);
        builder.AddComponentParameter(12, "OnChoose", EventCallback.Factory.Create<PopupLine>(this, ChooseAsync));
        // Dismissing the popup without choosing only closes it.
        builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, () => { _open = false; }));
        builder.AddAttribute(14, "Header", (RenderFragment)PlanHeader);
        builder.CloseComponent();
    }

    private void PlanHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "account-menu-plan");
        builder.AddAttribute(17, "data-state", "plan");
        // The plan name is formatted into a localised sentence rather than shown on its own.
        builder.AddContent(19, Text["AccountMenu_Plan", PlanName].Value);
        builder.CloseElement();
    }
}
