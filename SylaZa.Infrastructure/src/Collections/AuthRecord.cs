/*
 * Immutable, init-only shape for an authentication entry; every property is nullable, so any of
 * them can stay unset, and a nested OAuthRecord holds the OAuth settings.
 */
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Collections;

internal sealed record AuthRecord
{
    public string? Type { get; init; }

    public string? User { get; init; }

    public string? Domain { get; init; }

    public string? Name { get; init; }

    public string? In { get; init; }

    public string? Source { get; init; }

    public string? Profile { get; init; }

    public string? AccessKeyId { get; init; }

    public string? Region { get; init; }

    public string? Service { get; init; }

    public bool? SignBody { get; init; }

    public bool? HasSecret { get; init; }

    /// <summary>
    /// Fixes the JSON name to "oauth", whatever naming policy applies to the other properties.
    /// </summary>
    [JsonPropertyName("oauth")]
    public OAuthRecord? OAuth { get; init; }

    public string? Prefix { get; init; }
}
