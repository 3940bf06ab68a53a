namespace SylaZa.Ui.Components.Requests;

using Jalronor.Sdk.Ui;

/// <summary>The keyboard shortcuts the pane answers to — where they are read, and written down once.</summary>
internal static class RequestShortcuts
{
    /// <summary>Send — Command+Enter.</summary>
    public static KeyShortcut Send { get; } = new() { Key = "Enter", Command = true };

    /// <summary>Format — Command+Alt+L.</summary>
    public static KeyShortcut Format { get; } = new() { Key = "L", Command = true, Alt = true };
}
