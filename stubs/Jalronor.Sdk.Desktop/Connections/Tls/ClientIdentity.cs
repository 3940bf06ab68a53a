// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>The files a client's certificate and private key are read from, and whether a password opens them.</summary>
public sealed record ClientIdentity
{
    public ClientIdentityKind Kind { get; init; }

    /// <summary>The PEM certificate's file; null for a keystore.</summary>
    public string? CertificateFile { get; init; }

    /// <summary>The PEM key's file (it may be the certificate's own); null for a keystore.</summary>
    public string? KeyFile { get; init; }

    /// <summary>The PKCS#12 keystore's file; null for PEM.</summary>
    public string? KeystoreFile { get; init; }

    /// <summary>Whether a password is needed to read the key.</summary>
    public bool NeedsPassword { get; init; }

    /// <summary>Every file named, each once.</summary>
    public IReadOnlyList<string> Files =>
        [.. new[] { KeystoreFile, CertificateFile, KeyFile }.OfType<string>().Distinct(StringComparer.Ordinal)];

    /// <summary>A PEM certificate and key; a password makes the key an encrypted one.</summary>
    public static ClientIdentity Pem(string certificateFile, string keyFile, bool hasPassword)
    {
        ArgumentNullException.ThrowIfNull(certificateFile);
        ArgumentNullException.ThrowIfNull(keyFile);
        return new()
        {
            Kind = hasPassword ? ClientIdentityKind.EncryptedPem : ClientIdentityKind.UnencryptedPem,
            CertificateFile = certificateFile,
            KeyFile = keyFile,
            NeedsPassword = hasPassword,
        };
    }

    /// <summary>A PKCS#12 keystore; with no file named yet, the identity is of kind <see cref="ClientIdentityKind.None"/>.</summary>
    public static ClientIdentity Pkcs12(string? keystoreFile, bool hasPassword) => new()
    {
        Kind = string.IsNullOrWhiteSpace(keystoreFile) ? ClientIdentityKind.None : ClientIdentityKind.Pkcs12,
        KeystoreFile = keystoreFile,
        NeedsPassword = hasPassword,
    };
}
