namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// One entry in the bottom tool window's tab strip.
/// </summary>
public sealed record ToolWindowTab
{
    /// <summary>
    /// Record equality compares Id, Label and Tone together, not Id alone.
    /// </summary>
    public required string Id { get; init; }

    public required string Label { get; init; }

    public string? Tone { get; init; }
}
