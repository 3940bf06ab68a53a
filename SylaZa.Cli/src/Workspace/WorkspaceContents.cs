using System.Collections.Concurrent;
using SylaZa.Application.Requests;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Cli.Workspace;

/// <summary>
/// Keeps the requests of every collection in memory.
/// </summary>
/// <remarks>
/// A collection with nothing kept reads as empty. What is kept and what is read are copies:
/// <see cref="CollectionContent.CopiedAs"/>.
/// </remarks>
internal sealed class WorkspaceContents : ICollectionContentRepository
{
    private readonly ConcurrentDictionary<SavedProjectId, CollectionContent> _kept = new();

    public Task<StoredContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new StoredContent()
                               {
                                   Content = _kept.TryGetValue(collection, out CollectionContent? kept)
                                                 ? kept.CopiedAs(collection)
                                                 : CollectionContent.Empty(collection)
                               });
    }

    public Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(content);
        cancellationToken.ThrowIfCancellationRequested();
        // Stores a copy, so later changes the caller makes to the content it passed never reach
        // what is kept.
        _kept[content.Id] = content.CopiedAs(content.Id);
        return Task.CompletedTask;
    }

    public Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _kept.TryRemove(collection, out _);
        return Task.CompletedTask;
    }
}
