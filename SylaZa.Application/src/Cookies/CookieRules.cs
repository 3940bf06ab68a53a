using SylaZa.Domain.Cookies;

namespace SylaZa.Application.Cookies;

/// <summary>
/// The small rules behind cookie naming — the manager editing a jar asks before keeping the edit.
/// </summary>
public static class CookieRules
{
    /// <summary>
    /// Whether <paramref name="name"/> is a name the wire can carry.
    /// </summary>
    /// <param name="name">The name to check.</param>
    /// <returns><c>true</c> when valid; <c>false</c> when empty, or carrying a control character, a space or a tab.</returns>
    public static bool IsValidName(string name) => StoredCookie.IsValidName(name);

    /// <summary>
    /// Whether <paramref name="domain"/> is a target host-only cookies can be set for.
    /// </summary>
    /// <param name="domain">The host as typed.</param>
    /// <returns><c>true</c> when a host without path, port, or user-info; <c>false</c> otherwise.</returns>
    public static bool IsValidDomain(string domain) => StoredCookie.IsValidDomain(domain);
}
