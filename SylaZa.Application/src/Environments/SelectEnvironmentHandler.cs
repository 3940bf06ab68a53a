using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Environments;

/// <summary>
/// Applies a <see cref="SelectEnvironment"/>, naming one of the collection's variable sets or
/// stopping to use one.
/// </summary>
internal sealed class SelectEnvironmentHandler : ICommandHandler<SelectEnvironment, EnvironmentChangeAnswer>
{
    private readonly SavedCollectionContents _contents;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectEnvironmentHandler"/> class.
    /// </summary>
    /// <param name="collections">Where the saved collections rest.</param>
    /// <param name="contents">Where a saved collection's content rests.</param>
    public SelectEnvironmentHandler(
        ISavedProjectsStore<CollectionDetails> collections,
        ICollectionContentRepository contents)
        => _contents = new SavedCollectionContents(collections, contents);

    /// <inheritdoc/>
    public async Task<EnvironmentChangeAnswer> HandleAsync(
        SelectEnvironment command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var collection = new SavedProjectId(command.CollectionId);

        // An unknown collection is refused before its content is read.
        if (!await _contents.IsSavedAsync(collection, cancellationToken).ConfigureAwait(false))
        {
            return EnvironmentChangeAnswer.Refused(EnvironmentRefusal.NotFound);
        }

        var content = await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

        // A null EnvironmentId is passed on as null, which stops using an environment rather than
        // being refused.
        var picked = content.SelectEnvironment(
            command.EnvironmentId is { } environmentId ? new EnvironmentId(environmentId) : null);

        // A refusal from the content returns before anything is saved, so storage only changes
        // when the selection succeeds.
        if (picked.Error is { } problem)
        {
            return EnvironmentChangeAnswer.Refused(EnvironmentTranslation.Refusal(problem));
        }

        await _contents.SaveAsync(content, cancellationToken).ConfigureAwait(false);

        return EnvironmentChangeAnswer.Done();
    }
}
