namespace SylaZa.Domain.Settings;

/// <summary>
/// The proxy requests are sent through: the machine's (the default), none, or one given by hand at
/// <see cref="Address"/>, with an optional user and the hosts that bypass it. The password is kept
/// apart, in the secret store.
/// </summary>
public sealed record ProxySettings
{
    public ProxyMode Mode { get; init; }

    /// <summary>The manual proxy's address, <c>host:port</c> or an http(s) address.</summary>
    public string Address { get; init; } = string.Empty;

    /// <summary>The user the manual proxy is logged into as; empty for none.</summary>
    public string User { get; init; } = string.Empty;

    /// <summary>
    /// The hosts that go direct, separated by commas, semicolons or spaces: <c>*</c> for every host,
    /// <c>example.com</c> for it and its subdomains, <c>*.example.com</c> or <c>.example.com</c> for
    /// its subdomains only.
    /// </summary>
    public string Bypass { get; init; } = string.Empty;

    /// <summary>Whether <paramref name="host"/> goes direct rather than through the manual proxy, case ignored.</summary>
    public bool Bypasses(string host)
    {
        ArgumentNullException.ThrowIfNull(host);
        foreach (var entry in Bypass.Split([',', ';', ' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            var matched = entry switch
            {
                "*" => true,
                _ when entry.StartsWith("*.", StringComparison.Ordinal) => host.EndsWith(entry[1..], StringComparison.OrdinalIgnoreCase),
                _ when entry.StartsWith('.') => host.EndsWith(entry, StringComparison.OrdinalIgnoreCase),
                _ => string.Equals(host, entry, StringComparison.OrdinalIgnoreCase)
                     || host.EndsWith("." + entry, StringComparison.OrdinalIgnoreCase),
            };
            if (matched)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Whether <paramref name="address"/> names a proxy, as <see cref="TryParseAddress"/> reads it.</summary>
    public static bool IsValidAddress(string address) => TryParseAddress(address, out _);

    /// <summary>
    /// Reads a proxy's address: <c>host:port</c> (taken as http) or an http or https address with a
    /// host and nothing after it but a <c>/</c>. Surrounding spaces are ignored.
    /// </summary>
    public static bool TryParseAddress(string? address, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Uri? uri)
    {
        uri = null;
        var written = address?.Trim() ?? string.Empty;
        if (written.Length == 0)
        {
            return false;
        }

        if (!written.Contains("://", StringComparison.Ordinal))
        {
            written = "http://" + written;
        }

        if (Uri.TryCreate(written, UriKind.Absolute, out var parsed)
            && parsed.Scheme is "http" or "https"
            && parsed.Host.Length > 0
            && parsed.AbsolutePath == "/"
            && parsed.Query.Length == 0
            && parsed.Fragment.Length == 0
            && parsed.UserInfo.Length == 0)
        {
            uri = parsed;
            return true;
        }

        return false;
    }
}
