// Stand-in for the maker's SDK (Jalronor.Sdk.Localization.Cultures), not to be had: written from its callers.
using System.Globalization;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>The culture kept on this machine, in a file <c>culture</c> under the app data folder
/// holding its name; taken, as the culture selection resolves it, for the whole app when it starts.
/// With no file the configured default culture is taken.</summary>
public sealed class StoredCulture(IAppDataFolder folder, ICultureSelection cultures) : IDesktopStartupWork
{
    public const string FileName = "culture";

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        string path = Path.Combine(folder.Path, FileName);
        string? name = File.Exists(path) ? (await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false)).Trim() : null;
        CultureInfo culture = cultures.Resolve(name);
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
