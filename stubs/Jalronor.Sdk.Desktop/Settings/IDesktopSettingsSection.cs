// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>One section of the desktop settings: the key it is kept under, its JSON shape, and what it reads as when missing or unreadable.</summary>
public interface IDesktopSettingsSection<T>
{
    string Name { get; }

    JsonTypeInfo<T> TypeInfo { get; }

    T Default { get; }
}
