// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Ui;

/// <summary>Reads and writes key shortcuts on this machine, where the command key is Ctrl.</summary>
public sealed class Keyboard
{
    /// <summary>What the page's scripts are told about the command key, as { command: "ctrl" } (Ctrl on this machine).</summary>
    public KeysForScripts ForScripts { get; } = new("ctrl");

    /// <summary>Whether the pressed key is the shortcut (modifiers included).</summary>
    public bool Presses(KeyboardEventArgs pressed, KeyShortcut shortcut) =>
        string.Equals(pressed.Key, shortcut.Key, StringComparison.OrdinalIgnoreCase)
        && (pressed.CtrlKey || pressed.MetaKey) == shortcut.Command
        && pressed.ShiftKey == shortcut.Shift
        && pressed.AltKey == shortcut.Alt;

    /// <summary>The shortcut as shown to a person, e.g. "Ctrl+Shift+S".</summary>
    public string Write(KeyShortcut shortcut) => string.Join('+', Parts(shortcut, "Ctrl"));

    /// <summary>The shortcut as aria-keyshortcuts wants it, e.g. "Control+Shift+S".</summary>
    public string Aria(KeyShortcut shortcut) => string.Join('+', Parts(shortcut, "Control"));

    static IEnumerable<string> Parts(KeyShortcut shortcut, string command)
    {
        if (shortcut.Command) yield return command;
        if (shortcut.Alt) yield return "Alt";
        if (shortcut.Shift) yield return "Shift";
        yield return shortcut.Key;
    }
}

/// <summary>The command key as page scripts read it: "meta" or "ctrl".</summary>
public sealed record KeysForScripts(string Command);
