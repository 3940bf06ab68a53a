using SylaZa.Domain.Settings;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Application.Settings;

/// <summary>
///     Keeps, forgets or restates a set of client certificate passwords, all in one go once the editor saves them.
/// </summary>
/// <param name="Certificates">
///     The certificates whose passwords are kept - <see cref="ClientCertificatePassword.Password" /> null
///     for a password left untouched.
/// </param>
/// <param name="Forgotten">The hosts whose certificates' passwords are forgotten.</param>
/// <remarks>
///     <para>
///         A certificate now kept under another host carries the password kept under its former host over to
///         its new one.
///     </para>
///     <para>
///         A certificate that no longer <see cref="ClientCertificatePassword.NeedsPassword">needs a password</see>
///         loses the one kept for it.
///     </para>
/// </remarks>
public sealed record KeepClientCertificatePasswords(
        IReadOnlyList<ClientCertificatePassword> Certificates,
        IReadOnlyList<string> Forgotten) : ICommand;

/// <summary>
///     Applies <see cref="KeepClientCertificatePasswords" /> to the desktop secret store.
/// </summary>
internal sealed class KeepClientCertificatePasswordsHandler : ICommandHandler<KeepClientCertificatePasswords>
{
    /// <summary>
    ///     Where the passwords are kept.
    /// </summary>
    private readonly ISecretStore store;

    /// <summary>
    ///     A handler for KeepClientCertificatePasswords.
    /// </summary>
    /// <param name="store">Where the passwords are kept.</param>
    public KeepClientCertificatePasswordsHandler(ISecretStore store)
    {
        this.store = store;
    }

    /// <summary>
    ///     Performs the command - overwriting what is there and removing what is not.
    /// </summary>
    /// <param name="command">The command to perform.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task HandleAsync(KeepClientCertificatePasswords command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // Ordinal, so host keys differing only in case stay apart, both here and in the Distinct
        // below.
        Dictionary<string, string> kept = new(StringComparer.Ordinal);

        //An entered password wins; a blank one takes the password kept under the host the certificate was
        //kept under before, when that host differs. A blank one with nothing behind it is left as it is.
        foreach (ClientCertificatePassword certificate in command.Certificates)
        {
            // A certificate without a password gets no entry here, so its KeptUnder host falls
            // into the dropped list below unless another certificate keeps a password under it.
            if (!certificate.NeedsPassword)
            {
                continue;
            }

            string? password = certificate.Password;

            // Only a move is carried over; a blank password under the same host writes nothing,
            // leaving the stored one as it is.
            if (password is null && certificate.KeptUnder is { } host && host != certificate.Host)
            {
                password = await store.ReadAsync(HostClientCertificate.PasswordKeyOf(host), cancellationToken)
                                      .ConfigureAwait(false);
            }

            // A null read from the former host means nothing to carry, so no entry is made rather
            // than writing null.
            if (password is not null)
            {
                kept[certificate.Host] = password;
            }
        }

        //Dropped: what was forgotten, and what was kept under a host a certificate has left or no longer
        //needs a password for - unless a password is kept under that host again.
        IEnumerable<string> dropped = command.Forgotten
                                             .Concat(command.Certificates
                                                            .Where(certificate => certificate.KeptUnder is not null && (!certificate.NeedsPassword ||
                                                                           certificate.KeptUnder !=
                                                                           certificate.Host))
                                                            .Select(certificate => certificate.KeptUnder!))
                                             .Where(host => !kept.ContainsKey(host))
                                             .Distinct(StringComparer.Ordinal);

        // Deletes go before writes, and any host written to is already removed from dropped, so a
        // host that is both forgotten and kept again ends up holding the new password.
        foreach (string host in dropped)
        {
            await store.DeleteAsync(HostClientCertificate.PasswordKeyOf(host), cancellationToken).ConfigureAwait(false);
        }

        // The former host's password was read before any delete ran above, so a moved password
        // survives its old entry being dropped.
        foreach ((string host, string password) in kept)
        {
            await store.WriteAsync(HostClientCertificate.PasswordKeyOf(host), password, cancellationToken)
                       .ConfigureAwait(false);
        }
    }
}
