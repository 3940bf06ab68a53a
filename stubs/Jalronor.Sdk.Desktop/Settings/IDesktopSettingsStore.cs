// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The desktop settings document, read and written by section.</summary>
public interface IDesktopSettingsStore
{
    /// <summary>The section's value; its default when the document holds none that can be read.</summary>
    Task<T> ReadSectionAsync<T>(IDesktopSettingsSection<T> section, CancellationToken cancellationToken);

    /// <summary>Keeps <paramref name="value"/> as the section's, leaving the other sections as they are.</summary>
    Task WriteSectionAsync<T>(IDesktopSettingsSection<T> section, T value, CancellationToken cancellationToken);
}
