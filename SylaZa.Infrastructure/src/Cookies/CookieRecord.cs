using SylaZa.Domain.Cookies;

using System;

namespace SylaZa.Infrastructure.Cookies;

/// <summary>
/// Defines the record shape persisted in the cookie store.
/// </summary>
internal sealed record CookieRecord
{
    #region Properties (10)

    /// <summary>Gets the cookie name.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>Gets the cookie value.</summary>
    public string Value { get; init; } = string.Empty;

    /// <summary>Gets the cookie domain attribute.</summary>
    public string Domain { get; init; } = string.Empty;

    /// <summary>Gets a value indicating whether the record came from an origin-host cookie.</summary>
    public bool HostOnly { get; init; }

    /// <summary>Gets the cookie path.</summary>
    public string Path { get; init; } = "/";

    /// <summary>Gets the expiration timestamp when one is stored.</summary>
    public DateTimeOffset? Expires { get; init; }

    /// <summary>Gets a value indicating whether delivery is restricted to secure requests.</summary>
    public bool Secure { get; init; }

    /// <summary>Gets a value indicating whether scripts may access the cookie.</summary>
    public bool HttpOnly { get; init; }

    /// <summary>Gets the same-site transport policy.</summary>
    public CookieSameSite SameSite { get; init; }

    /// <summary>Gets the creation timestamp shared by the cookies from a single response.</summary>
    public DateTimeOffset Created { get; init; }
    #endregion Properties

    #region Methods (2)

    /// <summary>
    /// Creates a persisted record from the specified cookie.
    /// </summary>
    /// <param name="cookie">The cookie to represent.</param>
    /// <returns>The persisted cookie record.</returns>
    #pragma warning disable CA1062

    public static CookieRecord Of(StoredCookie cookie) =>
        new()
        {
            Name = cookie.Name,
            Value = cookie.Value,
            Domain = cookie.Domain,
            HostOnly = cookie.HostOnly,
            Path = cookie.Path,
            Expires = cookie.Expires,
            Secure = cookie.Secure,
            HttpOnly = cookie.HttpOnly,
            SameSite = cookie.SameSite,
            Created = cookie.Created
        };

    /// <summary>
    /// Converts the persisted record into a cookie when its fields form a valid cookie.
    /// </summary>
    /// <returns>The cookie, or <see langword="null"/> when invalid.</returns>
    public StoredCookie? ToDomain()
    {
        // A record with a bad name or domain yields no cookie at all rather than a repaired one,
        // so a caller loading the store can skip it and keep the rest.
        if (!StoredCookie.IsValidName(Name) || !StoredCookie.IsValidDomain(Domain))
            return null;

        // Fields that carry no meaning when absent are defaulted here: a null value becomes empty
        // and a path that is null or not rooted becomes "/", so "api" loads as "/". The domain is
        // stored raw but returned normalized.
        return new()
        {
            Name = Name,
            Value = Value ?? string.Empty,
            Domain = StoredCookie.NormalizedDomain(Domain),
            HostOnly = HostOnly,
            Path = Path is not null && Path.StartsWith('/') ? Path : "/",
            Expires = Expires,
            Secure = Secure,
            HttpOnly = HttpOnly,
            SameSite = SameSite,
            Created = Created
        };
    }

    #pragma warning restore CA1062
    #endregion Methods
}
