using System.Security.Cryptography.X509Certificates;
using SylaZa.Application.Sending;
using SylaZa.Domain.Sending;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// Resolves the client certificate for one request and reads its password from the secret store
/// only when the identity needs one.
/// </summary>
internal sealed class ClientCertificates(TlsMaterial material, ISecretStore store)
{
    // One verdict for both transports: a certificate this host resolves and the
    // platform cannot use is a refusal of the request, whichever carried it.
    public async Task<(X509Certificate2? Certificate, SendFailure? Refusal)> ForAsync(SendOptions options, Uri address, CancellationToken cancellationToken)
    {
        // https only: http has no exchange to identify, and TLS material read
        // for it would be secret bytes this host chose to read without a peer
        // that could ever use them.
        if (address.Scheme != Uri.UriSchemeHttps
            || HostClientCertificate.MostSpecificFor(options.ClientCertificates, address) is not { } certificate)
        {
            // No certificate and no refusal: the request goes out without client identity.
            return (null, null);
        }

        // The password is read once, here, so both transports present one
        // identity and a wallet confirmation is not asked twice for one send.
        string? password = certificate.Identity.NeedsPassword
            ? await store.ReadAsync(certificate.PasswordKey!, cancellationToken).ConfigureAwait(false)
            : null;

        TlsMaterialReading<X509Certificate2> reading = await material
            .LoadClientCertificateAsync(certificate.Identity, password, cancellationToken).ConfigureAwait(false);

        // A refusal names the host and the file read, and no certificate is returned alongside it.
        return reading.Refusal is { } refusal
            ? (null, SendFailure.ClientCertificate(address.Host, refusal, reading.File))
            : (reading.Content, null);
    }
}
