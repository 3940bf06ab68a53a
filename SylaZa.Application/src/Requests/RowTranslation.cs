using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// The pure translations between the params and headers tables' rows and the request's
/// key-value entries, and between the inherited-header rows and the inherited headers.
/// </summary>
/// <remarks>Internal, shared by <see cref="RequestTables"/> and the request mappings.</remarks>
internal static class RowTranslation
{
    /// <summary>A presentation table's rows as the request's key-value entries, each keeping its enabled state.</summary>
    public static IReadOnlyList<KeyValueEntry> ToDomain(IEnumerable<RequestRow> rows)
    {
        List<KeyValueEntry> entries = [];
        // Every field is copied one to one. A field added to either row type must be added here
        // and in ToContract, or it is lost on a round trip.
        entries.AddRange(rows.Select(row => new KeyValueEntry { Name = row.Name, Value = row.Value, Enabled = row.Enabled, Description = row.Description }));
        return entries;
    }

    /// <summary>The request's key-value entries as a presentation table's rows, each keeping its enabled state.</summary>
    public static IReadOnlyList<RequestRow> ToContract(IEnumerable<KeyValueEntry> entries)
    {
        List<RequestRow> rows = [];
        rows.AddRange(entries.Select(entry => new RequestRow { Name = entry.Name, Value = entry.Value, Enabled = entry.Enabled, Description = entry.Description }));
        return rows;
    }

    /// <summary>A request's inherited headers as the presentation table's rows, each keeping its origin.</summary>
    public static IReadOnlyList<InheritedHeaderRow> ToContract(IEnumerable<InheritedHeader> headers)
    {
        List<InheritedHeaderRow> rows = [];
        // The entry's Enabled flag is not carried, because the inherited row has none.
        rows.AddRange(headers.Select(header => new InheritedHeaderRow
        {
            Name = header.Entry.Name, Value = header.Entry.Value, Description = header.Entry.Description,
            FolderId = header.Folder?.Value, FolderName = header.FolderName,
        }));
        return rows;
    }

    /// <summary>The inherited headers a presentation table carries, each enabled and keeping its origin.</summary>
    public static IReadOnlyList<InheritedHeader> ToDomain(IEnumerable<InheritedHeaderRow> rows)
    {
        List<InheritedHeader> headers = [];
        // Enabled is always set to true, so a disabled inherited header comes back enabled.
        headers.AddRange(rows.Select(row => new InheritedHeader
        {
            Entry = new KeyValueEntry { Name = row.Name, Value = row.Value, Enabled = true, Description = row.Description },
            Folder = row.FolderId is { } folder ? new FolderId(folder) : null,
            FolderName = row.FolderName,
        }));
        return headers;
    }
}
