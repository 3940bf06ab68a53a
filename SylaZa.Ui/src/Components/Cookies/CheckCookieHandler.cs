using System.Globalization;
using SylaZa.Application.Cookies;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Ui.Components.Cookies;

[Jalronor.Sdk.Application.Commands.NotCountedAsFeature]
public sealed record CheckCookie(string Name, string Domain, string Expires)
    : Jalronor.Sdk.Application.Queries.IQuery<CookieCheck>;

/// <summary>Whether an uncommitted cookie row is fine to save, read the way its text reads now.</summary>
public sealed record CookieCheck
{
    public bool NameValid { get; init; }

    public bool DomainValid { get; init; }

    /// <summary>Empty is valid: it is a session cookie. A date that will not read is invalid.</summary>
    public bool ExpiresValid { get; init; }

    public DateTimeOffset? Expires { get; init; }

    public bool Valid => NameValid && DomainValid && ExpiresValid;
}

internal sealed class CheckCookieHandler : IQueryHandler<CheckCookie, CookieCheck>
{
    public Task<CookieCheck> HandleAsync(CheckCookie query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Read before the record is built so the parsed value and its validity come from one pass.
        var ok = TryReadExpiry(query.Expires, out var expires);
        return Task.FromResult(new CookieCheck
        {
            NameValid = CookieRules.IsValidName(query.Name.Trim()),
            DomainValid = CookieRules.IsValidDomain(query.Domain),
            ExpiresValid = ok,
            Expires = expires,
        });
    }

    /// <summary>
    /// Reads the expiry in the current culture first, then in the invariant culture, assuming local
    /// time when no offset is given. Empty text means no expiry.
    /// </summary>
    private static bool TryReadExpiry(string text, out DateTimeOffset? expires)
    {
        expires = null;
        var trimmed = text.Trim();
        // Whitespace-only text counts as empty, so it is valid with no expiry, which makes it a
        // session cookie.
        if (trimmed.Length == 0)
        {
            return true;
        }

        // Current culture goes first so a user's own date order wins when text reads both ways,
        // such as 03/04.
        if (DateTimeOffset.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var parsed)
            || DateTimeOffset.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsed))
        {
            // When neither culture reads the text, expires stays null and the check reports
            // invalid.
            expires = parsed;
            return true;
        }
        return false;
    }
}
