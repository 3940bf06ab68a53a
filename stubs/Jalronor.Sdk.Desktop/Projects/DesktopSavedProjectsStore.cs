// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The saved projects of one kind in one JSON file under the app data folder. An unreadable
/// file is moved aside and reported with every reading after; the projects start empty then.</summary>
internal sealed class DesktopSavedProjectsStore<T> : ISavedProjectsStore<T>, IAsyncDisposable, IDisposable
    where T : class, ISavedProjectDetails
{
    private static readonly SavedProjectsDocument<T> None = new([]);

    private readonly DesktopJsonFile<SavedProjectsDocument<T>> _file;
    private readonly SemaphoreSlim _updating = new(1, 1);
    private string? _movedAside;

    public DesktopSavedProjectsStore(
        IAppDataFolder folder,
        string fileName,
        string kind,
        JsonTypeInfo<T> details,
        ISavedProjectsLegacyReader<T>? legacy,
        TimeProvider clock,
        ILogger log,
        IDesktopPendingWriters? pendingWriters)
    {
        _file = new DesktopJsonFile<SavedProjectsDocument<T>>(
            folder, fileName, SavedProjectsJson<T>.TypeInfo(kind, details, legacy), None, clock, log, pendingWriters: pendingWriters);
    }

    public async ValueTask<SavedProjectsReading<T>> ReadAsync(CancellationToken cancellationToken)
    {
        DesktopJsonReading<SavedProjectsDocument<T>> reading = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);
        if (reading.MovedAside is { } movedAside)
        {
            _movedAside = movedAside;
        }
        return new SavedProjectsReading<T> { Projects = reading.Value.Projects, MovedAside = _movedAside };
    }

    public ValueTask UpdateAsync(
        Func<IReadOnlyList<SavedProject<T>>, IReadOnlyList<SavedProject<T>>> change,
        CancellationToken cancellationToken) =>
        ChangeAsync(change, soon: false, cancellationToken);

    public ValueTask UpdateSoonAsync(
        Func<IReadOnlyList<SavedProject<T>>, IReadOnlyList<SavedProject<T>>> change,
        CancellationToken cancellationToken) =>
        ChangeAsync(change, soon: true, cancellationToken);

    public ValueTask DisposeAsync() => _file.DisposeAsync();

    public void Dispose() => _file.Dispose();

    private async ValueTask ChangeAsync(
        Func<IReadOnlyList<SavedProject<T>>, IReadOnlyList<SavedProject<T>>> change,
        bool soon,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        await _updating.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            IReadOnlyList<SavedProject<T>> projects = (await ReadAsync(cancellationToken).ConfigureAwait(false)).Projects;
            IReadOnlyList<SavedProject<T>>? changed = change(projects);
            if (changed is null || ReferenceEquals(changed, projects))
            {
                return;
            }

            // A copy, so a list the caller goes on changing does not change the kept one.
            SavedProjectsDocument<T> document = new([.. changed]);
            if (soon)
            {
                _file.Keep(document);
            }
            else
            {
                await _file.WriteAsync(document, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _updating.Release();
        }
    }
}
