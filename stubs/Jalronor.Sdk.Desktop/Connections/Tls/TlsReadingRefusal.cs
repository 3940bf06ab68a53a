// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
using System.Security.Cryptography.X509Certificates;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Why a client identity could not be read, told by the field to correct.</summary>
public sealed record TlsReadingRefusal
{
    public required TlsField Field { get; init; }

    public required TlsMaterialRefusal Reason { get; init; }

    /// <summary>The file refused, or null when none was named.</summary>
    public string? File { get; init; }

    /// <summary>
    /// The refusal of <paramref name="reading"/> laid on the field it comes from; null when the
    /// identity was read. A key that opens with no password, or one a password did not open, is the
    /// password's fault.
    /// </summary>
    public static TlsReadingRefusal? Of(ClientIdentity identity, TlsMaterialReading<X509Certificate2> reading)
    {
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(reading);
        if (reading.Refusal is not { } refusal)
        {
            return null;
        }

        var field = refusal switch
        {
            TlsMaterialRefusal.KeyNotEncrypted => TlsField.Password,
            TlsMaterialRefusal.Unreadable when identity.NeedsPassword => TlsField.Password,
            _ when identity.Kind == ClientIdentityKind.Pkcs12 || identity.Kind == ClientIdentityKind.None => TlsField.Keystore,
            TlsMaterialRefusal.KeyDoesNotMatch => TlsField.Key,
            _ when reading.File is not null && reading.File == identity.KeyFile && reading.File != identity.CertificateFile => TlsField.Key,
            _ => TlsField.Certificate,
        };
        return new TlsReadingRefusal { Field = field, Reason = refusal, File = reading.File };
    }
}
