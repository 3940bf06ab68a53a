/*
 * Keeps cookies from responses in an immutable jar and builds Cookie request headers from them.
 * Parse turns each Set-Cookie value into a StoredCookie, or rejects it, using the response address
 * for the defaults and the checks. Receive folds those cookies into a copy of the jar, keyed by
 * name, domain and path. HeaderFor and Over then pick the cookies that match a request. Every
 * operation returns a new jar through `with`, so callers must keep the returned instance.
 */
namespace SylaZa.Domain.Cookies;

using System.Globalization;
using System.Linq;

using SylaZa.Domain.Sending;

/// <summary>
/// The Renromex cookie model: an immutable jar with an enable flag. Received cookies are matched to
/// requests by host, domain, path, expiry, and security.
/// </summary>
public sealed record CookieJar
{
    /// <summary>
    /// One shared instance that is enabled and holds no cookies.
    /// </summary>
    public static CookieJar Empty { get; } = new();

    /// <summary>
    /// When false, Receive returns the jar unchanged and HeaderFor returns null, so Over leaves the
    /// headers alone; Read and Lasting do not look at this flag.
    /// </summary>
    public bool Enabled { get; init; } = true;

    public IReadOnlyList<StoredCookie> Cookies { get; init; } = Array.Empty<StoredCookie>();

    /// <summary>Every valid cookie in the received responses, without a jar.</summary>
    public static IReadOnlyList<StoredCookie> Read(IEnumerable<CookiesReceived> received, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(received);

        var cookies = new List<StoredCookie>();
        // Entries keep response order and keep duplicates; only the values that Parse rejects as
        // null are dropped.
        cookies.AddRange(received.SelectMany(response => response.Values
            .Select(value => Parse(response.Address, value, now))
            .OfType<StoredCookie>()));

        return cookies.AsReadOnly();
    }

    public CookieJar Receive(IEnumerable<CookiesReceived> received, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(received);

        var jar = this;
        foreach (var response in received)
        {
            // Responses are folded in order, so a later response replaces an earlier cookie with
            // the same name, domain and path.
            jar = jar.Receive(response.Address, response.Values, now);
        }

        return jar;
    }

    public CookieJar Receive(Uri from, IEnumerable<string> values, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(from);
        ArgumentNullException.ThrowIfNull(values);

        if (!Enabled)
        {
            return this;
        }

        // Expired cookies are pruned before merging, and expired incoming cookies are never added,
        // so the returned jar holds no cookie expired at now.
        var cookies = Cookies.Where(cookie => !cookie.IsExpiredAt(now)).ToList();
        foreach (var cookie in values.Select(value => Parse(from, value, now)).OfType<StoredCookie>())
        {
            // HostOnly is not part of the key, so a host-only cookie and a domain cookie with the
            // same domain string share one entry.
            var index = cookies.FindIndex(each =>
                each.Name == cookie.Name && each.Domain == cookie.Domain && each.Path == cookie.Path);

            if (cookie.IsExpiredAt(now))
            {
                // An expired cookie deletes whatever it replaces.
                if (index >= 0)
                {
                    cookies.RemoveAt(index);
                }
            }
            else if (index >= 0)
            {
                // The replacement keeps the first creation time, so its place in HeaderFor's
                // ordering survives updates.
                cookies[index] = cookie with { Created = cookies[index].Created };
            }
            else
            {
                cookies.Add(cookie);
            }
        }

        return this with { Cookies = cookies };
    }

    /// <summary>The Cookie request header value for the address, or null when nothing matches.</summary>
    public string? HeaderFor(Uri address, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(address);

        if (!Enabled)
        {
            return null;
        }

        // For example, cookies with paths "/a/b" and "/" that both match "/a/b/c" are sent as the
        // "/a/b" one first.
        var pairs = Cookies
            .Where(cookie => cookie.GoesTo(address, now))
            // Renromex ordering: longer paths first, then earlier creation.
            .OrderByDescending(cookie => cookie.Path.Length)
            .ThenBy(cookie => cookie.Created)
            .Select(cookie => $"{cookie.Name}={cookie.Value}")
            .ToList();

        // Two matches give a value such as "a=1; b=2".
        return pairs.Count == 0 ? null : string.Join("; ", pairs);
    }

    /// <summary>Headers with the matching cookies merged into an existing Cookie header.</summary>
    public IReadOnlyList<HttpHeader> Over(IReadOnlyList<HttpHeader> headers, Uri address, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(headers);

        // Null covers both a disabled jar and no matching cookie; the caller's list is then
        // returned as the same instance.
        var cookie = HeaderFor(address, now);
        if (cookie is null)
        {
            return headers;
        }

        var merged = headers.ToList();
        // Only the first Cookie header is merged into; any later ones stay as they are.
        var index = merged.FindIndex(header =>
            string.Equals(header.Name, "Cookie", StringComparison.OrdinalIgnoreCase));

        if (index < 0)
        {
            merged.Add(new HttpHeader("Cookie", cookie));
        }
        else
        {
            // An existing value of "x=1;" with new cookies "a=2" becomes "x=1; a=2"; a blank value
            // is replaced outright.
            merged[index] = merged[index] with
            {
                Value = merged[index].Value.Trim().Length == 0
                    ? cookie
                    : merged[index].Value.Trim().TrimEnd(';') + "; " + cookie,
            };
        }

        return merged;
    }

