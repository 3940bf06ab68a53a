using SylaZa.Contracts.Cookies;
using SylaZa.Domain.Cookies;
using DomainSameSite = SylaZa.Domain.Cookies.CookieSameSite;
using SameSitePolicy = SylaZa.Contracts.Cookies.CookieSameSitePolicy;

namespace SylaZa.Application.Cookies;

/// <summary>
/// Mapping between the cookies and their wire shape, and between an edit's entry and a cookie set
/// on a target.
/// </summary>
internal static class CookieTranslation
{
    /// <summary>
    /// A contract entry for a stored cookie.
    /// </summary>
    public static CookieEntry ToContract(StoredCookie cookie) => new()
    {
        Name = cookie.Name,
        Value = cookie.Value,
        Domain = cookie.Domain,
        HostOnly = cookie.HostOnly,
        Path = cookie.Path,
        Expires = cookie.Expires,
        Secure = cookie.Secure,
        HttpOnly = cookie.HttpOnly,
        SameSite = cookie.SameSite switch
        {
            DomainSameSite.Lax => SameSitePolicy.Lax,
            DomainSameSite.Strict => SameSitePolicy.Strict,
            DomainSameSite.None => SameSitePolicy.None,
            _ => SameSitePolicy.Unspecified,
        },
    };

    /// <summary>
    /// The targeted cookie an edit's entry is set as — the created stamp is the caller's clock's
    /// reading for a new cookie, <paramref name="created"/> the cookie's own for a kept one.
    /// </summary>
    public static StoredCookie ToDomain(CookieEntry entry, DateTimeOffset created) => new()
    {
        Name = entry.Name,
        Value = entry.Value,
        Domain = StoredCookie.NormalizedDomain(entry.Domain),
        HostOnly = entry.HostOnly,
        Path = entry.Path.StartsWith('/') ? entry.Path : "/",
        Expires = entry.Expires,
        Secure = entry.Secure,
        HttpOnly = entry.HttpOnly,
        SameSite = entry.SameSite switch
        {
            SameSitePolicy.Lax => DomainSameSite.Lax,
            SameSitePolicy.Strict => DomainSameSite.Strict,
            SameSitePolicy.None => DomainSameSite.None,
            _ => DomainSameSite.Unspecified,
        },
        Created = created,
    };
}
