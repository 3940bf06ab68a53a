// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>A saved project's identity colour as the kit draws it.</summary>
public static class IdentityColors
{
    /// <summary>The project colour of the same name.</summary>
    public static ProjectColor ToProjectColor(this IdentityColor color) => color switch
    {
        IdentityColor.Amber => ProjectColor.Amber,
        IdentityColor.Rust => ProjectColor.Rust,
        IdentityColor.Olive => ProjectColor.Olive,
        IdentityColor.Grass => ProjectColor.Grass,
        IdentityColor.Ocean => ProjectColor.Ocean,
        IdentityColor.Sky => ProjectColor.Sky,
        IdentityColor.Cobalt => ProjectColor.Cobalt,
        IdentityColor.Violet => ProjectColor.Violet,
        IdentityColor.Plum => ProjectColor.Plum,
        _ => throw new ArgumentOutOfRangeException(nameof(color), color, null),
    };

    /// <summary>The CSS colour a project badge is drawn in.</summary>
    internal static string CssOf(ProjectColor color) => color switch
    {
        ProjectColor.Amber => "#c98a00",
        ProjectColor.Rust => "#b5532a",
        ProjectColor.Olive => "#7a7f2a",
        ProjectColor.Grass => "#3f8f3f",
        ProjectColor.Ocean => "#1f7a8c",
        ProjectColor.Sky => "#3a8fd6",
        ProjectColor.Cobalt => "#3556c8",
        ProjectColor.Violet => "#7b4fc9",
        ProjectColor.Plum => "#9c3f7f",
        _ => "gray",
    };
}

/// <summary>A project's menu asked for, from its row's "more" button or by a right click.</summary>
public sealed record ProjectMenuRequest
{
    /// <summary>The project the menu is for.</summary>
    public ProjectEntry? Project { get; init; }

    /// <summary>Where the menu opens.</summary>
    public required Jalronor.Sdk.Ui.Components.Overlays.PopupOrigin Origin { get; init; }
}
