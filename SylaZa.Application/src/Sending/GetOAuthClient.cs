using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Sending;

/// <summary>
/// The OAuth settings and secrets of an authentication, with its stored secret read and its variables
/// substituted.
/// </summary>
/// <param name="CollectionId">The collection the request is stored in; <see langword="null"/> for one not stored yet.</param>
/// <param name="Auth">The values authentication is typed with.</param>
public sealed record GetOAuthClient(Guid? CollectionId, AuthDraft Auth) : IQuery<OAuthClientAnswer>
{
    /// <summary>The saved request this belongs to; <see langword="null"/> for an unsaved request.</summary>
    public Guid? RequestId { get; init; }

    /// <summary>
    /// Whether this is asked for the authentication of the collection or a folder itself rather than of a
    /// request.
    /// </summary>
    public bool OfTheSettings { get; init; }

    /// <summary>
    /// The folder the settings belong to, or <see langword="null"/> for the collection's own.
    /// </summary>
    public Guid? FolderId { get; init; }
}

/// <summary>
/// Reads the stored secret when the draft has not read it, then substitutes the variables in scope — the
/// globals, the collection, then the folder or the request — into the authentication.
/// </summary>
internal sealed class GetOAuthClientHandler : IQueryHandler<GetOAuthClient, OAuthClientAnswer>
{
    private readonly SavedProjectSecrets _secrets;
    private readonly ICollectionContentRepository _contents;
    private readonly IGlobalVariablesRepository _globals;
    private readonly ISecretStore _store;
    private readonly TimeProvider _clock;
    private readonly Random _random;
    private readonly IFakeData _fakeData;

    /// <summary>Prepares the handler over the repositories it may read.</summary>
    public GetOAuthClientHandler(
        SavedProjectSecrets secrets,
        ICollectionContentRepository contents,
        IGlobalVariablesRepository globals,
        ISecretStore store,
        TimeProvider clock,
        Random random,
        IFakeData fakeData)
    {
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(globals);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(random);
        ArgumentNullException.ThrowIfNull(fakeData);

        _secrets = secrets;
        _contents = contents;
        _globals = globals;
        _store = store;
        _clock = clock;
        _random = random;
        _fakeData = fakeData;
    }

    /// <inheritdoc />
    public async Task<OAuthClientAnswer> HandleAsync(GetOAuthClient query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Auth);

        // Works on a copy taken from the chosen authentication, so the draft itself is left
        // unchanged.
        var auth = query.Auth.Chosen;

        var folder = query.FolderId is { } id ? new FolderId(id) : (FolderId?)null;

        // The settings of a collection or folder keep their secret under the scope; a saved request under
        // its own id. Nothing is stored for a request outside a collection or not saved yet.
        string? secretKey = query.CollectionId is not null
            ? query.OfTheSettings
                ? CollectionDetails.ScopeAuthSecretOf(folder)
                : query.RequestId is { } requestId
                    ? CollectionDetails.AuthSecretOf(new RequestId(requestId))
                    : null
            : null;

        // The secret is read only when the draft has not read it and a key exists; a non-null key
        // implies a collection id, so the forced value below cannot fail.
        if (auth.SecretUnread && secretKey is not null)
        {
            var (read, secret) = await SecretAccess
                .ReadAsync(_secrets, new SavedProjectId(query.CollectionId!.Value), secretKey, cancellationToken)
                .ConfigureAwait(false);

            if (!read)
            {
                // A refused read ends here, before any variable is read, and the answer carries
                // only the refusal.
                return new()
                {
                    SecretRefused = true
                };
            }

            var (clientSecret, password) = OAuth2Secrets.Read(secret);
            // Clearing SecretUnreadOf marks the secret as read, so the values substituted below
            // include it.
            auth = auth with { OAuthClientSecret = clientSecret, OAuthPassword = password, SecretUnreadOf = null };
        }

        var globals = (await _globals.ReadAsync(cancellationToken).ConfigureAwait(false)).Globals;

        // Without a collection there is no tree, and only the globals are in scope.
        var tree = query.CollectionId is { } itemsCollection
            ? (await _contents.ReadAsync(new SavedProjectId(itemsCollection), cancellationToken).ConfigureAwait(false)).Content
            : null;

        var variables = tree is null
            ? EnvironmentVariables.None().Over(globals, _store)
            : query.OfTheSettings
                ? EnvironmentVariables.Within(_secrets, tree, folder).Over(globals, _store)
                : EnvironmentVariables.Of(_secrets, tree, query.RequestId).Over(globals, _store);

        // Only the names the authentication uses are collected, so values are asked for just
        // those.
        var named = DraftSubstitution.NamesInAuth(auth);

        var values = await variables.ValuesAsync(named, cancellationToken).ConfigureAwait(false);

        // A null answer means some of those values could not be given; the answer names the
        // secrets that were refused, and no settings are returned.
        if (values is null)
        {
            return new()
            {
                Variables = variables.SecretsRefused(named)
            };
        }

        var substitution = VariableSubstitution.Over(
            values, _clock, _random, name => _fakeData.ValueOf(name, _random));

        var resolved = DraftSubstitution.ApplyToAuth(substitution, auth);

        // Any placeholder left unresolved fails the whole answer, even though the substitution
        // ran, so a partly filled authentication is never returned.
        if (substitution.Unresolved.Count > 0)
        {
            return new()
            {
                Variables = variables.Unresolved(substitution.Unresolved)
            };
        }

        return new()
        {
            Settings = resolved.OAuth,
            Secrets = new OAuthSecrets
            {
                ClientSecret = resolved.OAuthClientSecret.Length > 0 ? resolved.OAuthClientSecret : null,
                Password = resolved.OAuthPassword.Length > 0 ? resolved.OAuthPassword : null
            }
        };
    }
}
