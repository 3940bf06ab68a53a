using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>
/// Names the secret slots a request's fetched OAuth 2.0 tokens live under, the one namer the
/// token service, the request mapping, and the collection's token cleanup all share, so the id
/// scheme is written exactly once.
/// </summary>
/// <remarks>
/// The name is the collection's key for <see cref="Domain.Collections.CollectionDetails.AuthTokenSecretOf"/>,
/// and the slot carries that one key both as its name and as its secret key.
/// </remarks>
public sealed class RequestTokenSlots(SavedProjectSecrets secrets)
{
    private readonly SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));

    /// <summary>The named slot the fetched tokens exchange through, readable and writable.</summary>
    public OAuthTokenSlot Of(Guid collection, Guid request)
    {
        // The key is scoped to the collection, so two collections with the same request id get
        // different slots.
        string key = _secrets.KeyOf(new SavedProjectId(collection), CollectionDetails.AuthTokenSecretOf(new RequestId(request)));
        // Name and SecretKey carry the same string, so a slot looked up by either reaches the same
        // secret.
        return new OAuthTokenSlot { Name = key, SecretKey = key };
    }

    /// <summary>
    /// The slot a scope's fetched tokens live under, the collection's own when no folder is
    /// given, the folder's otherwise.
    /// </summary>
    public OAuthTokenSlot OfScope(Guid collection, Guid? folder)
    {
        // A null folder selects the collection's own scope key, not an absent one.
        string key = _secrets.KeyOf(new SavedProjectId(collection), CollectionDetails.ScopeAuthTokenSecretOf(folder is { } value ? new FolderId(value) : null));
        return new OAuthTokenSlot { Name = key, SecretKey = key };
    }
}
