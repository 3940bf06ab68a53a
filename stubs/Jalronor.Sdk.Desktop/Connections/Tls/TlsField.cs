// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>The field of a connection's TLS material a refusal is about.</summary>
public enum TlsField
{
    /// <summary>The files of the extra certificate authorities.</summary>
    CaFiles,

    /// <summary>The PEM certificate's file.</summary>
    Certificate,

    /// <summary>The PEM key's file.</summary>
    Key,

    /// <summary>The PKCS#12 keystore's file.</summary>
    Keystore,

    /// <summary>The password of the key or the keystore.</summary>
    Password,
}
