// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
// The maker's desktop keeps secrets in the system keychain; this stand-in keeps them in a plain
// JSON file (secrets.json) under the app data folder, which is NOT protected: for the stand-in host only.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The desktop stand-in's secrets, in <c>secrets.json</c> under the app data folder.</summary>
public sealed class DesktopFileSecretStore : ISecretStore, IAsyncDisposable
{
    public const string FileName = "secrets.json";

    private static readonly Dictionary<string, string> None = [];

    private readonly DesktopJsonFile<Dictionary<string, string>> _file;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public DesktopFileSecretStore(IAppDataFolder folder, TimeProvider? clock = null, ILogger<DesktopFileSecretStore>? log = null)
    {
        _file = new DesktopJsonFile<Dictionary<string, string>>(folder, FileName, StorageJsonContext.Default.DictionaryStringString,
            None, clock ?? TimeProvider.System, log ?? (ILogger)NullLogger.Instance);
    }

    public async Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        var kept = (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;
        return kept.TryGetValue(key, out string? secret) ? secret : null;
    }

    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(secret);
        return ChangeAsync(kept => kept[key] = secret, cancellationToken);
    }

    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        return ChangeAsync(kept => kept.Remove(key), cancellationToken);
    }

    public ValueTask DisposeAsync() => _file.DisposeAsync();

    private async Task ChangeAsync(Action<Dictionary<string, string>> change, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The read dictionary is shared with readers, so the change is made on a copy.
            var kept = new Dictionary<string, string>((await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value, StringComparer.Ordinal);
            change(kept);
            await _file.WriteAsync(kept, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }
}
