namespace SylaZa.Ui.Components.Requests;

using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// A section of the request pane — its parameters, its headers — drawn as an editable key-value
/// table. The shape is shared; the rows and the words are not, and they are what the sections bring.
/// </summary>
public sealed class RequestParametersSection : ComponentBase
{
    /// <summary>The parameters, in the order the section lays them out.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<RequestRow> Parameters { get; set; }

    /// <summary>Tells the pane the rows were edited.</summary>
    [Parameter]
    public EventCallback<IReadOnlyList<RequestRow>> ParametersChanged { get; set; }

    /// <summary>
    /// The values the pane keeps for the path parameters the address declares. Empty for the
    /// sections with no fixed rows to keep, which is every section but Params.
    /// </summary>
    [Parameter]
    public IReadOnlyList<PathParameterValue> PathRows { get; set; } = Array.Empty<PathParameterValue>();

    /// <summary>What to call the rows — <c>Params</c>, <c>Header</c>.</summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// The text marks the section brings to highlight the rows. A null leaves the rows unhighlighted.
    /// </summary>
    [Parameter]
    public TextMarks? Marks { get; set; }

    private IReadOnlyList<KeyValueRow> _rows = Array.Empty<KeyValueRow>();
    private IReadOnlyList<KeyValueFixedRow> _fixedRows = Array.Empty<KeyValueFixedRow>();
    private KeyValueTable? _table;
    /// <summary>
    /// Starts true so the first render always happens; OnParametersSet only ORs into it, and
    /// ShouldRender is what clears it.
    /// </summary>
    private bool _changed = true;

    // The rows are mapped onto the table's whenever the pane hands us new ones — which is every time
    // we tell it, and too often for anything to walk it twice. While the rows are the ones we ourselves
    // told the pane — and so a render caused by editing them has nothing to say about them — we keep
    // the mapping we have already made.
    private IReadOnlyList<RequestRow>? _rowsOf;
    /// <summary>
    /// Set together by TellAsync: the list handed to the pane and the table rows it was made from,
    /// so a round trip can reuse those rows instead of mapping again.
    /// </summary>
    private IReadOnlyList<RequestRow>? _toldParameters;
    private IReadOnlyList<KeyValueRow>? _toldRows;

    private IReadOnlyList<PathParameterValue>? _fixedRowsOf;

    /// <summary>What the section was last handed — and so what a repaint is not wanted for.</summary>
    private (IReadOnlyList<RequestRow>, IReadOnlyList<PathParameterValue>, TextMarks?, string)? _drawn;

    /// <summary>
    /// Maps again only when the pane hands over a different list instance; the same list, even with
    /// edited contents, keeps the cached rows.
    /// </summary>
    private IReadOnlyList<KeyValueRow> Rows
    {
        get
        {
            if (!ReferenceEquals(Parameters, _rowsOf))
            {
                _rowsOf = Parameters;
                // When the pane echoes back exactly the list we told it, the table's own rows are
                // reused, so the rows stay the same instances the table produced.
                _rows = ReferenceEquals(Parameters, _toldParameters) && _toldRows is not null ? _toldRows
                    : RequestRows.ToTable(Parameters);
            }

            return _rows;
        }
    }

    private IReadOnlyList<KeyValueFixedRow> FixedRows
    {
        get
        {
            // Compared by reference like Rows, so a new list with equal values is still mapped
            // again.
            if (!ReferenceEquals(PathRows, _fixedRowsOf))
            {
                _fixedRowsOf = PathRows;
                // Key keeps the bare name for the way back in TellThePathAsync; only Name carries
                // the ":" prefix, so "id" shows as ":id".
                _fixedRows = [.. PathRows.Select(row => new KeyValueFixedRow { Key = row.Name, Name = ":" + row.Name, Value = row.Value })];
            }

            return _fixedRows;
        }
    }

    /// <summary>Commits the row being typed, for the send to find it where a keystroke would have.</summary>
    public Task CommitAsync()
        => _table?.CommitAsync() ?? Task.CompletedTask;

    protected override void OnParametersSet()
    {
        var drawn = (Parameters, PathRows, Marks, Label);
        // A repaint is wanted on the first set, when _drawn is still null, or when any of the four
        // inputs changes. The lists and marks are compared by reference and the label by ordinal
        // text.
        _changed |= _drawn is not var (rows, path, marks, label)
            || !ReferenceEquals(rows, Parameters)
            || !ReferenceEquals(path, PathRows)
            || !ReferenceEquals(marks, Marks)
            || !string.Equals(label, Label, StringComparison.Ordinal);
        _drawn = drawn;
    }

    protected override bool ShouldRender()
    {
        var changed = _changed;
        // Cleared here so renders the component starts itself, such as after a table event, are
        // skipped unless new inputs have arrived since.
        _changed = false;
        return changed;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<KeyValueTable>(0);
        builder.AddComponentParameter(1, "Rows", Rows);
        // Row edits go through TellAsync so the round-trip cache is filled before the pane hears
        // of them.
        builder.AddComponentParameter(2, "RowsChanged", EventCallback.Factory.Create<IReadOnlyList<KeyValueRow>>(this, TellAsync));
        builder.AddComponentParameter(3, "FixedRows", FixedRows);
        builder.AddComponentParameter(4, "FixedRowsChanged", EventCallback.Factory.Create<IReadOnlyList<KeyValueFixedRow>>(this, TellThePathAsync));
        builder.AddComponentParameter(5, "Label", Label);
        builder.AddComponentParameter(6, "Describable", true);
        builder.AddComponentParameter(7, "BulkEditable", true);
        builder.AddComponentParameter(8, "Marks", Marks);
        // Captured for CommitAsync; it stays null until the first render, and CommitAsync does
        // nothing until then.
        builder.AddComponentReferenceCapture(9, table => _table = (KeyValueTable)table);
        builder.CloseComponent();
    }

    private Task TellAsync(IReadOnlyList<KeyValueRow> rows)
    {
        // Keep both directions of the conversion: Parameters is what comes back, Rows is what we show.
        // Told alongside them, so the mapping above can tell this round trip from a view created on its
        // own — and a render caused by ours is not made around again.
        var told = RequestRows.ToRequest(rows);
        // Stored before the callback, because the pane may hand the list back and start a render
        // before InvokeAsync returns.
        _toldParameters = told;
        _toldRows = rows;
        return ParametersChanged.InvokeAsync(told);
    }

    /// <summary>
    /// The edited rows are mapped back by Key, the unprefixed name, and merged with PathValues
    /// rather than sent on their own.
    /// </summary>
    private Task TellThePathAsync(IReadOnlyList<KeyValueFixedRow> rows)
        => PathValuesChanged.InvokeAsync(RequestTables.PathValuesAfterEditing(PathValues, rows
            .Select(row => new PathParameterValue { Name = row.Key, Value = row.Value })
            .ToList()));

    /// <summary>What the controls last reported — the values the section's own table shows now.</summary>
    [Parameter]
    public IReadOnlyList<PathParameterValue> PathValues { get; set; } = Array.Empty<PathParameterValue>();

    /// <summary>Tells the pane what was last entered in the values the pane keeps for path parameters.</summary>
    [Parameter]
    public EventCallback<IReadOnlyList<PathParameterValue>> PathValuesChanged { get; set; }
}
