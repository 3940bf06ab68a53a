// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Confirmations), not to be had: written from its callers.
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>
/// The confirmations the app declared and the ones the person chose not to be asked again; those
/// are kept in <c>confirmations.json</c> under the app data folder (in memory when there is none).
/// </summary>
public sealed class DesktopConfirmations
{
    private const string FileName = "confirmations.json";

    private readonly IAppDataFolder? _folder;
    private readonly object _gate = new();
    private HashSet<string>? _skipped;

    internal DesktopConfirmations(IReadOnlyList<DesktopConfirmationEntry> declared, IAppDataFolder? folder)
    {
        Declared = declared;
        _folder = folder;
    }

    internal IReadOnlyList<DesktopConfirmationEntry> Declared { get; }

    /// <summary>Whether the person chose not to be asked <paramref name="confirmation"/> again.</summary>
    public bool IsSkipped(DesktopConfirmation confirmation)
    {
        ArgumentNullException.ThrowIfNull(confirmation);
        lock (_gate)
        {
            return Skipped().Contains(confirmation.Key);
        }
    }

    /// <summary>Keeps that <paramref name="confirmation"/> is not to be asked again.</summary>
    public async Task SkipAsync(DesktopConfirmation confirmation, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirmation);
        string[] keys;
        lock (_gate)
        {
            if (!Skipped().Add(confirmation.Key))
            {
                return;
            }

            keys = [.. _skipped!.Order(StringComparer.Ordinal)];
        }

        if (_folder is not null)
        {
            Directory.CreateDirectory(_folder.Path);
            await File.WriteAllTextAsync(Path.Combine(_folder.Path, FileName), JsonSerializer.Serialize(keys), cancellationToken).ConfigureAwait(false);
        }
    }

    private HashSet<string> Skipped()
    {
        if (_skipped is not null)
        {
            return _skipped;
        }

        _skipped = new HashSet<string>(StringComparer.Ordinal);
        if (_folder is not null && File.Exists(Path.Combine(_folder.Path, FileName)))
        {
            try
            {
                foreach (var key in JsonSerializer.Deserialize<string[]>(File.ReadAllText(Path.Combine(_folder.Path, FileName))) ?? [])
                {
                    _skipped.Add(key);
                }
            }
            catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
            {
                // An unreadable file asks everything again.
            }
        }

        return _skipped;
    }
}
