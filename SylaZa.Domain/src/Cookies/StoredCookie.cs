namespace SylaZa.Domain.Cookies;

/// <summary>One stored cookie with its matching attributes.</summary>
public sealed record StoredCookie
{
    /// <summary>RFC 2616 separators excluded from cookie names but allowed in values.</summary>
    private static readonly HashSet<char> Separators = new("()<>@,;:\\\"/[]?={}");

    public required string Name { get; init; }

    public required string Value { get; init; }

    /// <summary>For a host-only cookie, the host itself; otherwise the domain it applies to.</summary>
    public required string Domain { get; init; }

    /// <summary>Host-only cookies match exactly that host and are not sent on subdomains.</summary>
    public bool HostOnly { get; init; }

    public string Path { get; init; } = "/";

    public DateTimeOffset? Expires { get; init; }

    public bool Secure { get; init; }

    public bool HttpOnly { get; init; }

    public CookieSameSite SameSite { get; init; }

    public DateTimeOffset Created { get; init; }

    /// <summary>No expiry means a session cookie.</summary>
    public bool IsSession => Expires is null;

    /// <summary>RFC token: printable, no separators or spaces.</summary>
    public static bool IsValidName(string name)
    {
        // Every character must be printable ASCII above space and not a separator. An empty name
        // is rejected.
        return !string.IsNullOrEmpty(name) && name.All(character =>
            character is > ' ' and < (char)127 && !Separators.Contains(character));
    }

    public static bool IsValidDomain(string? domain)
    {
        var normalized = NormalizedDomain(domain);

        return normalized is { Length: > 0 } && Uri.CheckHostName(normalized) != UriHostNameType.Unknown;
    }

    public static string? NormalizedDomain(string? domain)
    {
        // Leading dots are stripped, so ".Example.com" becomes "example.com". A null domain yields
        // an empty string.
        return (domain ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
    }

    public bool IsExpiredAt(DateTimeOffset now)
    {
        // An expiry equal to now already counts as expired.
        return Expires is { } expires && expires <= now;
    }

    /// <summary>Whether the cookie accompanies a request to the address at the given moment.</summary>
    public bool GoesTo(Uri address, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(address);

        var host = address.IdnHost.ToLowerInvariant();

        return !IsExpiredAt(now)
            && (HostOnly ? host == Domain : DomainMatches(host, Domain))
            && PathMatches(address.AbsolutePath, Path)
            && (!Secure || address.Scheme == Uri.UriSchemeHttps);
    }

    internal static bool DomainMatches(string host, string domain)
    {
        // An IP literal only matches itself, never as a subdomain.
        return host == domain
            || (host.EndsWith("." + domain, StringComparison.Ordinal)
                && !System.Net.IPAddress.TryParse(host.Trim('[', ']'), out _));
    }

    private static bool PathMatches(string path, string cookiePath)
    {
        // A prefix counts only at a slash boundary, so "/api" matches "/api/x" but not "/apix". A
        // cookie path ending in '/' matches anything beneath it.
        return path == cookiePath
            || (path.StartsWith(cookiePath, StringComparison.Ordinal)
                && (cookiePath.EndsWith('/') || path[cookiePath.Length] == '/'));
    }
}
