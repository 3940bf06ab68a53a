using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The Authorization header a request's stored auth kind contributes when sending. The
/// header is DERIVED from the kind plus the user and secret values; None and OAuth2
/// generate nothing here, and OAuth2's header comes from <see cref="OfOAuth2"/>.
/// </summary>
public static class Authorization
{
    /// <summary>The header's name.</summary>
    public const string HeaderName = "Authorization";

    /// <summary>
    /// The generated Authorization header for a kind and its user and secret: Bearer
    /// sends "Bearer {secret}"; Basic sends the base64 of "{user}:{secret}" (HTTP basic
    /// auth); None and OAuth2 (and a Bearer or Basic with nothing to send) generate
    /// nothing. Deterministic, so the same values always send the same header.
    /// </summary>
    public static HttpHeader? Of(RequestAuthKind kind, string user, string secret)
    {
        // Nulls throw even for None, so callers pass empty strings instead.
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(secret);
        // Basic still sends when only one of user and secret is set, so user "a" with an empty
        // secret encodes "a:" as "YTo=". Bearer needs a non-empty secret.
        return kind switch
        {
            RequestAuthKind.Bearer when secret.Length > 0
                => new HttpHeader(HeaderName, "Bearer " + secret),
            RequestAuthKind.Basic when user.Length > 0 || secret.Length > 0
                => new HttpHeader(
                    HeaderName,
                    "Basic " + Convert.ToBase64String(
                        System.Text.Encoding.UTF8.GetBytes(user + ":" + secret))),
            _ => null,
        };
    }

    /// <summary>
    /// The OAuth2 flow's header: "{prefix} {token}", or the bare token when the prefix is
    /// blank.
    /// </summary>
    public static HttpHeader OfOAuth2(string prefix, string token)
    {
        ArgumentNullException.ThrowIfNull(prefix);
        ArgumentNullException.ThrowIfNull(token);
        // Only the prefix is trimmed, so prefix " Bearer " with token "t" gives "Bearer t". A
        // whitespace-only prefix sends the token alone.
        return new HttpHeader(HeaderName, string.IsNullOrWhiteSpace(prefix)
            ? token
            : prefix.Trim() + " " + token);
    }

    /// <summary>
    /// The request's headers with the generated Authorization ADDED LAST after them. No
    /// generated header, or a request that already authors an Authorization header, sends
    /// the headers unchanged — the authored header wins, so one header is never
    /// contradictory or duplicated.
    /// </summary>
    public static IReadOnlyList<HttpHeader> Over(
        IReadOnlyList<HttpHeader> headers,
        HttpHeader? authorization)
    {
        ArgumentNullException.ThrowIfNull(headers);
        // Any authored Authorization header counts, whatever its case or value, so the user's
        // header always wins.
        if (authorization is null ||
            headers.Any(header => IsAuthorization(header.Name)))
        {
            return headers;
        }

        // Builds a new list, so the caller's headers are never changed.
        return [.. headers, authorization];
    }

    /// <summary>True when the name is the Authorization header (case-insensitive).</summary>
    public static bool IsAuthorization(string name)
        => string.Equals(name, HeaderName, StringComparison.OrdinalIgnoreCase);
}
