// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>What a client's certificate and key are read from.</summary>
public enum ClientIdentityKind
{
    /// <summary>No file is named yet.</summary>
    None,

    /// <summary>A PEM certificate and a PEM key that no password protects.</summary>
    UnencryptedPem,

    /// <summary>A PEM certificate and a PEM key encrypted under a password.</summary>
    EncryptedPem,

    /// <summary>A PKCS#12 keystore (.p12, .pfx) holding both.</summary>
    Pkcs12,
}
