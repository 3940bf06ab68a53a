namespace SylaZa.Application.Environments;

using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Domain;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Replaces a collection's environments with the ones the UI holds.
/// </summary>
/// <param name="CollectionId">The collection, by its project id.</param>
/// <param name="Environments">The whole list, in its order.</param>
public sealed record SaveEnvironments(
    Guid CollectionId,
    IReadOnlyList<EnvironmentDraft> Environments)
    : ICommand<EnvironmentChangeAnswer>;

/// <summary>
/// Saves in this order: the domain check, reading copied secrets, writing secrets, writing the
/// content, then deleting the secrets of removed environments. A refusal before the content is
/// written leaves the content as it was.
/// </summary>
internal sealed class SaveEnvironmentsHandler(
    ISavedProjectsStore<CollectionDetails> collections,
    ICollectionContentRepository contents,
    SavedProjectSecrets secrets)
    : Jalronor.Sdk.Application.Handlers.ICommandHandler<SaveEnvironments, EnvironmentChangeAnswer>
{
    private readonly SavedCollectionContents _contents = new(collections, contents);
    private readonly SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));

    /// <inheritdoc />
    public async Task<EnvironmentChangeAnswer> HandleAsync(
        SaveEnvironments command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Environments);

        var collection = new SavedProjectId(command.CollectionId);
        if (!await _contents.IsSavedAsync(collection, cancellationToken).ConfigureAwait(false))
        {
            return EnvironmentChangeAnswer.Refused(EnvironmentRefusal.NotFound);
        }

        var content = await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false);
        // Copied before the replacement, so the old list is still known when deciding which
        // secrets to keep or delete.
        var before = content.Environments.ToList();

        // The domain checks the new list before anything is written.
        var replaced = content.ReplaceEnvironments([.. command.Environments.Select(EnvironmentTranslation.ToDomain)]);
        if (replaced.Error is { } refused)
        {
            return EnvironmentChangeAnswer.Refused(EnvironmentTranslation.Refusal(refused));
        }

        // Where a new environment copied its secrets, read them here,
        // before anything is written: a copy that cannot be read
        // refuses the whole change, and the store keeps what it was.
        var copies = new List<(EnvironmentDraft Environment, string Secrets)>();
        foreach (var draft in command.Environments.Where(draft => draft is not null && draft.SecretsUnread && draft.SecretsCopiedFrom is not null))
        {
            var (ok, raw) = await CopiedSecretsAsync(collection, draft, cancellationToken).ConfigureAwait(false);
            if (!ok)
            {
                return EnvironmentChangeAnswer.Refused(EnvironmentRefusal.SecretStoreRefused);
            }

            copies.Add((draft, raw));
        }

        // Secrets first: an environment is written only when its
        // secrets could be kept too, so a store that refused them
        // never holds an environment whose variables are empty.
        foreach (var draft in command.Environments.Where(draft => !draft.SecretsUnread))
        {
            if (!await KeepTheSecretsAsync(collection, draft, before, cancellationToken).ConfigureAwait(false))
            {
                return EnvironmentChangeAnswer.Refused(EnvironmentRefusal.SecretStoreRefused);
            }
        }

        // A copy with no matching names writes nothing.
        foreach (var (environment, raw) in copies.Where(copy => copy.Secrets.Length > 0))
        {
            // Keyed by the new environment's id, not by the one it was copied from.
            var key = CollectionDetails.EnvironmentSecretOf(new(environment.Id));
            if (!await SecretAccess.WriteAsync(_secrets, collection, key, raw, cancellationToken).ConfigureAwait(false))
            {
                return EnvironmentChangeAnswer.Refused(EnvironmentRefusal.SecretStoreRefused);
            }
        }

        await _contents.SaveAsync(content, cancellationToken).ConfigureAwait(false);

        // And the secrets of the deleted ones let go.
        var ids = command.Environments.Select(draft => draft.Id).ToHashSet();
        // Runs only after the content is saved, so a removed environment loses its secrets only
        // once the list without it is stored.
        foreach (var environment in before.Where(environment => !ids.Contains(environment.Id.Value)))
        {
            await SecretAccess.DeleteAsync(
                _secrets, collection, CollectionDetails.EnvironmentSecretOf(environment.Id), cancellationToken).ConfigureAwait(false);
        }

        return EnvironmentChangeAnswer.Done();
    }

    /// <summary>
    /// Keeps only the draft's secret variables whose names the source holds. For example, a source
    /// with token and key, copied into a draft whose secrets are token and host, gives token alone.
    /// A failed read gives false and an empty string.
    /// </summary>
    private async Task<(bool Ok, string Raw)> CopiedSecretsAsync(
        SavedProjectId collection, EnvironmentDraft draft, CancellationToken cancellationToken)
    {
        var source = CollectionDetails.EnvironmentSecretOf(new(draft.SecretsCopiedFrom!.Value));
        var (ok, raw) = await SecretAccess.ReadAsync(_secrets, collection, source, cancellationToken).ConfigureAwait(false);
        if (!ok)
        {
            return (false, string.Empty);
        }

        var values = EnvironmentSecrets.Read(raw);
        var copied = draft.Variables
            .Where(variable => variable.Secret && values.ContainsKey(variable.Name))
            .Select(variable => KeyValuePair.Create(variable.Name, values[variable.Name]))
            .ToList();

        return (true, copied.Count > 0 ? EnvironmentSecrets.Write(copied) : string.Empty);
    }

    /// <summary>
    /// A new environment with no secrets leaves the store untouched and counts as kept.
    /// </summary>
    private Task<bool> KeepTheSecretsAsync(
        SavedProjectId collection,
        EnvironmentDraft draft,
        IReadOnlyList<ApiEnvironment> before,
        CancellationToken cancellationToken)
    {
        var key = CollectionDetails.EnvironmentSecretOf(new(draft.Id));
        var wanted = EnvironmentTranslation.SecretsOf(draft);
        if (wanted.Count > 0)
        {
            return SecretAccess.WriteAsync(_secrets, collection, key, EnvironmentSecrets.Write(wanted), cancellationToken);
        }

        // Nothing secret in it now: any that went with it let go.
        return before.Any(environment => environment.Id.Value == draft.Id && environment.Variables.Any(variable => variable.Secret))
            ? SecretAccess.DeleteAsync(_secrets, collection, key, cancellationToken)
            : Task.FromResult(true);
    }
}
