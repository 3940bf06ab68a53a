using SylaZa.Application.Sending;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Cli.Sending;

/// <summary>
/// Stands in front of another sender: when a client identity is given, the passphrase is written to the secret store
/// under the request's host, when the options reach that host, before the request is sent on.
/// </summary>
internal sealed class ClientIdentityForEveryHost : IHttpSender
{
    private readonly IHttpSender _inner;
    private readonly RunSendOptions _options;
    private readonly ISecretStore _secrets;
    private readonly string? _passphrase;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly HashSet<string> _written = new(StringComparer.Ordinal);

    public ClientIdentityForEveryHost(IHttpSender inner, RunSendOptions options, ISecretStore secrets, string? passphrase)
    {
        _inner = inner;
        _options = options;
        _secrets = secrets;
        _passphrase = passphrase;
    }

    public async Task<SendOutcome> SendAsync(SylaZa.Domain.Sending.OutgoingRequest request, SendTransfer transfer, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);

        if (_options.Identity is not null)
        {
            // The host is lowercased so the same host spelled in different case maps to one secret
            // key.
            string host = request.Address.Value.IdnHost.ToLowerInvariant();
            // The passphrase is saved only when an identity is given and a passphrase was
            // supplied, once a host, until a write of it succeeds; otherwise the request is sent
            // without saving anything. The gate holds a second request to the host until then.
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                _options.Reach(host);
                if (_passphrase is not null && !_written.Contains(host))
                {
                    await _secrets.WriteAsync(HostClientCertificate.PasswordKeyOf(host), _passphrase, cancellationToken).ConfigureAwait(false);
                    _written.Add(host);
                }
            }
            finally
            {
                _gate.Release();
            }
        }

        // The request is sent on only after the passphrase is written, so the sender can read it
        // for this host; a failed write means nothing is sent.
        return await _inner.SendAsync(request, transfer, cancellationToken).ConfigureAwait(false);
    }
}
