// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>A group of an app's own colour tokens, shown in the kit catalogue.</summary>
public sealed record ThemeColourGroup
{
    public required string Title { get; init; }

    /// <summary>The CSS custom properties, each with its leading dashes.</summary>
    public required IReadOnlyList<string> Tokens { get; init; }
}
