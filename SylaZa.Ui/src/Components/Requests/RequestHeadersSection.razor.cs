using System.Globalization;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The request's own headers, with the inherited ones shown read-only at the
/// end. The inherited rows are fixed: they cannot be edited or removed, and one
/// that this request replaces is struck through. Their link names the folder
/// (or the collection) they come from and opens it.
/// </summary>
public sealed class RequestHeadersSection : ComponentBase
{
    /// <summary>
    /// The localized strings fill the inherited rows' title and link texts.
    /// </summary>
    [Inject] private IStringLocalizer<RequestHeadersSection> Text { get; set; } = default!;

    [Parameter, EditorRequired] public required IReadOnlyList<RequestRow> Headers { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<RequestRow>> HeadersChanged { get; set; }
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The headers inherited from the collection around this request.</summary>
    [Parameter] public IReadOnlyList<InheritedHeaderRow> Inherited { get; set; } = [];

    /// <summary>
    /// Set, per inherited header, when this request's own header with the same
    /// name is sent instead; parallel to <see cref="Inherited"/>.
    /// </summary>
    [Parameter] public IReadOnlyList<bool> Replaced { get; set; } = [];

    /// <summary>The view's check of the rows.</summary>
    [Parameter] public Func<IReadOnlyList<KeyValueRow>, CancellationToken, Task<IReadOnlyList<KeyValueCheck>>>? Checks { get; set; }
    [Parameter] public Func<KeyValueColumn, KeyValueRow, string, CancellationToken, Task<IReadOnlyList<KeyValueSuggestion>>>? Suggestions { get; set; }

    /// <summary>Opens the folder an inherited header comes from; <c>null</c> is the collection.</summary>
    [Parameter] public EventCallback<Guid?> OnOpenOrigin { get; set; }

    /// <summary>The marks shown on the rows' text.</summary>
    [Parameter] public TextMarks? Marks { get; set; }

    /// <summary>
    /// Captured from the rendered table so that committing and focusing can reach it; it stays null
    /// until the first render.
    /// </summary>
    private KeyValueTable? _table;

    private IReadOnlyList<KeyValueRow> _rows = Array.Empty<KeyValueRow>();
    private IReadOnlyList<RequestRow>? _rowsOf;
    private IReadOnlyList<RequestRow>? _toldHeaders;
    private IReadOnlyList<KeyValueRow>? _toldRows;

    private IReadOnlyList<KeyValueFixedRow> _fixedRows = Array.Empty<KeyValueFixedRow>();
    private (IReadOnlyList<InheritedHeaderRow>, IReadOnlyList<bool>)? _fixedRowsOf;

    /// <summary>
    /// This cache is keyed by reference, so a new list with the same contents is still mapped
    /// again.
    /// </summary>
    private IReadOnlyList<KeyValueRow> Rows
    {
        get
        {
            // The rows are remapped only when the parent passes a different list.
            if (!ReferenceEquals(Headers, _rowsOf))
            {
                _rowsOf = Headers;
                // When the parent passes back the very list this section reported, the table gets
                // back the rows it raised. Remapping them would replace the table's own row
                // objects on every edit.
                _rows = ReferenceEquals(Headers, _toldHeaders) && _toldRows is { } told
                    ? told
                    : RequestRows.ToTable(Headers);
            }

            return _rows;
        }
    }

    /// <summary>Built only when it is for different rows, so the mapping is not redone per render.</summary>
    private IReadOnlyList<KeyValueFixedRow> FixedRows
    {
        get
        {
            // The rows are rebuilt when either list is swapped. Both are compared because a change
            // to only the replaced flags must still restrike the rows.
            if (_fixedRowsOf is not var (inherited, replaced) || !ReferenceEquals(inherited, Inherited) || !ReferenceEquals(replaced, Replaced))
            {
                _fixedRowsOf = (Inherited, Replaced);
                _fixedRows = [.. Inherited.Select(FixedRowOf)];
            }

            return _fixedRows;
        }
    }

    public Task CommitAsync() => _table?.CommitAsync() ?? Task.CompletedTask;

    /// <summary>Marks the first incomplete row invalid and moves there.</summary>
    public ValueTask FocusFirstInvalidAsync() => _table?.FocusFirstInvalidAsync() ?? ValueTask.CompletedTask;

    /// <summary>
    /// This starts as true so that the first render always happens.
    /// </summary>
    private bool _changed = true;

    private (
        IReadOnlyList<RequestRow>,
        IReadOnlyList<InheritedHeaderRow>,
        IReadOnlyList<bool>,
        TextMarks?,
        string)? _drawn;

    /// <summary>
    /// Re-draws after a marks change (the save's invalid rows) — otherwise the
    /// table would keep the mark of the attempt before; the rows alone do not
    /// change then.
    /// </summary>
    protected override void OnParametersSet()
    {
        var drawn = (Headers, Inherited, Replaced, Marks, Label);
        // The flag is OR-ed in, so a change that arrives before the next render is kept until that
        // render runs. The label is compared by value and the rest by reference.
        _changed |= _drawn is not var (headers, inherited, replaced, marks, label)
            || !ReferenceEquals(headers, drawn.Headers)
            || !ReferenceEquals(inherited, drawn.Inherited)
            || !ReferenceEquals(replaced, drawn.Replaced)
            || !ReferenceEquals(marks, drawn.Marks)
            || !string.Equals(label, drawn.Label, StringComparison.Ordinal);
        _drawn = drawn;
    }

    /// <summary>
    /// Renders only when a parameter changed since the last render.
    /// </summary>
    protected override bool ShouldRender()
    {
        bool changed = _changed;
        // The flag is cleared here, so each parameter change causes at most one render.
        _changed = false;
        return changed;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every parameter is passed on each render. Since renders only follow a real change, the
        // table only gets new values when something differs.
        builder.OpenComponent<KeyValueTable>(0);
        builder.AddComponentParameter(1, "Rows", Rows);
        // The table's edits are routed through TellAsync, which records them before telling the
        // parent.
        builder.AddComponentParameter(2, "RowsChanged", EventCallback.Factory.Create<IReadOnlyList<KeyValueRow>>(this, TellAsync));
        builder.AddComponentParameter(3, "FixedRows", FixedRows);
        builder.AddComponentParameter(4, "OnFixedLink", EventCallback.Factory.Create<KeyValueFixedRow>(this, OpenTheOriginAsync));
        builder.AddComponentParameter(5, "Label", Label);
        builder.AddComponentParameter(6, "Checks", Checks);
        builder.AddComponentParameter(7, "Suggestions", Suggestions);
        builder.AddComponentParameter(8, "Describable", true);
        builder.AddComponentParameter(9, "BulkEditable", true);
        builder.AddComponentParameter(10, "Marks", Marks);
        // The capture runs on every render; it always refers to the single table this section
        // renders.
        builder.AddComponentReferenceCapture(11, value => _table = (KeyValueTable)value);
        builder.CloseComponent();
    }

    private Task TellAsync(IReadOnlyList<KeyValueRow> rows)
    {
        IReadOnlyList<RequestRow> headers = RequestRows.ToRequest(rows);
        // These are stored before the parent is told. The parent may render back synchronously
        // with the same list, and Rows must already recognize it then.
        _toldHeaders = headers;
        _toldRows = rows;
        return HeadersChanged.InvokeAsync(headers);
    }

    /// <summary>The inherited header's key is its index in <see cref="Inherited"/>.</summary>
    private KeyValueFixedRow FixedRowOf(InheritedHeaderRow header, int at)
    {
        // The marks are told per header; a missing mark is nothing replaced.
        bool replaced = at < Replaced.Count && Replaced[at];
        // The key is written with the invariant culture so that OpenTheOriginAsync can parse it
        // back the same way. For example, the third header gets the key "2".
        return new()
        {
            Key = at.ToString(CultureInfo.InvariantCulture),
            Name = header.Name,
            Value = header.Value,
            ReadOnly = true,
            Struck = replaced,
            Title = replaced ? Text["RequestHeadersSection_Replaced"] : Text["RequestHeadersSection_Inherited"],
            Link = header.FolderName ?? Text["RequestHeadersSection_Collection"],
        };
    }

    /// <summary>Opens the folder the inherited header comes from.</summary>
    private Task OpenTheOriginAsync(KeyValueFixedRow row)
    {
        // NumberStyles.None rejects a sign or spaces, so the key cannot parse to a negative index.
        // The count check covers an Inherited list that has shrunk since the rows were built.
        if (int.TryParse(row.Key, NumberStyles.None, CultureInfo.InvariantCulture, out int at) && at < Inherited.Count)
        {
            // A null FolderId is passed on as is and stands for the collection.
            return OnOpenOrigin.InvokeAsync(Inherited[at].FolderId);
        }
        return Task.CompletedTask;
    }
}
