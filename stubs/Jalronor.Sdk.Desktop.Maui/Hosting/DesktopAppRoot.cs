// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui.Hosting), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Windows;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>The app's root component and how its windows show, as UseDesktopApp was given them.</summary>
internal sealed record DesktopAppRoot(Type Component, DesktopWindowOptions Window);
