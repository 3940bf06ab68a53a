using SylaZa.Application.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>
/// The settings of a scope — a folder's own when one is named, the bar above
/// the collection's own when none. A scope that is not set reads empty; the
/// editor opens on a blank draft and sees there was nothing.
/// </summary>
/// <param name="CollectionId">The collection holding the scope.</param>
/// <param name="FolderId">The scoped folder, or none for the collection's own.</param>
public sealed record GetScopeSettings(
    Guid CollectionId,
    Guid? FolderId = null) : IQuery<ScopeSettingsAnswer>
{
    /// <summary>Whether the secret values stay unread.</summary>
    public bool WithoutSecrets { get; init; }
}

internal sealed class GetScopeSettingsHandler : IQueryHandler<GetScopeSettings, ScopeSettingsAnswer>
{
    private readonly ICollectionContentRepository _contents;
    private readonly SavedProjectSecrets _secrets;

    public GetScopeSettingsHandler(ICollectionContentRepository contents, SavedProjectSecrets secrets)
    {
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(secrets);

        _contents = contents;
        _secrets = secrets;
    }

    public async Task<ScopeSettingsAnswer> HandleAsync(GetScopeSettings query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        SavedProjectId collection = new(query.CollectionId);
        // A null FolderId selects the collection's own scope and must stay null, not become an
        // empty Guid.
        FolderId? folder = query.FolderId is { } folderId ? new FolderId(folderId) : null;
        StoredContent stored = await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

        return await AnswerAsync(stored.Content, folder, query.WithoutSecrets, _secrets, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Works on content already read and touches only the secret store, so one read of the content
    /// can serve several scopes.
    /// </summary>
    internal static async Task<ScopeSettingsAnswer> AnswerAsync(
        CollectionContent content,
        FolderId? folder,
        bool withoutSecrets,
        SavedProjectSecrets secrets,
        CancellationToken cancellationToken)
    {
        SavedProjectId collection = content.Id;
        ScopeSettings? settings = content.SettingsOf(folder);
        // A scope that is not set answers an empty ScopeSettingsAnswer, and no secret is read for
        // it.
        if (settings is null)
        {
            return new ScopeSettingsAnswer();
        }

        (bool read, IReadOnlyDictionary<string, string> values) = withoutSecrets
            ? (!settings.HasSecrets, new Dictionary<string, string>(StringComparer.Ordinal))
            : await ScopeSettingsSecrets.ReadAsync(secrets, collection, folder, settings, cancellationToken).ConfigureAwait(false);

        // The root scope's auth is the collection's own authorization; a stored
        // value is a leftover of the editor that no longer offers it there.
        RequestAuth auth = folder is null && settings.Auth.Kind == RequestAuthKind.Inherit
            ? RequestAuth.None
            : settings.Auth;

        (bool authRead, string authSecret) = !auth.SecretKept
            ? (true, string.Empty)
            : withoutSecrets
                ? (false, string.Empty)
                : await SecretAccess.ReadAsync(secrets, collection, CollectionDetails.ScopeAuthSecretOf(folder), cancellationToken).ConfigureAwait(false);

        // When WithoutSecrets is set, the variables carry no secret values. SecretsUnread is then
        // true only when the scope holds secrets, and a kept auth secret always reads as unread.
        return new ScopeSettingsAnswer
        {
            Settings = new ScopeSettingsDraft
            {
                Variables = EnvironmentTranslation.VariablesToContract(settings.Variables, values),
                Headers = RowTranslation.ToContract(settings.Headers),
                Auth = AuthTranslation.ToContract(auth, authSecret, unread: !authRead),
                PreRequestScript = settings.PreRequestScript,
                TestScript = settings.TestScript,
                SecretsUnread = !read,
            },
        };
    }
}