    /// <summary>The jar keeping only its non-session, unexpired cookies.</summary>
    public CookieJar Lasting(DateTimeOffset now)
    {
        var cookies = new List<StoredCookie>();
        // The Enabled flag is carried over by `with`.
        cookies.AddRange(Cookies.Where(cookie => !cookie.IsSession && !cookie.IsExpiredAt(now)));

        return this with { Cookies = cookies.AsReadOnly() };
    }

    private static StoredCookie? Parse(Uri from, string header, DateTimeOffset now)
    {
        // A null header counts as empty, and Split always returns at least one segment, so
        // segments[0] exists; the value keeps everything after the first '=', including further
        // '=' signs.
        var segments = (header ?? string.Empty).Split(';');
        var pair = segments[0];
        var equals = pair.IndexOf('=', StringComparison.Ordinal);
        if (equals < 0)
        {
            return null;
        }

        var name = pair[..equals].Trim();
        if (!StoredCookie.IsValidName(name))
        {
            return null;
        }

        // Uses the lowercased IdnHost form so that comparisons with stored domains are exact
        // ordinal matches.
        var host = from.IdnHost.ToLowerInvariant();
        string? domain = null;
        string? path = null;
        DateTimeOffset? expires = null;
        DateTimeOffset? maxAge = null;
        var secure = false;
        var httpOnly = false;
        var sameSite = CookieSameSite.Unspecified;

        foreach (var attribute in segments.Skip(1))
        {
            var separator = attribute.IndexOf('=', StringComparison.Ordinal);
            var key = (separator < 0 ? attribute : attribute[..separator]).Trim();
            var attributeValue = separator < 0 ? string.Empty : attribute[(separator + 1)..].Trim();

            switch (key.ToLowerInvariant())
            {
                case "expires":
                    if (ParseDate(attributeValue) is { } date)
                    {
                        expires = date;
                    }

                    break;

                case "max-age":
                    if (long.TryParse(attributeValue, NumberStyles.AllowLeadingSign,
                            CultureInfo.InvariantCulture, out var seconds))
                    {
                        // Zero or negative gives an expiry of now, which IsExpiredAt treats as
                        // expired, so Receive deletes the matching cookie; Max-Age takes
                        // precedence over Expires whatever their order.
                        maxAge = seconds <= 0 ? now : AddSeconds(now, seconds);
                    }

                    break;

                case "domain":
                    // Leading dots are stripped and the result is lowercased; a value that ends up
                    // empty is ignored, leaving the cookie host-only.
                    var normalized = StoredCookie.NormalizedDomain(attributeValue);
                    if (normalized is not null && normalized.Length > 0)
                    {
                        domain = normalized;
                    }

                    break;

                case "path":
                    // A later path attribute overrides an earlier one, and a value without a
                    // leading '/' resets to the default path.
                    path = attributeValue.StartsWith('/') ? attributeValue : null;
                    break;

                case "secure":
                    secure = true;
                    break;

                case "httponly":
                    httpOnly = true;
                    break;

                case "samesite":
                    sameSite = attributeValue.ToLowerInvariant() switch
                    {
                        "strict" => CookieSameSite.Strict,
                        "lax" => CookieSameSite.Lax,
                        "none" => CookieSameSite.None,
                        _ => CookieSameSite.Unspecified,
                    };

                    break;
            }
        }

        // A cookie cannot be set for a domain its own host is not within, and a dotless domain
        // only counts for that very host.
        if (domain is not null)
        {
            // For host "a.example.com", domain "example.com" is accepted, while "other.com" and
            // the dotless "com" are rejected.
            if (!StoredCookie.DomainMatches(host, domain) || (!domain.Contains('.', StringComparison.Ordinal) && domain != host))
            {
                return null;
            }
        }

        // A Secure cookie is only accepted from an https response.
        if (secure && from.Scheme != Uri.UriSchemeHttps)
        {
            return null;
        }

        return new StoredCookie
        {
            Name = name,
            Value = pair[(equals + 1)..].Trim(),
            Domain = domain ?? host,
            HostOnly = domain is null,
            Path = path ?? DefaultPath(from.AbsolutePath),
            Expires = maxAge ?? expires,
            Secure = secure,
            HttpOnly = httpOnly,
            SameSite = sameSite,
            Created = now,
        };
    }

    private static string DefaultPath(string path)
    {
        var slash = path.LastIndexOf('/');

        // "/a/b/c" gives "/a/b", while "/a" (slash at index 0) and "" both give "/".
        return path.StartsWith('/') && slash > 0 ? path[..slash] : "/";
    }

    private static DateTimeOffset? ParseDate(string value)
    {
        // Tries the fixed "r" pattern first, e.g. "Sun, 06 Nov 1994 08:49:37 GMT"; an unparseable
        // date returns null and the Expires attribute is ignored.
        if (DateTimeOffset.TryParseExact(value, "r", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var parsed))
        {
            return parsed;
        }

        // RFC 850 dates carry dash separators; Renromex normalizes those before the lenient parse.
        return DateTimeOffset.TryParse(value.Replace('-', ' '), CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal, out parsed)
            ? parsed
            : null;
    }

    private static DateTimeOffset AddSeconds(DateTimeOffset now, long seconds)
    {
        // Clamps instead of calling AddSeconds past the maximum, which would throw; for example,
        // Max-Age equal to long.MaxValue yields DateTimeOffset.MaxValue.
        return seconds < (DateTimeOffset.MaxValue - now).TotalSeconds
            ? now.AddSeconds(seconds)
            : DateTimeOffset.MaxValue;
    }
}

/// <summary>A Set-Cookie block and the address its response came from.</summary>
public sealed record CookiesReceived(Uri Address, IReadOnlyList<string> Values);
