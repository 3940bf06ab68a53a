// Stand-in for the desktop app's Program and AppDelegate (SylaZa.Maui/src), which need Mac Catalyst:
// the app is composed by MauiProgram as it stands, then run on this machine until it is stopped.
using Microsoft.Maui.Hosting;
using SylaZa.Maui;

namespace Jalronor.Sdk.Desktop.Maui;

public static class Program
{
    public static async Task Main(string[] args)
    {
        MauiApp.Arguments.Value = args;
        MauiApp app = MauiProgram.CreateMauiApp();
        await using (app.ConfigureAwait(false))
        {
            await app.RunAsync().ConfigureAwait(false);
        }
    }
}
