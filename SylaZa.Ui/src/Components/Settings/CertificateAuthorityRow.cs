using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Ui.Components.Settings;

/// <summary>One reading of a configured CA-certificate file, ready to render; the refusal marks a file
/// whose content did not read.</summary>
public sealed record CertificateAuthorityRow
{
    public required string File { get; init; }

    public required int Index { get; init; }

    public TlsAuthority? Authority { get; init; }

    public TlsMaterialRefusal? Refusal { get; init; }

    /// <summary>
    /// Pairs index and file so rows from one file, or the same index in different files, get
    /// distinct keys.
    /// </summary>
    public string Key => $"{Index}:{File}";

    /// <summary>Expands one file's reading into the rows to list: each parsed authority under the
    /// file, or the single refusal under it.</summary>
    public static IReadOnlyList<CertificateAuthorityRow> Of(string file, TlsMaterialReading<IReadOnlyList<TlsAuthority>> reading)
    {
        ArgumentNullException.ThrowIfNull(file);
        ArgumentNullException.ThrowIfNull(reading);

        // A refused file yields exactly one row, at index 0, carrying the refusal and no
        // authority.
        if (reading.Refusal is { } refused)
        {
            return [new CertificateAuthorityRow { File = file, Index = 0, Refusal = refused }];
        }

        // Index is the position within the file's parsed list, starting at 0; an empty list yields
        // no rows.
        return [.. reading.Content.Select(
            (authority, index) => new CertificateAuthorityRow { File = file, Index = index, Authority = authority })];
    }
}
