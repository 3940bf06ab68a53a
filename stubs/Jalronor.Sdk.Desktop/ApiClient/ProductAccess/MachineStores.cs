// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
// The licence service these are kept for is not to be had: it refuses every licence, and no licence
// or key is ever made here.
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Whether the person declared their use non-commercial: a file <c>non-commercial-use</c> under the app data folder.</summary>
public sealed class FileNonCommercialUse(IAppDataFolder folder)
{
    public bool Declared => File.Exists(Path.Combine(folder.Path, "non-commercial-use"));
}

/// <summary>Which machine this is, as its operating system names it.</summary>
public sealed class HardwareMachineIdentity
{
    /// <summary>The machine's id (<c>/etc/machine-id</c> where there is one), else its name.</summary>
    public string Id { get; } = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
}

/// <summary>The licence kept in a file <c>license</c> under the app data folder.</summary>
public sealed class FileLicenseStore(IAppDataFolder folder)
{
    /// <summary>The kept licence; null when none is kept.</summary>
    public async Task<string?> ReadAsync(CancellationToken cancellationToken)
    {
        string path = Path.Combine(folder.Path, "license");
        return File.Exists(path) ? await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false) : null;
    }
}
