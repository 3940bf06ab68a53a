// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The window arrangements in <c>window-layout.json</c> under the app data folder, or in memory only.</summary>
internal sealed class WindowArrangements : IWindowArrangements, IAsyncDisposable
{
    public const string FileName = "window-layout.json";

    private static readonly Dictionary<string, WindowArrangement> None = [];

    private readonly WindowLayoutDefaults _defaults;
    private readonly DesktopJsonFile<Dictionary<string, WindowArrangement>>? _file;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Dictionary<string, WindowArrangement> _memory = [];

    /// <summary>Arrangements kept in memory only.</summary>
    public WindowArrangements(WindowLayoutDefaults defaults) => _defaults = defaults;

    /// <summary>Arrangements kept in the file.</summary>
    public WindowArrangements(WindowLayoutDefaults defaults, IAppDataFolder folder, TimeProvider clock, ILogger log, IDesktopPendingWriters? pendingWriters)
        : this(defaults)
    {
        _file = new DesktopJsonFile<Dictionary<string, WindowArrangement>>(folder, FileName,
            LayoutJsonContext.Default.DictionaryStringWindowArrangement, None, clock, log, pendingWriters: pendingWriters);
    }

    public async Task<WindowArrangement> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);
        return (await AllAsync(cancellationToken).ConfigureAwait(false)).GetValueOrDefault(scope) ?? _defaults.Arrangement;
    }

    public Task SaveAsync(string scope, WindowArrangement arrangement, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(arrangement);
        return ChangeAsync(all => all[scope] = arrangement, cancellationToken);
    }

    public Task ForgetAsync(string scope, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);
        return ChangeAsync(all => all.Remove(scope), cancellationToken);
    }

    public ValueTask DisposeAsync() => _file?.DisposeAsync() ?? ValueTask.CompletedTask;

    private async Task<Dictionary<string, WindowArrangement>> AllAsync(CancellationToken cancellationToken) =>
        _file is null ? _memory : (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;

    private async Task ChangeAsync(Func<Dictionary<string, WindowArrangement>, bool> change, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Readers may hold the current dictionary, so the change is made on a copy.
            var all = new Dictionary<string, WindowArrangement>(await AllAsync(cancellationToken).ConfigureAwait(false));
            if (!change(all))
            {
                return;
            }
            if (_file is null)
            {
                _memory = all;
            }
            else
            {
                _file.Keep(all);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    private Task ChangeAsync(Action<Dictionary<string, WindowArrangement>> change, CancellationToken cancellationToken) =>
        ChangeAsync(all => { change(all); return true; }, cancellationToken);
}

[JsonSourceGenerationOptions(System.Text.Json.JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
[JsonSerializable(typeof(Dictionary<string, WindowArrangement>))]
internal sealed partial class LayoutJsonContext : JsonSerializerContext;
