using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using SylaZa.Ui.Components.Collections;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// The list a <see cref="CollectionsButton"/> opens: every collection of the workspace matching the search, the one
/// the editor is in marked, and a foot that brings the collection back to none. It sits to the edge of the element
/// named by <see cref="AnchorId"/>.
/// </summary>
public sealed class CollectionsPopup : ComponentBase
{
    /// <summary>
    /// The foot's id, apart from any collection's.
    /// </summary>
    private const string CloseTheCollection = "close";

    /// <summary>
    /// Every collection of the workspace, in the order they are listed.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<Contracts.Collections.CollectionSummary> Collections { get; set; }

    /// <summary>The collection the editor is in, if any — the one marked as current.</summary>
    [Parameter] public Guid? Open { get; set; }

    /// <summary>The id of the collections button — the popup sits to its edge.</summary>
    [Parameter, EditorRequired] public required string AnchorId { get; set; }

    /// <summary>A collection chosen from the list.</summary>
    [Parameter] public EventCallback<Guid> OnChoose { get; set; }

    /// <summary>The foot: the editor back to no collection.</summary>
    [Parameter] public EventCallback OnCloseCollection { get; set; }

    /// <summary>Asked to go away.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IStringLocalizer<CollectionsPopup> Text { get; set; } = null!;

    private string _search = string.Empty;

    /// <summary>
    /// The popup's rows: the collections matching the search, then the foot that closes the collection.
    /// </summary>
    private IReadOnlyList<PopupLine> Lines
    {
        get
        {
            // Materialised once so the count for the foot's separator and the rows come from the
            // same pass.
            var matching = Matching().ToList();
            var lines = new List<PopupLine>();

            lines.AddRange(matching.Select(collection => new PopupLine
            {
                Id = collection.Id.ToString("N", System.Globalization.CultureInfo.InvariantCulture),
                Label = collection.Name,
                ProjectInitials = collection.Initials,
                ProjectColor = IdentityColors.ToProjectColor(collection.Color),
                Checked = collection.Id == Open
            }));

            // The foot is always added, even when nothing matches, so the collection can be closed
            // while a search shows no results.
            lines.Add(new PopupLine
            {
                Id = CloseTheCollection,
                Label = Text["CollectionsPopup_Close"],
                SeparatorBefore = matching.Count > 0
            });

            return lines;
        }
    }

    private IEnumerable<Contracts.Collections.CollectionSummary> Matching()
    {
        // Only surrounding spaces are dropped; inner spaces still have to match.
        var sought = _search.Trim();
        // An empty or all-space search shows every collection in its given order.
        if (sought.Length == 0) return Collections;

        // Matching follows the current culture and ignores case and accents, so "cafe" finds
        // "Café".
        var compare = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
        return Collections.Where(collection =>
            compare.IndexOf(collection.Name, sought, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) >= 0);
    }

    private void Search(ChangeEventArgs change)
    {
        // A null or non-string value counts as an empty search rather than failing.
        _search = change.Value as string ?? string.Empty;
    }

    /// <summary>
    /// The foot's id is "close", which "N" format never produces, since a Guid in it is 32 hex
    /// digits; every other id parses back to the collection it came from.
    /// </summary>
    private Task ChooseAsync(PopupLine line) => line.Id == CloseTheCollection
        ? OnCloseCollection.InvokeAsync()
        : OnChoose.InvokeAsync(Guid.ParseExact(line.Id, "N"));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, "Lines", Lines);
        builder.AddComponentParameter(2, "Label", Text["CollectionsPopup_Label"].Value);
        builder.AddComponentParameter(3, "Width", "var(--space-projects-popup-width)");
        builder.AddComponentParameter(4, "AnchorId", AnchorId);
        builder.AddComponentParameter(5, "LeftToTheAnchor", true);
        builder.AddComponentParameter(6, "OnChoose", EventCallback.Factory.Create<PopupLine>(this, ChooseAsync));
        builder.AddComponentParameter(7, "OnClose", OnClose);
        // Sequence numbers 9–20 are inside this fragment's own builder and do not clash with those
        // of the outer tree.
        builder.AddComponentParameter(8, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(9, "span");
            header.AddAttribute(10, "class", "collections-popup-search");

            header.OpenComponent<Icon>(11);
            header.AddComponentParameter(12, "Name", "general/search");
            header.CloseComponent();

            header.OpenElement(13, "input");
            header.AddAttribute(14, "class", "collections-popup-search-input");
            header.AddAttribute(15, "type", "text");
            header.AddAttribute(16, "value", _search);
            header.AddAttribute(17, "placeholder", Text["CollectionsPopup_Search"].Value);
            header.AddAttribute(18, "aria-label", Text["CollectionsPopup_Search"].Value);
            // The attribute carries no value; it marks the search input for the popup to focus.
            header.AddAttribute(19, "data-popup-focus");
            // The search changes on every keystroke, and each change re-renders and filters the
            // list again.
            header.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
            header.CloseElement();

            header.CloseElement();
        }));
        builder.CloseComponent();
    }
}
