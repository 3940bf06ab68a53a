// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>
/// The client certificate presented to one host: <c>host</c>, <c>host:port</c>, or <c>*.domain</c> for
/// every host under the domain (optionally with a port), kept in lower case. Its password, when it
/// needs one, is kept in the secret store under <see cref="PasswordKeyOf"/>.
/// </summary>
public sealed record HostClientCertificate
{
    public required string Host { get; init; }

    public required ClientIdentity Identity { get; init; }

    /// <summary>The secret store's name of the password; null when the identity needs none.</summary>
    public string? PasswordKey => Identity.NeedsPassword ? PasswordKeyOf(Host) : null;

    /// <summary>The secret store's name of the password of the certificate kept for <paramref name="host"/>.</summary>
    public static string PasswordKeyOf(string host)
    {
        ArgumentNullException.ThrowIfNull(host);
        return "tls/client-certificate/" + host + "/password";
    }

    /// <summary>Reads typed text as a host key, trimmed and in lower case; false when it names no host.</summary>
    public static bool TryParseHost(string? text, [NotNullWhen(true)] out string? host)
    {
        host = null;
        var written = text?.Trim().ToLowerInvariant() ?? string.Empty;
        var wildcard = written.StartsWith("*.", StringComparison.Ordinal);
        var (name, port) = Split(wildcard ? written[2..] : written);
        if (name.Length == 0
            || Uri.CheckHostName(name.Trim('[', ']')) == UriHostNameType.Unknown
            || (port is not null && (!int.TryParse(port, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var number) || number is < 1 or > 65535)))
        {
            return false;
        }

        host = written;
        return true;
    }

    /// <summary>
    /// The certificate kept for <paramref name="address"/>'s host: an exact host before a wildcard, the
    /// longer wildcard before the shorter, and one naming the port before one naming none.
    /// </summary>
    public static HostClientCertificate? MostSpecificFor(IEnumerable<HostClientCertificate> certificates, Uri address)
    {
        ArgumentNullException.ThrowIfNull(certificates);
        ArgumentNullException.ThrowIfNull(address);
        var host = address.IdnHost.ToLowerInvariant();
        return certificates
            .Select(certificate => (Certificate: certificate, Score: ScoreOf(certificate.Host, host, address.Port)))
            .Where(each => each.Score > 0)
            .OrderByDescending(each => each.Score)
            .Select(each => each.Certificate)
            .FirstOrDefault();
    }

    private static long ScoreOf(string key, string host, int port)
    {
        var wildcard = key.StartsWith("*.", StringComparison.Ordinal);
        var (name, written) = Split(wildcard ? key[2..] : key);
        if (written is not null && written != port.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
            return 0;
        }

        var matched = wildcard
            ? host.EndsWith("." + name, StringComparison.Ordinal)
            : string.Equals(host, name, StringComparison.Ordinal);
        return !matched ? 0 : (wildcard ? 0 : 1_000_000) + (name.Length * 2L) + (written is null ? 0 : 1);
    }

    private static (string Name, string? Port) Split(string key)
    {
        // An IPv6 address is written in brackets, so only a colon after the closing one starts a port;
        // bare, its colons start none.
        if (key.StartsWith('['))
        {
            var close = key.IndexOf(']');
            return close < 0 || (close + 1 < key.Length && key[close + 1] != ':')
                ? (string.Empty, null)
                : (key[..(close + 1)], close + 1 < key.Length ? key[(close + 2)..] : null);
        }

        var colon = key.IndexOf(':');
        return colon >= 0 && colon == key.LastIndexOf(':') ? (key[..colon], key[(colon + 1)..]) : (key, null);
    }
}
