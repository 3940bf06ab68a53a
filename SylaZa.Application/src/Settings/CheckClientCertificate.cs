using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Storage;
using SylaZa.Application.Requests;
using SylaZa.Domain.Settings;

namespace SylaZa.Application.Settings;

// Opens a client certificate before it is kept or alongside a request, which
// is what a password is being typed against: a wrong password is refused here,
// while it can still be corrected, and never again when the host is used.
//
// `Password` is the one the user typed; when it is null the password on file
// for `KeptUnder` is tried instead, which is how a broken certificate is found
// without anybody being asked for it - the read happens in the handler, with
// the secret store, and the password never leaves the desktop.
public sealed record CheckClientCertificate(ClientIdentity Identity, string? Password, string? KeptUnder) : IQuery<TlsReadingRefusal> {
  /// <summary>
  /// Shows only whether a password was typed, never the password itself, so the query can be
  /// logged.
  /// </summary>
  public override string ToString() {
    return $"{nameof(CheckClientCertificate)} {{ Identity = {Identity}, Typed = {Password is not null}, KeptUnder = {KeptUnder} }}";
  }
}

internal sealed class CheckClientCertificateHandler(TlsMaterial material, ISecretStore store) : IQueryHandler<CheckClientCertificate, TlsReadingRefusal> {
  public async Task<TlsReadingRefusal> HandleAsync(CheckClientCertificate query, CancellationToken cancellationToken) {
    ArgumentNullException.ThrowIfNull(query);

    var password = query.Password;
    // The stored password is looked up only when nothing was typed, the identity needs one and
    // there is a key to read it under.
    if (password is null && query.Identity.NeedsPassword && query.KeptUnder is { } kept) {
      password = await store.ReadAsync(HostClientCertificate.PasswordKeyOf(kept), cancellationToken).ConfigureAwait(false);
    }

    var reading = await material.LoadClientCertificateAsync(query.Identity, password, cancellationToken).ConfigureAwait(false);
    // Only the refusal is returned, so the loaded certificate is disposed at once instead of being
    // held.
    reading.Content?.Dispose();
    return TlsReadingRefusal.Of(query.Identity, reading);
  }
}
