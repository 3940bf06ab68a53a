/*
 * Holds the saved collections for the session in memory only. ReadAsync hands out the current
 * list, and UpdateAsync stores whatever list a change returns. Both work under one lock, so a
 * change always starts from the latest list.
 */
using System.Collections.Generic;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Cli.Workspace;

/// <summary>
/// Keeps the saved collections in memory only.
/// </summary>
internal sealed class WorkspaceCollections : ISavedProjectsStore<CollectionDetails>
{
    public ValueTask<SavedProjectsReading<CollectionDetails>> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        lock (_gate)
        {
            // The stored list itself is handed out; this class never edits a list, it only
            // replaces the reference.
            return ValueTask.FromResult(new SavedProjectsReading<CollectionDetails> { Projects = _collections });
        }
    }

    public ValueTask UpdateAsync(Func<IReadOnlyList<SavedProject<CollectionDetails>>,
                                     IReadOnlyList<SavedProject<CollectionDetails>>> change,
                                 CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        cancellationToken.ThrowIfCancellationRequested();

        lock (_gate)
        {
            // The change runs inside the lock, so updates made at the same time apply one after
            // another and none is lost.
            IReadOnlyList<SavedProject<CollectionDetails>> collections = change(_collections);

            // A null from the change leaves the stored list as it was.
            if (collections is not null)
            {
                _collections = collections;
            }
        }

        return ValueTask.CompletedTask;
    }

    private readonly Lock _gate = new();
    private IReadOnlyList<SavedProject<CollectionDetails>> _collections = [];
}
