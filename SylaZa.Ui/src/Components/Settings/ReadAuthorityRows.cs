/*
 * Builds rows for a set of authority files by dispatching one ReadCertificateAuthorities query per
 * file, all running at once, then turning each file's reading into rows through
 * CertificateAuthorityRow.Of, in the files' order.
 */
using SylaZa.Application.Settings;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// Reads each of a set of authority files, for the list in
/// <see cref="NetworkPanel" />.
/// </summary>
[NotCountedAsFeature]
public sealed record ReadAuthorityRows(IReadOnlyList<string> Files)
    : IQuery<IReadOnlyList<CertificateAuthorityRow>>;

/// <summary>Handles <see cref="ReadAuthorityRows" />.</summary>
internal sealed class ReadAuthorityRowsHandler(IDispatcher dispatcher)
    : IQueryHandler<ReadAuthorityRows, IReadOnlyList<CertificateAuthorityRow>>
{
    private readonly IDispatcher _dispatcher = dispatcher
        ?? throw new ArgumentNullException(nameof(dispatcher));

    /// <inheritdoc />
    public async Task<IReadOnlyList<CertificateAuthorityRow>> HandleAsync(
        ReadAuthorityRows query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Files);

        // Task.WhenAll keeps the results in the order of the tasks it was given, so readings[i]
        // belongs to Files[i]; if any read fails, the whole query fails.
        TlsMaterialReading<IReadOnlyList<TlsAuthority>>[] readings = await Task.WhenAll(
            query.Files.Select(file => _dispatcher.QueryAsync(
                new ReadCertificateAuthorities(file),
                cancellationToken))).ConfigureAwait(false);

        List<CertificateAuthorityRow> rows = [];

        for (int i = 0; i < query.Files.Count; i++)
        {
            // Of gives a sequence of rows for each file rather than a single row, hence AddRange.
            rows.AddRange(CertificateAuthorityRow.Of(query.Files[i], readings[i]));
        }

        return rows;
    }
}
