// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>
/// The TLS material a connection uses beyond the system's: extra certificate authorities (PEM files),
/// whether only they are trusted, and the identity the client presents.
/// </summary>
public sealed record ConnectionTls
{
    /// <summary>The system's trust alone, and no client identity.</summary>
    public static ConnectionTls OfTheSystem { get; } = new();

    /// <summary>The files of the extra authorities, in order.</summary>
    public IReadOnlyList<string> CaFiles { get; init; } = [];

    /// <summary>True to trust only <see cref="CaFiles"/>, not the system's authorities beside them.</summary>
    public bool OnlyCustomAuthorities { get; init; }

    /// <summary>The certificate the client presents; of kind None when it presents none.</summary>
    public ClientIdentity ClientIdentity { get; init; } = ClientIdentity.Pkcs12(null, false);

    /// <summary>Whether the client identity needs a password.</summary>
    public bool NeedsPassword => ClientIdentity.NeedsPassword;

    public bool Equals(ConnectionTls? other) =>
        other is not null
        && CaFiles.SequenceEqual(other.CaFiles, StringComparer.Ordinal)
        && OnlyCustomAuthorities == other.OnlyCustomAuthorities
        && ClientIdentity == other.ClientIdentity;

    public override int GetHashCode() =>
        HashCode.Combine(string.Join('\n', CaFiles), OnlyCustomAuthorities, ClientIdentity);
}
