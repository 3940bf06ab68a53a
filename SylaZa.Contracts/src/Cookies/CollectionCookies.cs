using System.Collections.Generic;

namespace SylaZa.Contracts.Cookies;

/// <summary>
/// What the panel is editing: whether the jar exists for this collection at all, and what it
/// holds.
/// </summary>
/// <remarks>
/// Opted in by default, so a collection with an empty jar has <see cref="Cookies"/> empty but
/// <see cref="Enabled"/> true — a brand-new collection round-trips as enabled, and only opting
/// out writes the file.
/// </remarks>
public sealed record CollectionCookies
{
    /// <summary>
    /// Defaults to true, so an object built without setting it is opted in.
    /// </summary>
    public bool Enabled { get; init; } = true;
    /// <summary>
    /// This record has no Equals of its own, so the list compares by reference. Two jars with equal
    /// entries in separate lists are unequal.
    /// </summary>
    public IReadOnlyList<CookieEntry> Cookies { get; init; } = [];
}
