// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui;

/// <summary>A key with its modifiers; Command is the platform's command key (Ctrl here).</summary>
public sealed record KeyShortcut
{
    /// <summary>The key as the browser names it: "S", "Enter", "F2"...</summary>
    public required string Key { get; init; }
    public bool Command { get; init; }
    public bool Shift { get; init; }
    public bool Alt { get; init; }
}
