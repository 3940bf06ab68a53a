using Jalronor.Sdk.Ui.Primitives.Feedback;
using SylaZa.Contracts.Collections;
using SylaZa.Ui.Primitives.Feedback;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// Where the colours a collection is given begin being the colours of the page.
/// </summary>
internal static class CollectionColors
{
    /// <summary>Which of the page's colours is the one a colour a collection is given is.</summary>
    /// <param name="color">The colour.</param>
    /// <returns>The colour shared with Projects and Requests.</returns>
    public static ProjectColor Of(CollectionColor color) => color switch
    {
        CollectionColor.Amber => ProjectColor.Amber,
        CollectionColor.Rust => ProjectColor.Rust,
        CollectionColor.Olive => ProjectColor.Olive,
        CollectionColor.Grass => ProjectColor.Grass,
        CollectionColor.Ocean => ProjectColor.Ocean,
        CollectionColor.Sky => ProjectColor.Sky,
        CollectionColor.Cobalt => ProjectColor.Cobalt,
        CollectionColor.Violet => ProjectColor.Violet,
        CollectionColor.Plum => ProjectColor.Plum,
        _ => throw new ArgumentOutOfRangeException(nameof(color), color, "The colour is not one of a collection."),
    };
}
