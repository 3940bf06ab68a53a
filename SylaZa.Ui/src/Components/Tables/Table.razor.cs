using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Tables;

/// <summary>
/// A bare frame around a table: a wrapper, the column heads, a row per element of <see cref="Rows"/>, and whatever
/// <see cref="Body"/> adds after those rows.
/// </summary>
public sealed class Table : ComponentBase
{
    /// <summary>
    /// The header's cells, each its own column head.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<string> Columns { get; set; }

    /// <summary>
    /// Further markup laid in <c>tbody</c> after the rows of <see cref="Rows"/>.
    /// </summary>
    [Parameter] public RenderFragment? Body { get; set; }

    /// <summary>One data row per element, each a cell per column in the same order as <see cref="Columns"/>.</summary>
    [Parameter] public IReadOnlyList<IReadOnlyList<string>> Rows { get; set; } = [];

    /// <summary>
    /// What the table shows, read by a screen reader.
    /// </summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position, not per element, so every header cell shares
    /// 7–10 and every row 12–16; the diffing relies on that.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-frame");

        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table");
        builder.AddAttribute(4, "aria-label", Label);

        builder.OpenElement(5, "thead");
        builder.OpenElement(6, "tr");
        foreach (var column in Columns)
        {
            builder.OpenElement(7, "th");
            builder.AddAttribute(8, "class", "table-header");
            builder.AddAttribute(9, "scope", "col");
            builder.AddContent(10, column);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // With no rows and no Body, the body is still written, empty, so the heads stand alone.
        builder.OpenElement(11, "tbody");
        foreach (var row in Rows)
        {
            builder.OpenElement(12, "tr");
            builder.AddAttribute(13, "class", "table-row");
            // Cells are written as the row holds them; a row shorter or longer than Columns is not
            // padded or cut.
            foreach (var cell in row)
            {
                builder.OpenElement(14, "td");
                builder.AddAttribute(15, "class", "table-cell");
                builder.AddContent(16, cell);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Body comes after the generated rows, inside the same tbody, so its markup always follows
        // them.
        builder.AddContent(17, Body);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
