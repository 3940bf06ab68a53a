using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Domain.Settings;

/// <summary>
/// How the desktop app's requests go out: certificate checks, the proxy, redirects, the client
/// certificates by host, the extra certificate authorities, and how large a response body is kept.
/// </summary>
public sealed record NetworkSettings
{
    public static NetworkSettings Default { get; } = new();

    public bool ValidateCertificates { get; init; } = true;

    public ProxySettings Proxy { get; init; } = new();

    public bool FollowRedirects { get; init; } = true;

    /// <summary>How many redirects are followed, from 0 to 50.</summary>
    public int MaximumRedirects { get; init; } = 10;

    public IReadOnlyList<HostClientCertificate> ClientCertificates { get; init; } = [];

    public ConnectionTls Authorities { get; init; } = ConnectionTls.OfTheSystem;

    /// <summary>The largest response body kept, in bytes: 1 GiB unless set.</summary>
    public long MaximumStoredBodyBytes { get; init; } = 1024L * 1024 * 1024;

    public bool Equals(NetworkSettings? other) =>
        other is not null
        && ValidateCertificates == other.ValidateCertificates
        && Proxy == other.Proxy
        && FollowRedirects == other.FollowRedirects
        && MaximumRedirects == other.MaximumRedirects
        && ClientCertificates.SequenceEqual(other.ClientCertificates)
        && Authorities == other.Authorities
        && MaximumStoredBodyBytes == other.MaximumStoredBodyBytes;

    public override int GetHashCode() =>
        HashCode.Combine(ValidateCertificates, Proxy, FollowRedirects, MaximumRedirects, ClientCertificates.Count, Authorities, MaximumStoredBodyBytes);
}
