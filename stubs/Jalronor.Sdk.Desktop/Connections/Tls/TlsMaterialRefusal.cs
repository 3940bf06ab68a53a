// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Why a certificate or key file could not be used.</summary>
public enum TlsMaterialRefusal
{
    /// <summary>No file at the path.</summary>
    FileMissing,

    /// <summary>The file is there but could not be opened or read.</summary>
    FileUnreadable,

    /// <summary>The file was read but holds no certificate or key in a known form.</summary>
    Unreadable,

    /// <summary>The file holds no certificate.</summary>
    NoCertificate,

    /// <summary>The private key is not the certificate's.</summary>
    KeyDoesNotMatch,

    /// <summary>The key was given a password but is not encrypted.</summary>
    KeyNotEncrypted,
}
