using Foundation;

namespace SylaZa.Maui;

/// <summary>
/// The macOS application delegate; it builds the app from the shared composition root.
/// </summary>
[Register(nameof(AppDelegate))]
public sealed class AppDelegate : MauiUIApplicationDelegate
{
    /// <summary>
    /// The shared MauiProgram builds the app, so its registrations apply here.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
