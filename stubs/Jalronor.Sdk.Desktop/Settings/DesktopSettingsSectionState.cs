// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>One section's value as it stands, for readers that cannot wait.</summary>
public sealed class DesktopSettingsSectionState<T>
{
    private readonly IDesktopSettingsSection<T> _section;
    private readonly DesktopSettingsState _state;

    internal DesktopSettingsSectionState(IDesktopSettingsSection<T> section, DesktopSettingsState state)
    {
        _section = section;
        _state = state;
    }

    /// <summary>The section's value; the document is read from the disk the first time only.</summary>
    public T Current => _state.ReadSectionAsync(_section, CancellationToken.None).GetAwaiter().GetResult();
}
