using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Application.Settings;

/// <summary>
///     Reads the certificate authorities a file holds, for the network section to list.
/// </summary>
/// <param name="File">The file, by path - it may turn out not to hold any certificate authority.</param>
public sealed record ReadCertificateAuthorities(string File) : IQuery<TlsMaterialReading<IReadOnlyList<TlsAuthority>>>;

/// <summary>
///     Answers <see cref="ReadCertificateAuthorities" /> from the TLS material reader.
/// </summary>
internal sealed class ReadCertificateAuthoritiesHandler :
        IQueryHandler<ReadCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>
{
    /// <summary>
    ///     Where certificate authorities are read from.
    /// </summary>
    private readonly TlsMaterial material;

    /// <summary>
    ///     A handler for ReadCertificateAuthorities.
    /// </summary>
    /// <param name="material">Where certificate authorities are read from.</param>
    public ReadCertificateAuthoritiesHandler(TlsMaterial material)
    {
        this.material = material;
    }

    /// <summary>
    ///     Reads the authorities the file holds.
    /// </summary>
    /// <param name="query">The query to answer.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    /// <returns>Each certificate the file holds, as an authority, or why the file holds none.</returns>
    public Task<TlsMaterialReading<IReadOnlyList<TlsAuthority>>> HandleAsync(ReadCertificateAuthorities query,
                                                                             CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The single path is wrapped in a list because the loader takes many files; whether a file
        // holds no authority comes back in the reading, not as an exception.
        return material.LoadAuthoritiesAsync([query.File], cancellationToken);
    }
}
