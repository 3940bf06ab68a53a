// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>Keeps a client's tokens in the secret store, as JSON under the slot's secret key.</summary>
public sealed class OAuthTokenKeeper
{
    private readonly ISecretStore _store;

    public OAuthTokenKeeper(ISecretStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    /// <summary>How long before its expiry an access token is renewed rather than sent.</summary>
    public static TimeSpan RenewalMargin { get; } = TimeSpan.FromSeconds(60);

    /// <summary>The tokens kept in <paramref name="slot"/>; null when none are.</summary>
    /// <exception cref="JsonException">What is kept there is not a token.</exception>
    public async Task<OAuthToken?> KeptAsync(OAuthTokenSlot slot, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(slot);
        string? kept = await _store.ReadAsync(slot.SecretKey, cancellationToken).ConfigureAwait(false);
        return kept is null ? null : JsonSerializer.Deserialize(kept, OAuthTokenJsonContext.Default.OAuthToken);
    }

    /// <summary>Keeps <paramref name="token"/> in <paramref name="slot"/>, in place of what was there.</summary>
    public Task KeepAsync(OAuthTokenSlot slot, OAuthToken token, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(slot);
        ArgumentNullException.ThrowIfNull(token);
        return _store.WriteAsync(slot.SecretKey, JsonSerializer.Serialize(token, OAuthTokenJsonContext.Default.OAuthToken), cancellationToken);
    }

    /// <summary>Forgets the tokens kept in <paramref name="slot"/>.</summary>
    public Task DiscardAsync(OAuthTokenSlot slot, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(slot);
        return _store.DeleteAsync(slot.SecretKey, cancellationToken);
    }
}
