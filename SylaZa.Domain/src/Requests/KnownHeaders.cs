using System;
using System.Collections.Generic;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The header names an author can choose from without copying them from the docs.
/// </summary>
public static class KnownHeaders
{
    /// <summary>
    /// The common request and response headers.
    /// </summary>
    public static IReadOnlyList<string> Names { get; } =
    [
        // Request
        "Authorization", "Content-Type", "Accept", "X-Api-Key", "X-Request-Id", "X-Correlation-Id",
        "User-Agent", "Cookie",
        // Request, from the conditional and negotiation headers
        "Cache-Control", "If-None-Match", "If-Match", "If-Modified-Since", "If-Unmodified-Since",
        "If-Range", "Accept-Language", "Accept-Encoding", "Accept-Charset",
        // Response / payload metadata
        "Content-Encoding", "Content-Language", "Content-Disposition",
        // Origin, preferences and ranges
        "Origin", "Referer", "Prefer", "Range",
        // Transport and routing
        "Connection", "Forwarded", "X-Forwarded-For", "X-Forwarded-Host", "X-Forwarded-Proto",
        "Pragma", "DNT", "From", "TE", "Upgrade", "Via",
    ];

    /// <summary>
    /// Whether a header's value names a media type.
    /// </summary>
    public static bool TakesAMediaType(string name) =>
        name != null && OfAMediaType.Contains(name);

    /// <summary>
    /// Compared ignoring case, since header names are case-insensitive: "content-type" and "ACCEPT"
    /// both count. A null name is rejected first, because HashSet.Contains would throw on it with
    /// this comparer.
    /// </summary>
    private static readonly HashSet<string> OfAMediaType =
        new(StringComparer.OrdinalIgnoreCase) { "Content-Type", "Accept" };
}
