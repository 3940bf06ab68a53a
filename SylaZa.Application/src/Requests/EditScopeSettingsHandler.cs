/*
 * Replaces the settings of one folder, or of the whole collection when no folder is given, and
 * keeps the secret store in line with them. The edit step records three flags from the settings
 * being replaced before it swaps in the new ones. The secrets step then writes or deletes the
 * scope's variable secrets and auth secret based on those flags. The last step drops a held OAuth
 * 2 token when the scope stops using OAuth 2. Both later steps read flags that only the edit step
 * sets, so the edit step has to run first.
 */
using SylaZa.Application.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

internal sealed class EditScopeSettingsHandler : ICommandHandler<EditScopeSettings, TreeChangeAnswer>
{
    private readonly ContentChange _change;
    private readonly SavedProjectSecrets _secrets;
    private readonly OAuthTokenKeeper _keeper;
    private readonly RequestTokenSlots _slots;

    public EditScopeSettingsHandler(ISavedProjectsStore<CollectionDetails> collections,
                                    ICollectionContentRepository contents,
                                    SavedProjectSecrets secrets,
                                    OAuthTokenKeeper keeper,
                                    RequestTokenSlots slots)
    {
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(keeper);
        ArgumentNullException.ThrowIfNull(slots);

        _change = new(collections, contents);
        _secrets = secrets;
        _keeper = keeper;
        _slots = slots;
    }

    public Task<TreeChangeAnswer> HandleAsync(EditScopeSettings command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Settings);

        SavedProjectId collection = new(command.CollectionId);
        FolderId? folder = command.FolderId is { } id ? new FolderId(id) : null;

        AuthDraft auth = command.Settings.Auth.Chosen;
        // Auth counts as kept only for a real type (not None or Inherit) that has a secret, either
        // typed in or present but not read into the draft. For example, Basic with an empty, read
        // secret gives false, so a previously stored auth secret gets deleted.
        bool authKept = auth.Type is not (AuthType.None or AuthType.Inherit) &&
                        (auth.Secret.Length > 0 || auth.SecretUnread);

        ScopeSettings settings = new()
        {
            Variables = EnvironmentTranslation.VariablesToDomain(command.Settings.Variables),
            Headers = RowTranslation.ToDomain(command.Settings.Headers),
            Auth = AuthTranslation.ToDomain(auth, authKept),
            PreRequestScript = command.Settings.PreRequestScript,
            TestScript = command.Settings.TestScript
        };

        // These are filled in by the edit step from the settings being replaced and read by the
        // two later steps.
        bool hadSecrets = false;
        bool hadAuthSecret = false;
        bool wasOAuth2 = false;

        return _change.MakeAsync(
            command.CollectionId,
            content =>
            {
                ScopeSettings? previous = content.SettingsOf(folder);
                hadSecrets = previous?.HasSecrets == true;
                hadAuthSecret = previous?.Auth.SecretKept == true;
                wasOAuth2 = previous?.Auth.Kind == RequestAuthKind.OAuth2;

                return content.EditScopeSettings(folder, settings);
            },
            created: null,
            async cancelling =>
            {
                // Variable secrets that were not read into the draft are left untouched. Otherwise
                // a failed write or delete returns false here, before the auth secret is handled.
                if (!command.Settings.SecretsUnread &&
                    !await KeepTheSecretsAsync(collection, folder, command.Settings, hadSecrets, cancelling).ConfigureAwait(false))
                    return false;

                // An unread auth secret stays in the store as it is.
                if (auth.SecretUnread)
                    return true;

                return await KeepTheAuthSecretAsync(collection, folder, auth, authKept, hadAuthSecret, cancelling).ConfigureAwait(false);
            },
            async cancelling =>
            {
                // Only a switch away from OAuth 2 drops the scope's token; staying on OAuth 2
                // keeps it.
                if (wasOAuth2 && auth.Type != AuthType.OAuth2)
                    await ForgetTheTokenAsync(command, cancelling).ConfigureAwait(false);
            },
            cancellationToken);
    }

    private Task<bool> KeepTheAuthSecretAsync(SavedProjectId collection,
                                              FolderId? folder,
                                              AuthDraft auth,
                                              bool kept,
                                              bool hadSecret,
                                              CancellationToken cancellationToken)
    {
        string id = CollectionDetails.ScopeAuthSecretOf(folder);

        // A kept secret is written under the scope's own auth secret id.
        if (kept)
            return SecretAccess.WriteAsync(_secrets, collection, id, auth.Secret, cancellationToken);

        // Otherwise the entry is deleted only if the replaced settings had one; with none, no
        // store call is made and the result is true.
        return hadSecret
            ? SecretAccess.DeleteAsync(_secrets, collection, id, cancellationToken)
            : Task.FromResult(true);
    }

    private async Task ForgetTheTokenAsync(EditScopeSettings command, CancellationToken cancellationToken)
    {
        try
        {
            // Any failure other than cancellation is swallowed, so a failed discard does not
            // escape from this last step.
            await _keeper.DiscardAsync(_slots.OfScope(command.CollectionId, command.FolderId), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A token we could not throw away can keep being reused – the setting is changed already.
        }
    }

    private Task<bool> KeepTheSecretsAsync(SavedProjectId collection, FolderId? folder, ScopeSettingsDraft settings, bool hadSecrets, CancellationToken cancellationToken)
    {
        string id = CollectionDetails.ScopeSecretOf(folder);
        IReadOnlyList<KeyValuePair<string, string>> secrets = EnvironmentTranslation.SecretsOf(settings.Variables);

        // All secret variables go into one combined entry for the scope. When none remain, an
        // earlier entry is deleted, the same way as for the auth secret.
        if (secrets.Count > 0)
            return SecretAccess.WriteAsync(_secrets, collection, id, EnvironmentSecrets.Write(secrets), cancellationToken);

        return hadSecrets
            ? SecretAccess.DeleteAsync(_secrets, collection, id, cancellationToken)
            : Task.FromResult(true);
    }
}
