using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Sending;
using Jalronor.Sdk.Application;

namespace SylaZa.Contracts.Cookies;

// What a host may refuse about a cookie, and why. A data answer, never an
// envelope failure. Membership appends only.
public enum CookieRefusal
{
    // An empty name, or control characters anywhere in the name.
    InvalidName = 0,

    // An empty domain, or one carrying line breaks.
    InvalidDomain = 1,
}

// The SameSite attribute in the SDK browser's vocabulary, mirrored
// rather than referenced so the SDK stays out of this project's
// includes. Membership appends only — no renumbering, no removal.
public enum CookieSameSitePolicy
{
    /// <summary>
    /// Zero is Unspecified, so a default-initialised value never reads as None. None is the
    /// explicit attribute value, not the absence of one.
    /// </summary>
    Unspecified = 0,
    Strict = 1,
    Lax = 2,
    None = 3,
}
