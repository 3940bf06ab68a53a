// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// The editor sessions in <c>editor-sessions.json</c> under the app data folder, each session's
/// JSON under its scope; a session that no longer reads is left out.
/// </summary>
internal sealed class EditorSessionFile<T> : IEditorSessionStore<T>
{
    public const string FileName = "editor-sessions.json";

    private readonly DesktopJsonFile<Dictionary<string, JsonElement>> _file;
    private readonly JsonTypeInfo<T> _typeInfo;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public EditorSessionFile(IAppDataFolder folder, JsonTypeInfo<T> typeInfo, TimeProvider clock, ILogger? log, IDesktopPendingWriters? writers)
    {
        _typeInfo = typeInfo;
        _file = new DesktopJsonFile<Dictionary<string, JsonElement>>(folder, FileName, EditorSessionJsonContext.Default.DictionaryStringJsonElement,
            [], clock, log ?? NullLogger.Instance, pendingWriters: writers);
    }

    public async Task<KeptEditorSessions<T>> ReadAsync(CancellationToken cancellationToken)
    {
        var kept = KeptEditorSessions<T>.None;
        foreach (var (scope, session) in (await _file.ReadAsync(cancellationToken).ConfigureAwait(false)).Value)
        {
            try
            {
                if (session.Deserialize(_typeInfo) is { } read)
                {
                    kept = kept.With(scope, read);
                }
            }
            catch (JsonException)
            {
            }
        }

        return kept;
    }

    public async Task<KeptEditorSessions<T>> UpdateAsync(Func<KeptEditorSessions<T>, KeptEditorSessions<T>> change, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var changed = change(await ReadAsync(cancellationToken).ConfigureAwait(false));
            await _file.WriteAsync(
                changed.Sessions.ToDictionary(each => each.Key, each => JsonSerializer.SerializeToElement(each.Value, _typeInfo), StringComparer.Ordinal),
                cancellationToken).ConfigureAwait(false);
            return changed;
        }
        finally
        {
            _gate.Release();
        }
    }
}

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(Dictionary<string, JsonElement>))]
internal sealed partial class EditorSessionJsonContext : JsonSerializerContext;
