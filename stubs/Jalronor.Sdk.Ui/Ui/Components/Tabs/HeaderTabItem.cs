// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>One tab of a header tab strip.</summary>
public sealed record HeaderTabItem
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>The id of the panel the tab controls (aria-controls).</summary>
    public string? Controls { get; init; }
    public string? Title { get; init; }
    /// <summary>Whether what the tab shows holds something wrong: the tab is marked.</summary>
    public bool Invalid { get; init; }
    public IReadOnlyDictionary<string, object>? Attributes { get; init; }
}
