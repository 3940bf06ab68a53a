namespace SylaZa.Contracts.Requests;

/// <summary>
/// One row of the editable multipart form. Text and file parts sit side by side — a file row carries
/// its spill key as the value — and the header columns (Content-Type, Description) sit behind the
/// editor's toggle. Unsent rows survive in the editor, same as query and header rows.
/// </summary>
public sealed record MultipartRow
{
    public required string Name { get; init; }

    /// <summary>
    /// For a file row this holds the spill key, not the file's contents.
    /// </summary>
    public required string Value { get; init; }

    public required bool Enabled { get; init; }

    /// <summary>
    /// Defaults to a text row, so rows built without a kind send their value as text.
    /// </summary>
    public MultipartRowKind Kind { get; init; } = MultipartRowKind.Text;

    /// <summary>
    /// Empty by default; this and Description only show behind the editor's header toggle.
    /// </summary>
    public string ContentType { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;
}
