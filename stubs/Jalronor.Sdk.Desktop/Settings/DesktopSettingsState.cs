// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// The desktop settings as they stand: one document, <c>settings.json</c> under the app data
/// folder, read once and answered from memory after, each section's JSON under its key.
/// </summary>
public sealed class DesktopSettingsState : IDesktopSettingsStore
{
    private const string FileName = "settings.json";

    private readonly DesktopJsonFile<Dictionary<string, JsonElement>> _file;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public DesktopSettingsState(IAppDataFolder folder, TimeProvider? clock = null, ILogger<DesktopSettingsState>? log = null, IDesktopPendingWriters? writers = null)
    {
        ArgumentNullException.ThrowIfNull(folder);
        _file = new DesktopJsonFile<Dictionary<string, JsonElement>>(folder, FileName, DesktopSettingsJsonContext.Default.DictionaryStringJsonElement,
            [], clock ?? TimeProvider.System, log ?? (ILogger)NullLogger.Instance, pendingWriters: writers);
    }

    public async Task<T> ReadSectionAsync<T>(IDesktopSettingsSection<T> section, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(section);
        var document = (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value;
        if (!document.TryGetValue(section.Name, out var kept))
        {
            return section.Default;
        }

        try
        {
            return kept.Deserialize(section.TypeInfo) ?? section.Default;
        }
        catch (JsonException)
        {
            return section.Default;
        }
    }

    public async Task WriteSectionAsync<T>(IDesktopSettingsSection<T> section, T value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(section);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The read document is shared with readers, so the change is made on a copy.
            var document = new Dictionary<string, JsonElement>((await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value, StringComparer.Ordinal)
            {
                [section.Name] = JsonSerializer.SerializeToElement(value, section.TypeInfo),
            };
            await _file.WriteAsync(document, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }
}
