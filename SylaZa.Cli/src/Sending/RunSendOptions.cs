using SylaZa.Application.Sending;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Cli.Sending;

/// <summary>
/// The send options of a run that fold in the certificate of a client of the command line
/// for each host the run reaches.
/// </summary>
internal sealed class RunSendOptions(
    SendOptions options,
    ClientIdentity identity) : ISendOptionsSource
{
    /// <summary>
    /// A null options fails at construction rather than on the first send; identity may be null and
    /// only fails when a host is reached.
    /// </summary>
    private readonly SendOptions _options = options ?? throw new ArgumentNullException(nameof(options));

    /// <summary>
    /// Host names match exactly, case included, so differently cased names count as separate hosts.
    /// </summary>
    private readonly ConcurrentDictionary<string, HostClientCertificate> _hosts
        = new(StringComparer.Ordinal);

    /// <summary>The client of the command line.</summary>
    public ClientIdentity Identity { get; } = identity;

    /// <inheritdoc />
    public ValueTask<SendOptions> CurrentAsync(CancellationToken cancellationToken)
        => ValueTask.FromResult(_hosts.IsEmpty
            ? _options
            : _options with { ClientCertificates = _hosts.Values.ToArray() });

    /// <summary>Answers a reach of <paramref name="host"/>; reports whether it is the first.</summary>
    /// <exception cref="InvalidOperationException">
    /// The run presents no certificate of a client.
    /// </exception>
    public bool Reach(string host)
        => _hosts.TryAdd(host, new HostClientCertificate
        {
            Host = host,
            Identity = Identity ?? throw new InvalidOperationException(
                "The run presents no certificate of a client.")
        });
}
