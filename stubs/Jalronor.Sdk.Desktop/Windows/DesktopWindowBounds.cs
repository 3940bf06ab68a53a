// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Windows), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>Where a desktop window stands and how large it is, in device-independent units.</summary>
public readonly record struct DesktopWindowBounds(double X, double Y, double Width, double Height);
