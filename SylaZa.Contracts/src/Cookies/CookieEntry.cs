using System;

namespace SylaZa.Contracts.Cookies;

/// <summary>One entry in the collection's jar, as it crosses between the panel and its model.</summary>
/// <remarks>
/// <para>
/// No immutable-collection type appears anywhere in the shape: collections crossing the
/// Application boundary are <see cref="System.Collections.Generic.IReadOnlyList{T}"/> with concrete backing, and the panel
/// copies into its mutable model on mount and back out on save.
/// </para>
/// <para>
/// <see cref="Name"/> and <see cref="Domain"/> are <c>required</c>: an entry without either has
/// no identity and the jar's canonical store cannot represent one, so the type refuses what the
/// store would later have to.
/// </para>
/// </remarks>
public sealed record CookieEntry
{
    public required string Name { get; init; }
    /// <summary>
    /// Unlike Name and Domain, this is optional and defaults to empty.
    /// </summary>
    public string Value { get; init; } = string.Empty;
    public required string Domain { get; init; }
    public bool HostOnly { get; init; }
    /// <summary>
    /// Defaults to the root path when not given.
    /// </summary>
    public string Path { get; init; } = "/";
    /// <summary>
    /// Null means no expiry. DateTimeOffset equality compares instants, so one moment written with
    /// two offsets is equal.
    /// </summary>
    public DateTimeOffset? Expires { get; init; }
    public bool Secure { get; init; }
    public bool HttpOnly { get; init; }
    /// <summary>
    /// Defaults to the enum's zero member.
    /// </summary>
    public CookieSameSitePolicy SameSite { get; init; }
}
