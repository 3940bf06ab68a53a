// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>Asks the window's app frame to open the settings dialog.</summary>
public sealed class SettingsOpening
{
    /// <summary>Raised when the settings are asked for.</summary>
    internal event Action? Asked;

    /// <summary>Opens the settings dialog.</summary>
    public void Open() => Asked?.Invoke();
}
