// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Windows), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>Which window of the app: windows are numbered from 1 in the order they open.</summary>
public readonly record struct DesktopWindowId(int Number);
