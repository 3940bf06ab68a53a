// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
//
// Where the folder is: the path in the environment variable RENROMEX_APP_DATA when it is set (tests
// and tries point it at a temporary folder), otherwise <local application data>/<app name>.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>An app data folder on the machine's file system, made when it is handed out.</summary>
public sealed class DesktopAppDataFolder : IAppDataFolder
{
    /// <summary>The environment variable that points the folder elsewhere.</summary>
    public const string Variable = "RENROMEX_APP_DATA";

    public DesktopAppDataFolder(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        Path = System.IO.Path.GetFullPath(path);
        Directory.CreateDirectory(Path);
    }

    public string Path { get; }

    /// <summary>The folder of the app named <paramref name="name"/>, or the one <see cref="Variable"/> names.</summary>
    public static DesktopAppDataFolder Of(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        string? chosen = Environment.GetEnvironmentVariable(Variable);
        return new DesktopAppDataFolder(!string.IsNullOrWhiteSpace(chosen)
            ? chosen
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name));
    }
}
