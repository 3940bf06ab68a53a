/*
 * Checks the host typed into the client certificate dialog through a query and its handler. The
 * query carries the typed host, the hosts already configured and the host being edited, and the
 * handler answers with a Said refusal or null. The handler only wraps the static RefusalOf in a
 * completed task. The second record is the query for per-field validity, which also carries the
 * TLS settings and whether a password was given.
 */
using SylaZa.Application;
using SylaZa.Ui.Components.Responses;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.OAuth;
using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// Editing is the host the dialog opened with, so keeping that host unchanged is not reported as
/// taken.
/// </summary>
[NotCountedAsFeature]
internal sealed record CheckCertificateHost(
    string? Host,
    IReadOnlyCollection<string> Hosts,
    string? Editing
) : IQuery<Said?>;

/// <summary>
/// The host checks of the client certificate dialog.
/// </summary>
internal sealed class CheckCertificateHostHandler : IQueryHandler<CheckCertificateHost, Said?>
{
    /// <summary>
    /// Resolves the typed host to a refusal message; <see langword="null" /> reads as valid.
    /// </summary>
    internal static Said? RefusalOf(string? typed, IReadOnlyCollection<string> hosts, string? editing)
    {
        // The checks run in order and the first failure wins, so blank, null or whitespace text is
        // refused before any parse is tried.
        if (string.IsNullOrWhiteSpace(typed))
        {
            return new Said("ClientCertificateDialog_HostRequired");
        }
        if (!HostClientCertificate.TryParseHost(typed, out var key))
        {
            return new Said("ClientCertificateDialog_HostInvalid");
        }
        // Compares the parsed key, not the typed text; if editing is "h1" and the key parses to
        // "h1", it passes even though hosts holds "h1".
        if (!string.Equals(key, editing, StringComparison.Ordinal) && hosts.Contains(key, StringComparer.Ordinal))
        {
            return new Said("ClientCertificateDialog_HostTaken", key);
        }
        return null;
    }

    public Task<Said?> HandleAsync(CheckCertificateHost query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // No work is awaited, so the refusal is computed on the calling thread.
        return Task.FromResult<Said?>(RefusalOf(query.Host, query.Hosts, query.Editing));
    }
}

/// <summary>
/// The per-field validity of the client certificate dialog.
/// </summary>
[NotCountedAsFeature]
internal sealed record CheckClientCertificateFields(
    string? Host,
    IReadOnlyCollection<string> Hosts,
    string? Editing,
    ConnectionTls Tls,
    bool PasswordGiven
) : IQuery<ClientCertificateFieldsCheck>;
