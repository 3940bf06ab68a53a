// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The folder everything the app keeps on this machine lives under.</summary>
public interface IAppDataFolder
{
    /// <summary>The folder's full path; it exists once the folder is handed out.</summary>
    string Path { get; }
}
