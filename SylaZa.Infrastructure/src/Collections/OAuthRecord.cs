/*
 * Immutable record of OAuth settings: every property is nullable and init-only, so any value left
 * unset stays null and callers must choose their own default.
 */
using System.Collections.Generic;

namespace SylaZa.Infrastructure.Collections;

internal sealed record OAuthRecord
{
    public string? Flow { get; init; }
    public bool? Discovery { get; init; }
    public string? Issuer { get; init; }
    public string? AuthorizationEndpoint { get; init; }
    public string? TokenEndpoint { get; init; }
    public string? DeviceAuthorizationEndpoint { get; init; }
    public string? ClientId { get; init; }
    public string? Scope { get; init; }
    public string? Audience { get; init; }
    public string? SecretIn { get; init; }
    public string? Username { get; init; }
    public int? RedirectPort { get; init; }
    public string? RedirectHost { get; init; }
    public string? RedirectPath { get; init; }
    /// <summary>
    /// Record equality compares this dictionary by reference, not by its entries.
    /// </summary>
    public Dictionary<string, string>? Parameters { get; init; }
}
