using System.Text;
using SylaZa.Application.Assertions;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Application.Transfer;

/// <summary>
/// What an import settled, already within the domain's names and counts: the
/// content to add and the secrets and operations that belong with it. Every
/// count stays in range, and a name too long is shortened or numbered rather than
/// turned away, because a collection from elsewhere is not turned away for one.
/// </summary>
internal sealed class ImportedContent
{
    private const string Unnamed = "-";

    private readonly List<KeyValuePair<string, string>> _secrets = new();
    private readonly List<KeyValuePair<RequestId, KeptResponse>> _responses = new();
    private readonly List<KeyValuePair<RequestId, string>> _operations = new();

    private ImportedContent(CollectionContent content)
    {
        Content = content;
    }

    public CollectionContent Content { get; }

    /// <summary>What each secret belongs to, written into the vault after the add.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Secrets => _secrets;

    /// <summary>The response kept under each request the file ran.</summary>
    public IReadOnlyList<KeyValuePair<RequestId, KeptResponse>> Responses => _responses;

    /// <summary>The operation each SOAP request was shaped by, when it was one.</summary>
    public IReadOnlyList<KeyValuePair<RequestId, string>> Operations => _operations;

    public static ImportedContent Of(SavedProjectId collection, ImportedCollection read)
    {
        var imported = new ImportedContent(CollectionContent.Empty(collection));

        imported.Settle(folder: null, read.Collection.Settings, isTheCollection: true);
        imported.Add(folder: null, depth: 0, read.Collection.Items);
        imported.Place(read.Environments, read.Collection.EnvironmentInUse);

        return imported;
    }

    /// <summary>The items, in the order they were written, into the folder they were in.</summary>
    private void Add(FolderId? folder, int depth, IReadOnlyList<CollectionFileItem> items)
    {
        foreach (var item in items)
        {
            switch (item)
            {
                case CollectionFileFolder { } nested:
                {
                    if (depth >= CollectionContent.MaximumDepth)
                    {
                        // Deeper than the tree goes, so what is in it still comes: it
                        // lands in the folder the nested one would have been made in.
                        Add(folder, depth, nested.Items);
                        break;
                    }

                    var child = Identifier.New<FolderId>();
                    Content.CreateFolder(child, Named(nested.Name, Folder.MaximumNameLength, Unnamed), folder);
                    Settle(child, nested.Settings, isTheCollection: false);
                    Add(child, depth + 1, nested.Items);
                    break;
                }

                // Any other kind of item falls through the switch and is not added.
                case CollectionFileRequest { Request: var request, Response: var response, Operation: var operation }:
                    AddRequest(folder, request, response, operation);
                    break;
            }
        }
    }

    private void AddRequest(FolderId? folder, SavedRequest request, KeptResponse? response, string? operation)
    {
        var id = Identifier.New<RequestId>();
        var name = Named(request.Name, ApiRequest.MaximumNameLength, (request.Method.Name + " " + request.Url).Trim());
        if (!Content.CreateRequest(id, name, folder).IsSuccess)
            return;

        // The secret gets a vault name only when the auth carries one; the domain auth is told
        // whether a secret is kept apart.
        var auth = request.Auth.Chosen;
        string? secretName
            = auth.Type is not (AuthType.None or AuthType.Inherit) && auth.Secret.Length > 0
                ? CollectionDetails.AuthSecretOf(id)
                : null;

        // The method is translated first; if it has no domain form, nothing is edited and the
        // request is removed below.
        var edited = MethodTranslation.TryToDomain(request.Method, out var method, out _)
            && Content.EditRequest(
                id,
                method,
                request.Url,
                RowTranslation.ToDomain(request.Parameters),
               RowTranslation.ToDomain(Writable(request.Headers)),
                BodyTranslation.ToDomain(request.Body),
                AuthTranslation.ToDomain(auth, secretName is not null),
                AssertionTranslation.ToDomain(request.Assertions),
                PathValueTranslation.ToDomain(request.PathValues),
                request.BodySchema).IsSuccess
            && Content.ScriptRequest(id, request.PreRequestScript, request.TestScript).IsSuccess;

        if (!edited)
        {
            // The request came out and nothing was kept for it.
            Content.RemoveRequest(id);
            return;
        }

        // Secrets, responses and operations are recorded only after every edit succeeded, so none
        // refers to a removed request.
        if (secretName is not null)
            _secrets.Add(KeyValuePair.Create(secretName, auth.Secret));
        if (response is not null)
            _responses.Add(KeyValuePair.Create(id, response));
        if (operation is not null)
            _operations.Add(KeyValuePair.Create(id, operation));
    }

