namespace SylaZa.Ui.Components.Requests;

using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// The conversions between the rows the drawer presents and the rows the pane keeps — held in one
/// place, so a row that brought another across a screen could not change there and not here.
/// </summary>
internal static class RequestRows
{
    /// <summary>The Content-Type presets for a request with a payload — every suggested type but the wildcard and the two form encodings; any other belongs typed.</summary>
    public static IReadOnlyList<DropdownOption> BinaryContentTypes { get; } = RequestTables.ValuesSuggestedFor("Content-Type")
        .Where(type => type is not ("*/*" or "multipart/form-data" or "application/x-www-form-urlencoded"))
        .Select(type => new DropdownOption { Value = type, Label = type })
        .ToList();

    public static IReadOnlyList<KeyValueRow> ToTable(IEnumerable<RequestRow> rows)
        => rows.Select(row => new KeyValueRow
        {
            Name = row.Name,
            Value = row.Value,
            Enabled = row.Enabled,
            Description = row.Description,
        }).ToList();

    public static IReadOnlyList<RequestRow> ToRequest(IEnumerable<KeyValueRow> pairs)
        => pairs.Select(pair => new RequestRow
        {
            Name = pair.Name,
            Value = pair.Value ?? string.Empty,
            Enabled = pair.Enabled,
            Description = pair.Description,
        }).ToList();
}
