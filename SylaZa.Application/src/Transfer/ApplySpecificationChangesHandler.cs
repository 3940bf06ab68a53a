using Jalronor.Sdk.Application.Handlers;
using SylaZa.Application.GraphQl;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Applies the chosen changes of a synchronised specification to the existing collection.
/// The handler compares the saved collection with the translated specification and runs the
/// per-request <see cref="SpecificationMerge"/>. The merge receives the chosen set, the removed
/// folder name, the read document hash and the specification's base URL. The handler then
/// persists the collection. For every removed request it forgets the stored auth secrets, the
/// Graph-QL schema snapshot and the kept responses.
/// </summary>
internal sealed class ApplySpecificationChangesHandler(
    ISavedProjectsStore<CollectionDetails> collections,
    ICollectionContentRepository contents,
    SavedProjectSecrets secrets,
    GraphQlSchemas schemas,
    KeptResponses responses,
    TimeProvider clock) : ICommandHandler<ApplySpecificationChanges, SpecificationSyncAnswer>
{
    /// <summary>
    /// Built from the store and repository, so those two are not null-checked here.
    /// </summary>
    private readonly SavedCollectionContents _contents = new(collections, contents);
    private readonly SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));
    private readonly GraphQlSchemas _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));
    private readonly KeptResponses _responses = responses ?? throw new ArgumentNullException(nameof(responses));
    private readonly TimeProvider _clock = clock ?? throw new ArgumentNullException(nameof(clock));

    public async Task<SpecificationSyncAnswer> HandleAsync(ApplySpecificationChanges command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Read);
        ArgumentNullException.ThrowIfNull(command.Chosen);
        ArgumentNullException.ThrowIfNull(command.RemovedFolderName);

        var id = new SavedProjectId(command.CollectionId);
        // Checked first so that reading an unsaved collection is never attempted.
        if (!await _contents.IsSavedAsync(id, cancellationToken).ConfigureAwait(false)) return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotFound);

        var before = await _contents.ReadAsync(id, cancellationToken).ConfigureAwait(false);
        // A collection never bound to a specification cannot be synchronised, so it is refused
        // before the source format is checked.
        if (before.Specification is null) return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotLinked);
        if (!SpecificationTranslation.IsASpecification(command.Read.Format)) return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotASpecification);

        // The merge works on this copy, which is what gets saved, while before keeps the pre-merge
        // requests for cleanup.
        var stored = before.CopiedAs(id);
        var diff = SpecificationDiff.Of(stored, SpecificationTranslation.RequestsOf(command.Read));

        var merge = new SpecificationMerge(stored);
        var applied = merge.Apply(
            diff,
            command.Chosen,
            command.RemovedFolderName,
            command.Read.DocumentHash ?? string.Empty,
            SpecificationTranslation.BaseUrlOf(command.Read),
            _clock.GetUtcNow());
        // Any merge failure is reported as Ambiguous, and nothing is saved or forgotten.
        if (applied.IsFailure) return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.Ambiguous);

        // Only file-system and access errors become a refusal; any other exception from saving
        // propagates to the caller.
        try { await _contents.SaveAsync(stored, cancellationToken).ConfigureAwait(false); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotSaved);
        }

        // Secrets, schemas and responses are cleared only after the save succeeds, so a failed
        // save leaves a removed request's stored data in place.
        foreach (var left in merge.Removed) await ForgetAsync(id, left, before, cancellationToken).ConfigureAwait(false);

        return new SpecificationSyncAnswer
        {
            Changed = [.. merge.Changed.Select(request => request.Value)],
            Added = [.. merge.Added.Select(request => request.Value)],
            Removed = [.. merge.Removed.Select(request => request.Value)],
            Moved = [.. merge.Moved.Select(request => request.Value)],
        };
    }

    /// <summary>Forget the departed request's auth secret, its OAuth-2 token, its Graph-QL schema snapshot and its kept responses.</summary>
    private async Task ForgetAsync(Jalronor.Sdk.Desktop.Projects.SavedProjectId collection, RequestId request, CollectionContent before, CancellationToken cancellationToken)
    {
        await _secrets.DeleteAsync(collection, CollectionDetails.AuthSecretOf(request), cancellationToken).ConfigureAwait(false);
        // The token secret exists only for OAuth-2 requests, so the auth kind is read from the
        // collection as it was before the merge took the request out.
        if (before.Requests.FirstOrDefault(each => each.Id == request)?.Auth.Kind == RequestAuthKind.OAuth2)
            await _secrets.DeleteAsync(collection, CollectionDetails.AuthTokenSecretOf(request), cancellationToken).ConfigureAwait(false);
        await _schemas.ForgetAsync(collection, request, cancellationToken).ConfigureAwait(false);
        await _responses.ForgetAsync(collection, request, cancellationToken).ConfigureAwait(false);
    }
}
