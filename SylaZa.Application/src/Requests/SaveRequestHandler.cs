namespace SylaZa.Application.Requests;

/// <summary>
/// Performs <see cref="SaveRequest"/>.
/// </summary>
/// <remarks>
/// <para>
/// Replaces the whole request in place: its method, URL, parameters, headers,
/// body, authorization and assertions. <c>Chosen</c> is the only credential that
/// is kept. A secret travels in Chosen alone and is stored under this request.
/// </para>
/// </remarks>
internal sealed class SaveRequestHandler(
    Jalronor.Sdk.Desktop.Projects.ISavedProjectsStore<SylaZa.Domain.Collections.CollectionDetails> collections,
    ICollectionContentRepository contents,
    Jalronor.Sdk.Desktop.Projects.SavedProjectSecrets secrets,
    Jalronor.Sdk.Desktop.OAuth.Tokens.OAuthTokenKeeper keeper,
    RequestTokenSlots slots)
    : Jalronor.Sdk.Application.Handlers.ICommandHandler<SaveRequest, SylaZa.Contracts.Requests.TreeChangeAnswer>
{
    private readonly ContentChange _change = new(collections, contents);
    private readonly Jalronor.Sdk.Desktop.Projects.SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));
    private readonly Jalronor.Sdk.Desktop.OAuth.Tokens.OAuthTokenKeeper _keeper = keeper ?? throw new ArgumentNullException(nameof(keeper));
    private readonly RequestTokenSlots _slots = slots ?? throw new ArgumentNullException(nameof(slots));

    /// <inheritdoc />
    public Task<SylaZa.Contracts.Requests.TreeChangeAnswer> HandleAsync(SylaZa.Application.Requests.SaveRequest command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // Draft is required because its Auth.Chosen is read below.
        ArgumentNullException.ThrowIfNull(command.Draft);

        SylaZa.Domain.Requests.RequestId id = new(command.RequestId);
        Jalronor.Sdk.Desktop.Projects.SavedProjectId collection = new(command.CollectionId);

        // The secret stays in the secret store, not in the JSON beside it. A token
        // obtained through OAuth2 is forgotten once the request no longer uses it.
        string name = SylaZa.Domain.Collections.CollectionDetails.AuthSecretOf(id);
        SylaZa.Contracts.Requests.AuthDraft auth = command.Draft.Auth.Chosen;
        // A credential is kept when it has a type and either a secret was typed or the stored one
        // was never loaded. For example, Basic with an empty secret that was read counts as not
        // kept, so its stored secret is deleted.
        bool kept = auth.Type != SylaZa.Contracts.Requests.AuthType.None && (auth.Secret.Length > 0 || auth.SecretUnread);

        // An unread secret leaves the store untouched and reports success. Otherwise a kept
        // credential writes its secret and one not kept deletes it.
        Func<CancellationToken, Task<bool>> settleTheSecret = auth.SecretUnread
            ? _ => Task.FromResult(true)
            : kept
                ? cancelling => SecretAccess.WriteAsync(_secrets, collection, name, auth.Secret, cancelling)
                : cancelling => SecretAccess.DeleteAsync(_secrets, collection, name, cancelling);

        // Set inside the edit below. It stays false if the edit never runs, so the cleanup then
        // forgets nothing.
        bool wasOAuth2 = false;

        // No cleanup when the request still uses OAuth2, because its token is still needed.
        return _change.MakeAsync(
            command.CollectionId,
            content =>
            {
                SylaZa.Domain.Requests.ApiRequest? existing = content.Requests.FirstOrDefault(request => request.Id == id);
                // Read before Edited replaces the request, since the previous kind of credential
                // is no longer there after the edit.
                wasOAuth2 = existing?.Auth.Kind == SylaZa.Domain.Requests.RequestAuthKind.OAuth2;

                return Edited(content, id, command.Draft, auth, kept);
            },
            created: null,
            beforeSaving: settleTheSecret,
            afterSaving: auth.Type == SylaZa.Contracts.Requests.AuthType.OAuth2 ? null : cancelling => wasOAuth2 ? ForgetTheTokenAsync(command, cancelling) : Task.CompletedTask,
            cancellationToken: cancellationToken);
    }

    private static Jalronor.Sdk.Domain.Result Edited(SylaZa.Domain.Requests.CollectionContent content, SylaZa.Domain.Requests.RequestId id, SylaZa.Contracts.Requests.RequestDraft draft, SylaZa.Contracts.Requests.AuthDraft auth, bool kept)
    {
        // Scripts go first: a bad script then fails before anything else is edited.
        Jalronor.Sdk.Domain.Result scripting = content.ScriptRequest(id, draft.PreRequestScript, draft.TestScript);

        // A script failure is returned unchanged, and nothing else of the draft is applied.
        if (!scripting.IsSuccess)
        {
            return scripting;
        }

        return EditedWithoutTheScripts(content, id, draft, auth, kept);
    }

    private static Jalronor.Sdk.Domain.Result EditedWithoutTheScripts(SylaZa.Domain.Requests.CollectionContent content, SylaZa.Domain.Requests.RequestId id, SylaZa.Contracts.Requests.RequestDraft draft, SylaZa.Contracts.Requests.AuthDraft auth, bool kept)
    {
        // An unknown method fails the edit with the translation's error. By then the scripts have
        // already been set.
        if (!MethodTranslation.TryToDomain(draft.Method, out SylaZa.Domain.Requests.HttpMethod method, out Jalronor.Sdk.Domain.Error? failure))
        {
            return Jalronor.Sdk.Domain.Result.Failure(failure!);
        }

        // Every field the editor draws crosses into the request.
        return content.EditRequest(
            id,
            method,
            draft.Url,
            RowTranslation.ToDomain(draft.Parameters),
            RowTranslation.ToDomain(draft.Headers),
            BodyTranslation.ToDomain(draft.Body),
            AuthTranslation.ToDomain(auth, kept),
            SylaZa.Application.Assertions.AssertionTranslation.ToDomain(draft.Assertions),
            PathValueTranslation.ToDomain(draft.PathValues),
            draft.BodySchema,
            SylaZa.Application.Extraction.ExtractionTranslation.ToDomain(draft.Extractions));
    }

    /// <summary>
    /// Forgets the token kept for the saved request; a failure is ignored.
    /// </summary>
    private async Task ForgetTheTokenAsync(SylaZa.Application.Requests.SaveRequest command, CancellationToken cancellationToken)
    {
        // The filter lets cancellation escape, while any other failure is swallowed.
        try
        {
            await _keeper.DiscardAsync(_slots.Of(command.CollectionId, command.RequestId), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The saved content is already in place, so a failure here is ignored.
        }
    }
}
