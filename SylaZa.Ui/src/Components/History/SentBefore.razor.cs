using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Icons;
using SylaZa.Contracts.History;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;

namespace SylaZa.Ui.Components.History;

/// <summary>
/// The leading piece of one sent row — the method it sent with, then its final status, in the
/// same colours the request rows use for a method and the response panel for a status.
/// </summary>
public partial class SentBefore
{
    /// <summary>
    /// The sends the badge shows the method and status of.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public required SentSummary Sent { get; set; }

    [Inject]
    private IStringLocalizer<HistoryList> Text { get; set; } = null!;

    /// <summary>
    /// The fragment a row carries, built here so a view never names it.
    /// </summary>
    /// <param name="sent">
    /// The sends it shows.
    /// </param>
    public static RenderFragment Of(SentSummary sent) =>
        builder =>
        {
            // Sequence numbers are fixed constants, as the render tree diff expects for the same
            // frame across renders.
            builder.OpenComponent<SentBefore>(0);
            // The parameter is named through nameof so a rename of Sent cannot leave the fragment
            // passing a name the component no longer has.
            builder.AddComponentParameter(1, nameof(Sent), sent);
            builder.CloseComponent();
        };
}
