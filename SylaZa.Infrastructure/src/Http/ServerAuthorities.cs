using Jalronor.Sdk.Desktop.Connections.Tls;
using SylaZa.Application.Sending;
using SylaZa.Domain.Sending;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// The authorities one request brings, loaded into the delegate that validates its server and
/// the key its handler is pooled by.
/// </summary>
internal sealed class ServerAuthorities(TlsMaterial material)
{
    /// <remarks>
    /// The key holds the mode and, per authority, its file, subject and validity in UTC ticks.
    /// </remarks>
    public async Task<(ServerTrust? Trust, SendFailure? Failure)> ForAsync(
        SendOptions options,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        ConnectionTls authorities = options.Authorities;
        // No trust is built when validation is off or no files are given, so the handler falls
        // back to the default checks.
        if (!options.ValidateCertificates || authorities.CaFiles.Count == 0)
        {
            return (null, null);
        }

        TlsMaterialReading<IReadOnlyList<TlsAuthority>> catalogue =
            await material.LoadAuthoritiesAsync(authorities.CaFiles, cancellationToken).ConfigureAwait(false);
        // The first refusal ends the load and is reported with the file that caused it.
        if (catalogue.Refusal is { } refusal)
        {
            return (null, SendFailure.Authority(refusal, catalogue.File));
        }

        TlsMaterialReading<System.Net.Security.RemoteCertificateValidationCallback> validate =
            await material.ServerValidationAsync(authorities, cancellationToken).ConfigureAwait(false);
        if (validate.Refusal is { } validationRefusal)
        {
            return (null, SendFailure.Authority(validationRefusal, validate.File));
        }

        // The mode leads the key so that the same files under "only" and "beside" get different
        // handlers.
        var key = new System.Text.StringBuilder(authorities.OnlyCustomAuthorities ? "only" : "beside");
        // Ticks use the invariant culture so that the key does not change with locale; a renewed
        // certificate in the same file changes the key and so gets a new handler.
        foreach (TlsAuthority authority in catalogue.Content)
        {
            key.Append('\n')
                .Append(authority.File).Append('\t')
                .Append(authority.Subject).Append('\t')
                .Append(authority.NotBefore.UtcTicks.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\t')
                .Append(authority.NotAfter.UtcTicks.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        return (new ServerTrust
        {
            Validation = validate.Content,
            AuthoritiesOnly = authorities.OnlyCustomAuthorities,
            Key = key.ToString()
        }, null);
    }
}

/// <summary>
/// The delegate a request trusts under, and the identity its handler is pooled by — the catalogue
/// takes part as (file, subject, notBefore, notAfter).
/// </summary>
internal sealed record ServerTrust
{
    public required System.Net.Security.RemoteCertificateValidationCallback Validation { get; init; }

    public required bool AuthoritiesOnly { get; init; }

    public required string Key { get; init; }
}
