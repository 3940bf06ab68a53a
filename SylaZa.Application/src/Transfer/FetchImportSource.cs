using System.Buffers;
using System.IO.Compression;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.OAuth;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Reads an importable source from an address.
/// </summary>
/// <param name="Address">
/// Where to read from.
/// </param>
/// <param name="Auth">
/// Optional authentication for reading the source.
/// </param>
public sealed record FetchImportSource(string Address, AuthDraft Auth)
    : IQuery<ImportSourceReading>
{
    /// <summary>
    /// The largest archive the importer takes.
    /// </summary>
    public const int MaximumMegabytes = 20;

    /// <summary>
    /// The same limit in bytes.
    /// </summary>
    public const long MaximumBytes = MaximumMegabytes * 1024L * 1024;

    /// <summary>
    /// Shows the address and only the kind of authentication, never its values.
    /// </summary>
    public override string ToString()
        => $"{nameof(FetchImportSource)} {{ Address = {Address}, Auth = {Auth.Type} }}";
}
