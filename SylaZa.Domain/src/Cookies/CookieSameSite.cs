namespace SylaZa.Domain.Cookies;

/// <summary>A cookie's SameSite attribute value.</summary>
public enum CookieSameSite
{
    /// <summary>The attribute was absent or carried a value none of the three names.</summary>
    Unspecified,
    /// <summary>
    /// The three values a SameSite attribute can name, one member each.
    /// </summary>
    Strict,
    Lax,
    None,
}
