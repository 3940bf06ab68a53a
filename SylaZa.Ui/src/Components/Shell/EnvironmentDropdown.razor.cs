using SylaZa.Contracts.Environments;

using SylaZa.Ui.Primitives.Navigation;

using SylaZa.Ui.Components.Overlays;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// The header control that picks which environment applies to a request: a dropdown
/// left of its anchor, listing <i>None</i>, every environment, and <i>Manage</i>. The
/// host owns both the active environment and the dialog <i>Manage</i> opens: choosing
/// an environment reports it through <see cref="OnSelect" />, and choosing <i>Manage</i>
/// reports through <see cref="OnManage" />.
/// </summary>
public sealed class EnvironmentDropdown : ComponentBase
{
    // No active environment: choosing it deactivates whatever was active.
    private const string NoneLine = "none";

    // One extra trailing popup line for managing environments; not itself selectable as
    // an active environment, so it's intercepted in ChooseAsync before the GUID parse.
    private const string ManageLine = "manage";

    /// <summary>
    /// The header button's id, which the popup is anchored to.
    /// </summary>
    private readonly string _id = $"environment-dropdown-{Guid.NewGuid():N}";

    /// <summary>
    /// Whether the popup is showing; the header button toggles it, and the popup's close turns it
    /// off.
    /// </summary>
    private bool _open;

    /// <summary>
    /// Every configured environment, in their persisted order, as the host hands them in.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<EnvironmentDraft> Environments { get; set; }

    /// <summary>
    /// The environment currently applied to requests, or <c>null</c> for
    /// none.
    /// </summary>
    [Parameter]
    public Guid? ActiveId { get; set; }

    /// <summary>
    /// Raised when <i>None</i> or an environment is chosen; <c>null</c> means
    /// <i>None</i>.
    /// </summary>
    [Parameter]
    public EventCallback<Guid?> OnSelect { get; set; }

    /// <summary>Raised when <i>Manage</i> is chosen.</summary>
    [Parameter]
    public EventCallback OnManage { get; set; }

    [Inject]
    private IStringLocalizer<EnvironmentDropdown> Text { get; set; } = null!;

    /// <summary>
    /// The active environment's name, or the None text when ActiveId is null or matches no
    /// environment in the list.
    /// </summary>
    private string Label =>
        Environments.FirstOrDefault(environment => environment.Id == ActiveId)?.Name ??
        Text["EnvironmentDropdown_None"];

    /// <summary>
    /// Rebuilt on every read, so the check marks always follow the current ActiveId and
    /// Environments.
    /// </summary>
    private IReadOnlyList<PopupLine> Lines
    {
        get
        {
            // Check marks keyed by id rather than by label: two environments can share
            // a name.
            List<PopupLine> lines =
            [
                new PopupLine {
                    // None is checked whenever no environment matches ActiveId, so a stale id
                    // shows as None rather than leaving nothing checked.
                    Id = NoneLine,
                    Label = Text["EnvironmentDropdown_None"],
                    Checked = Environments.All(environment => environment.Id != ActiveId)
                },
                .. Environments.Select(environment => new PopupLine {
                                           Id = environment.Id.ToString("N", System.Globalization.CultureInfo.InvariantCulture),
                                           Label = environment.Name, Checked = environment.Id == ActiveId
                                       })
            ];

            // Manage goes last, after a separator, so it never sits among the selectable
            // environments.
            lines.Add(new PopupLine
                { Id = ManageLine, Label = Text["EnvironmentDropdown_Manage"], SeparatorBefore = true });
            return lines;
        }
    }

    /// <summary>
    /// Manage and None are matched before the parse. Every other line id was written with the "N"
    /// format, so ParseExact with "N" reads it back into the same Guid.
    /// </summary>
    private Task ChooseAsync(PopupLine line) => line.Id switch {
        ManageLine => OnManage.InvokeAsync(),
        NoneLine => OnSelect.InvokeAsync(null),
        _ => OnSelect.InvokeAsync(
            Guid.ParseExact(line.Id, "N"))
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HeaderDropdown>(0);
        builder.AddComponentParameter(1, "Id", _id);
        builder.AddComponentParameter(2, "Label", Label);
        builder.AddComponentParameter(3, "Icon", "inline/variables");
        builder.AddComponentParameter(4, "Expanded", _open);
        // Toggling only flips the flag; the popup appears or disappears on the re-render that
        // follows the callback.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => { _open = !_open; }));
        builder.CloseComponent();

        if (_open)
        {
            // Rendered only while open, so the popup and its lines are rebuilt each time it opens.
            builder.OpenComponent<Popup>(6);
            builder.AddComponentParameter(7, "Lines", Lines);
            builder.AddComponentParameter(8, "Label", (string)Text["EnvironmentDropdown_Label"]);
            builder.AddComponentParameter(9, "Width", "var(--space-projects-popup-width)");
            builder.AddComponentParameter(10, "AnchorId", _id);
            builder.AddComponentParameter(11, "LeftToTheAnchor", true);
            builder.AddComponentParameter(12, "OnChoose", EventCallback.Factory.Create<PopupLine>(this, ChooseAsync));
            builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, () => { _open = false; }));
            builder.CloseComponent();
        }
    }
}
