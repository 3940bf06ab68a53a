/*
 * Removes a folder from a saved collection, then clears stored data for everything that
 * disappeared with it. The edit callback records request and folder ids before calling
 * RemoveFolder, noting which use secrets or OAuth2 auth. It then diffs them against what remains,
 * so nested items dropped with the folder are caught too. The resulting lists are locals shared
 * with the afterSaving callback. That callback deletes stored secrets and tokens and forgets
 * GraphQL schemas, kept responses and scheduled runs for those ids.
 */
using SylaZa.Application.GraphQl;
using SylaZa.Application.Responses;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Desktop.Projects;
namespace SylaZa.Application.Requests;

internal sealed class RemoveFolderHandler(
    ISavedProjectsStore<CollectionDetails> collections,
    ICollectionContentRepository contents,
    SavedProjectSecrets secrets,
    GraphQlSchemas schemas,
    KeptResponses responses,
    RunScheduler scheduler
):ICommandHandler<RemoveFolder,TreeChangeAnswer>{
    private readonly ContentChange _change=new(collections,contents);
    private readonly SavedProjectSecrets _secrets=secrets??throw new ArgumentNullException(nameof(secrets));
    private readonly GraphQlSchemas _schemas=schemas??throw new ArgumentNullException(nameof(schemas));
    private readonly KeptResponses _responses=responses??throw new ArgumentNullException(nameof(responses));
    private readonly RunScheduler _scheduler=scheduler??throw new ArgumentNullException(nameof(scheduler));
    public Task<TreeChangeAnswer> HandleAsync(RemoveFolder command,CancellationToken cancellationToken){
        ArgumentNullException.ThrowIfNull(command);
        SavedProjectId collection=new(command.CollectionId);
        // These lists are per-call state, filled inside the edit callback and read later by the
        // afterSaving callback through closure capture.
        List<RequestId> removed=[];
        List<RequestId> withToken=[];
        List<FolderId> configured=[];
        List<FolderId> authenticated=[];
        List<FolderId> withScopeToken=[];
        List<Guid> folders=[];
        return _change.MakeAsync(command.CollectionId,content=>{
            // The snapshots are taken before removal because removed items no longer appear in
            // content afterwards, so their ids and settings could not be read.
            List<RequestId> requestsBefore=[..from request in content.Requests select request.Id];
            List<RequestId> tokens=[..from request in content.Requests where request.Auth.Kind==RequestAuthKind.OAuth2 select request.Id];
            List<FolderId> hasSecrets=[..from folder in content.Folders where folder.Settings.HasSecrets select folder.Id];
            List<FolderId> hasAuth=[..from folder in content.Folders where folder.Settings.HasAuthSecret select folder.Id];
            List<FolderId> oauth=[..from folder in content.Folders where folder.Settings.Auth.Kind==RequestAuthKind.OAuth2 select folder.Id];
            List<FolderId> foldersBefore=[..from folder in content.Folders select folder.Id];
            // The result is passed back unchanged; if nothing disappears, every diff below is
            // empty and the cleanup loops do nothing.
            Result result=content.RemoveFolder(new FolderId(command.FolderId));
            // An id counts as removed when it existed before and no remaining item has it; if
            // removing folder A also drops subfolder B and requests r1 and r2, folders gets A and
            // B and removed gets r1 and r2.
            folders.AddRange(from folder in foldersBefore where !content.Folders.Any(remaining=>remaining.Id==folder) select folder.Value);
            removed.AddRange(from request in requestsBefore where !content.Requests.Any(remaining=>remaining.Id==request) select request);
            // Only removed requests whose auth kind was OAuth2 have a token secret to delete.
            withToken.AddRange(tokens.Intersect(removed));
            // The same before/after diff runs over folders flagged for scope secrets, auth secrets
            // and OAuth2 auth.
            configured.AddRange(from folder in hasSecrets where !content.Folders.Any(remaining=>remaining.Id==folder) select folder);
            authenticated.AddRange(from folder in hasAuth where !content.Folders.Any(remaining=>remaining.Id==folder) select folder);
            withScopeToken.AddRange(from folder in oauth where !content.Folders.Any(remaining=>remaining.Id==folder) select folder);
            return result;
        },created:null,beforeSaving:null,afterSaving:async cancelling=>{
            // Every removed request loses its auth secret and GraphQL schema, whatever its auth
            // kind.
            foreach(RequestId request in removed){
                await SecretAccess.DeleteAsync(_secrets,collection,CollectionDetails.AuthSecretOf(request),cancelling).ConfigureAwait(false);
                await _schemas.ForgetAsync(collection,request,cancelling).ConfigureAwait(false);
            }
            // Kept responses are forgotten in one batch for all removed requests.
            await _responses.ForgetAsync(collection,removed,cancelling).ConfigureAwait(false);
            // The scheduler takes the raw Guid collection id and folder Guids, which is why
            // folders stores FolderId values rather than FolderId objects.
            await _scheduler.ForgetAsync(command.CollectionId,folders,cancelling).ConfigureAwait(false);
            foreach(RequestId request in withToken)
                await SecretAccess.DeleteAsync(_secrets,collection,CollectionDetails.AuthTokenSecretOf(request),cancelling).ConfigureAwait(false);
            foreach(FolderId folder in configured)
                await SecretAccess.DeleteAsync(_secrets,collection,CollectionDetails.ScopeSecretOf(folder),cancelling).ConfigureAwait(false);
            foreach(FolderId folder in authenticated)
                await SecretAccess.DeleteAsync(_secrets,collection,CollectionDetails.ScopeAuthSecretOf(folder),cancelling).ConfigureAwait(false);
            foreach(FolderId folder in withScopeToken)
                await SecretAccess.DeleteAsync(_secrets,collection,CollectionDetails.ScopeAuthTokenSecretOf(folder),cancelling).ConfigureAwait(false);
        },cancellationToken);
    }
}
