// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>A section as its registration declares it.</summary>
internal sealed record DesktopSettingsSection<T>(string Name, JsonTypeInfo<T> TypeInfo, T Default) : IDesktopSettingsSection<T>;
