using SylaZa.Application.Settings;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
namespace SylaZa.Ui.Components.Settings;

// The dialog's input.
public sealed record ClientCertificateRow
{
    public required HostClientCertificate Certificate { get; init; }

    // Typed again, which always wins; omitted, the password already under KeptUnder is kept.
    public string? Password { get; init; }

    // The key the certificate's password was stored under, so a save only sends that
    // password again when it changed.
    public string? KeptUnder { get; init; }

    /// <summary>
    /// A stored password is kept under the host, so the host is the key; none if no password is
    /// needed.
    /// </summary>
    public static ClientCertificateRow Kept(HostClientCertificate certificate) => new()
    {
        Certificate = certificate,
        KeptUnder = certificate.Identity.NeedsPassword ? certificate.Host : null,
    };

    // The row as the commands take it.
    public ClientCertificatePassword ToPassword() => new()
    {
        Host = Certificate.Host,
        NeedsPassword = Certificate.Identity.NeedsPassword,
        Password = Password,
        KeptUnder = KeptUnder,
    };

    // Says whether a password was typed, never the password itself.
    public override string ToString() =>
        $"{nameof(ClientCertificateRow)} {{ Certificate = {Certificate}, Typed = {Password is not null}, KeptUnder = {KeptUnder} }}";
}
