using System.Text.Json;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// The two home keys one OAuth 2.0 auth seat keeps besides its settings blob: the client secret and
/// the password. Held together so one answer settles them together.
/// </summary>
public static class OAuth2Secrets
{
    /// <summary>
    /// Both secrets kept as one string. Both written empty gives an empty string; an empty secret is
    /// left out of what is kept.
    /// </summary>
    public static string Write(string clientSecret, string password)
    {
        ArgumentNullException.ThrowIfNull(clientSecret);
        ArgumentNullException.ThrowIfNull(password);
        // Both empty keeps nothing at all, so Read sees an empty string and answers two empties
        // without parsing.
        if (clientSecret.Length == 0 && password.Length == 0)
        {
            return string.Empty;
        }
        // Ordinal keys match the exact key names Read looks up.
        Dictionary<string, string> parts = new(StringComparer.Ordinal);
        // An empty secret is left out rather than written empty; Read turns a missing key back
        // into an empty string.
        if (clientSecret.Length > 0)
        {
            parts["oauth-client-secret"] = clientSecret;
        }
        if (password.Length > 0)
        {
            parts["oauth-password"] = password;
        }
        return JsonSerializer.Serialize(parts);
    }

    /// <summary>What <see cref="Write"/> kept, as the client secret and the password. Nothing when empty.</summary>
    public static (string ClientSecret, string Password) Read(string kept)
    {
        ArgumentNullException.ThrowIfNull(kept);
        if (kept.Length == 0)
        {
            return (string.Empty, string.Empty);
        }
        try
        {
            // A JSON null literal deserializes to null, so it falls back to an empty map and both
            // answers come back empty.
            Dictionary<string, string> parts = JsonSerializer.Deserialize<Dictionary<string, string>>(kept) ?? new();
            return (
                parts.GetValueOrDefault("oauth-client-secret") ?? string.Empty,
                parts.GetValueOrDefault("oauth-password") ?? string.Empty);
        }
        catch (JsonException)
        {
            // Unparseable text reads as no secrets rather than throwing, so a damaged value clears
            // both fields.
            return (string.Empty, string.Empty);
        }
    }
}
