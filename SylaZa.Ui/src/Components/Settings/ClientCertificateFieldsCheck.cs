using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// How a pending (editing) client certificate's fields rate against the host's
/// certificate roster: the host-id refusal, the parsed TLS descriptor, the TLS refusals
/// the form still owes, and the first refused field if any — reported in full, not
/// collapsed into one verdict, so the form can show the whole picture.
/// </summary>
internal sealed record ClientCertificateFieldsCheck
{
    /// <summary>The refusal of the form's host id, or <c>null</c> when it parsed clean.</summary>
    public Said? HostRefusal { get; init; }

    /// <summary>The parsed TLS descriptor, or <c>null</c> when it could not be constructed.</summary>
    public ConnectionTls? Tls { get; init; }

    /// <summary>The TLS refusals the form still owes; empty when the descriptor is a finished asset.</summary>
    public IReadOnlyList<TlsRefusal> Refused { get; init; } = [];

    /// <summary>The first refused TLS field, or <c>null</c> when none.</summary>
    public TlsField? FirstRefused { get; init; }
}

/// <summary>
/// Checks a pending client certificate's fields against the host's roster through the
/// handler bus: the password gate on a key block, the host-id refusal, and the TLS
/// construction — the asset's refusals, with reasons and order intact.
/// </summary>
/// <remarks>
/// A descriptor that needs a password while none has been given yet gets a
/// <i>Password</i> <c>required</c> refusal appended after the construction's own refusals.
/// </remarks>
internal sealed class CheckClientCertificateFieldsHandler : IQueryHandler<CheckClientCertificateFields, ClientCertificateFieldsCheck>
{
    /// <inheritdoc />
    public Task<ClientCertificateFieldsCheck> HandleAsync(CheckClientCertificateFields query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The construction's refusals are kept as given, in order; the out descriptor is null when
        // construction fails, so later steps must tolerate that.
        ConnectionTls.TryCreate(query.Tls, out var connectionTls, out var refused);
        // A failed construction gives no descriptor, so the raw query's own flag decides whether a
        // password is needed, keeping the gate in force even for a broken descriptor.
        var needsPassword = connectionTls?.NeedsPassword ?? query.Tls.NeedsPassword;
        // The password refusal goes last, so FirstRefused names a construction refusal whenever
        // there is one; it is added only when PasswordGiven is exactly false.
        IReadOnlyList<TlsRefusal> refusals = needsPassword && query.PasswordGiven is false
            ? [.. refused, new TlsRefusal { Field = TlsField.Password, Reason = TlsRefusalReason.Required }]
            : [.. refused];

        // Every part is filled independently, so a host refusal and TLS refusals can both appear
        // at once.
        var check = new ClientCertificateFieldsCheck
        {
            HostRefusal = CheckCertificateHostHandler.RefusalOf(query.Host, query.Hosts, query.Editing),
            Tls = connectionTls,
            Refused = refusals,
            FirstRefused = refusals.Count > 0 ? refusals[0].Field : null
        };

        // The work is synchronous; the task is completed already and the token is never consulted.
        return Task.FromResult(check);
    }
}
