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

    /// <summary>
    /// The material of <paramref name="draft"/>, its file names trimmed and blank authority rows
    /// dropped, when every file it needs is named; otherwise null and the fields left empty. Only
    /// trusting the extra authorities needs one; a PEM identity needs its certificate and its key.
    /// </summary>
    public static bool TryCreate(ConnectionTls draft, out ConnectionTls? tls, out IReadOnlyList<TlsRefusal> refused)
    {
        ArgumentNullException.ThrowIfNull(draft);
        var refusals = new List<TlsRefusal>();
        string[] files = [.. draft.CaFiles.Where(file => !string.IsNullOrWhiteSpace(file)).Select(file => file.Trim())];
        if (draft.OnlyCustomAuthorities && files.Length == 0)
        {
            refusals.Add(new TlsRefusal { Field = TlsField.CaFiles, Reason = TlsRefusalReason.Required });
        }

        var identity = draft.ClientIdentity;
        if (identity.Kind is ClientIdentityKind.UnencryptedPem or ClientIdentityKind.EncryptedPem)
        {
            if (string.IsNullOrWhiteSpace(identity.CertificateFile))
            {
                refusals.Add(new TlsRefusal { Field = TlsField.Certificate, Reason = TlsRefusalReason.Required });
            }

            if (string.IsNullOrWhiteSpace(identity.KeyFile))
            {
                refusals.Add(new TlsRefusal { Field = TlsField.Key, Reason = TlsRefusalReason.Required });
            }

            identity = identity with { CertificateFile = identity.CertificateFile?.Trim(), KeyFile = identity.KeyFile?.Trim() };
        }
        else
        {
            identity = ClientIdentity.Pkcs12(identity.KeystoreFile?.Trim(), identity.NeedsPassword);
        }

        refused = refusals;
        tls = refusals.Count > 0 ? null : draft with { CaFiles = files, ClientIdentity = identity };
        return tls is not null;
    }

    public bool Equals(ConnectionTls? other) =>
        other is not null
        && CaFiles.SequenceEqual(other.CaFiles, StringComparer.Ordinal)
        && OnlyCustomAuthorities == other.OnlyCustomAuthorities
        && ClientIdentity == other.ClientIdentity;

    public override int GetHashCode() =>
        HashCode.Combine(string.Join('\n', CaFiles), OnlyCustomAuthorities, ClientIdentity);
}