    /// <summary>The shared configuration of the collection or of a folder.</summary>
    private void Settle(FolderId? folder, ScopeSettingsDraft settings, bool isTheCollection)
    {
        // Variables are filtered to valid, first-of-name ones before both the scope and its
        // secrets are built, so the two agree.
        var variables = Variables(settings.Variables);

        // A collection names no auth of its own, so there is nothing for it to come from.
        var chosenAuth = isTheCollection && settings.Auth.Type == AuthType.Inherit
            ? AuthDraft.None
            : settings.Auth.Chosen;

        string? secretName
            = chosenAuth.Type is not (AuthType.None or AuthType.Inherit) && chosenAuth.Secret.Length > 0
                ? CollectionDetails.ScopeAuthSecretOf(folder)
                : null;

        var scope
            = new ScopeSettings
            {
                Variables = EnvironmentTranslation.VariablesToDomain(variables),
                Headers = RowTranslation.ToDomain(Writable(settings.Headers)),
                Auth = AuthTranslation.ToDomain(chosenAuth, secretName is not null),
                PreRequestScript = Fitting(settings.PreRequestScript),
                TestScript = Fitting(settings.TestScript),
            };

        // Settings that are refused are tried again without their auth, rather
        // than leaving the scope without any.
        if (!Content.EditScopeSettings(folder, scope).IsSuccess)
        {
            // The retry drops the auth, so its secret is not written to the vault.
            secretName = null;

            if (!Content.EditScopeSettings(folder, scope with
            {
                Auth = isTheCollection ? RequestAuth.None : RequestAuth.Inherit,
            }).IsSuccess)
                return;
        }

        // Variable secrets are kept even when only the retry succeeded, since the variables are
        // unchanged by it.
        var secrets = EnvironmentTranslation.SecretsOf(variables);
        if (secrets.Count > 0)
            _secrets.Add(KeyValuePair.Create(CollectionDetails.ScopeSecretOf(folder),
                EnvironmentSecrets.Write(secrets)));

        if (secretName is not null)
            _secrets.Add(KeyValuePair.Create(secretName, chosenAuth.Secret));
    }

    /// <summary>The environments, and which one was in use.</summary>
    private void Place(IReadOnlyList<EnvironmentFile> environments, string? inUse)
    {
        var kept = new List<ApiEnvironment>(environments.Count);
        EnvironmentId? used = null;

        foreach (var environment in environments)
        {
            // An environment whose trimmed name is empty is not imported.
            var name = Fitted(environment.Name.Trim(), ApiEnvironment.MaximumNameLength);
            if (name.Length == 0)
                continue;

            // A name an environment kept before already has is numbered.
            name = Numbered(name, ApiEnvironment.MaximumNameLength, kept.Select(each => each.Name));

            var variables = Variables(environment.Variables
                .Where(variable => variable.Enabled)
                .Select(variable => new VariableDraft
                {
                    Name = variable.Key, Value = variable.Value, Secret = variable.Secret,
                }));

            var id = Identifier.New<EnvironmentId>();
            kept.Add(ApiEnvironment.Restore(id, name, EnvironmentTranslation.VariablesToDomain(variables)));

            var secrets = EnvironmentTranslation.SecretsOf(variables);
            if (secrets.Count > 0)
                _secrets.Add(KeyValuePair.Create(CollectionDetails.EnvironmentSecretOf(id),
                    EnvironmentSecrets.Write(secrets)));

            // The environment in use is matched against the name as written, before trimming or
            // numbering, and the first match wins.
            if (used is null && string.Equals(environment.Name, inUse, StringComparison.Ordinal))
                used = id;
        }

        // The environment is chosen only after the whole list has been replaced, so the chosen id
        // is one that was added.
        if (Content.ReplaceEnvironments(kept).IsSuccess)
        {
            Content.SelectEnvironment(used);
            return;
        }

        // Should not happen, but then no secret stays behind for an environment that was not added.
        _secrets.RemoveAll(secret =>
            kept.Any(environment => secret.Key == CollectionDetails.EnvironmentSecretOf(environment.Id)));
    }

    /// <summary>Variables that can be told apart and are settled the way one settles a value.</summary>
    private static IReadOnlyList<VariableDraft> Variables(IEnumerable<VariableDraft> variables)
    {
        var taken = new HashSet<string>(StringComparer.Ordinal);

        // In their own order, the first of each name wins.
        return [.. variables.Where(variable => Variable.IsValidName(variable.Name) && taken.Add(variable.Name))];
    }

    /// <summary>
    /// A script kept, or left out when it is too long to be one.
    /// </summary>
    private static string Fitting(string script)
        => Encoding.UTF8.GetByteCount(script) <= ApiRequest.MaximumScriptBytes ? script : string.Empty;

    /// <summary>
    /// The headers that can be written, and the unnamed rows among them.
    /// </summary>
    private static IReadOnlyList<RequestRow> Writable(IReadOnlyList<RequestRow> headers)
    {
        // An unnamed row names no header, so it is kept as it is.
        return [.. headers.Where(header => header.Name.Length == 0 || HeaderName.IsWritable(header.Name))];
    }

    /// <summary>A name trimmed and shortened to fit, or otherwise when there is none to take.</summary>
    private static string Named(string name, int length, string otherwise)
    {
        var chosen = Fitted(name.Trim(), length);
        // When both the name and the fallback are empty after fitting, a dash stands in.
        return chosen.Length > 0 ? chosen : Fitted(otherwise, length) is { Length: > 0 } kept ? kept : Unnamed;
    }

    /// <summary>At most the given characters, never splitting a surrogate pair.</summary>
    internal static string Fitted(string name, int length)
        => name.Length <= length ? name : SavedProjectCopyName.Cut(name, length);

    /// <summary>A number added to a name until it is one nothing here holds, as big as the field allows.</summary>
    internal static string Numbered(string name, int length, IEnumerable<string> taken)
    {
        var used = taken.ToHashSet(StringComparer.OrdinalIgnoreCase);

        var candidate = name;
        // Numbering starts at 2; the name is cut shorter for each suffix so the whole still fits,
        // so a 60-character name with " (2)" keeps 56 characters of its own.
        for (var number = 2; used.Contains(candidate); number++)
        {
            var suffix = $" ({number})";
            // The cut is always made from the original name, never from the last candidate, so
            // suffixes never pile up.
            candidate = Fitted(name, length - suffix.Length) + suffix;
        }

        return candidate;
    }
}
