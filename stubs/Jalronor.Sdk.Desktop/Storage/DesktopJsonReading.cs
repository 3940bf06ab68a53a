// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>What a <see cref="DesktopJsonFile{T}"/> read: its value, and where an unreadable file was moved.</summary>
/// <param name="Value">The file's value; the fallback itself when the file is missing or was unreadable.</param>
/// <param name="MovedAside">The path an unreadable file was moved to by this reading; null otherwise.</param>
public sealed record DesktopJsonReading<T>(T Value, string? MovedAside);
