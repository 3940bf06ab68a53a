namespace SylaZa.Ui.Components.Requests;

using SylaZa.Application.Assertions;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Schemas;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

/// <summary>
/// Edits the assertions a request verifies — one row to watch, with what to watch it
/// against and what it must be.
/// </summary>
public sealed class RequestAssertionsEditor : ComponentBase
{
    /// <summary>The row the empty line past the end shows, and starts from when it is first edited.</summary>
    private static readonly AssertionDraft Suggested = new()
    {
        Enabled = true,
        Subject = AssertionSubject.Status,
        Selector = string.Empty,
        Comparison = AssertionComparison.Equals,
        Expected = string.Empty,
    };

    /// <summary>Which row's body schema is being worked on; only the body carries one.</summary>
    private int? _schemaAt;

    /// <summary>
    /// The table's rows, keyed by where in the request's own list each one sits so a row
    /// edit, and a removal above it, leaves the open editor's state where it belongs. Built
    /// only when the request itself comes in a different list, so one keystroke back up
    /// cannot tear the field the user is typing into out from under them.
    /// </summary>
    private TableRows<AssertionLine>? _lines;

    /// <summary>The list <see cref="_lines"/> were built over.</summary>
    private IReadOnlyList<AssertionDraft>? _linesOf;

    /// <summary>The body sample <see cref="_lines"/> were built against.</summary>
    private string? _linesSchema;

    /// <summary>The wording a row is shown and described in, built from <see cref="WordingText"/>.</summary>
    private AssertionWording? _wording;

    /// <summary>The table's columns, with its headers taken from where they are shown.</summary>
    private IReadOnlyList<DataColumn>? _columns;
    /// <summary>The subjects a row can watch, offered once for every row and closed request.</summary>
    private IReadOnlyList<DropdownOption>? _subjects;
    /// <summary>Each subject's comparisons, read through once and then only read again.</summary>
    private Dictionary<AssertionSubject, IReadOnlyList<DropdownOption>>? _comparisons;
    /// <summary>Where these strings are read from.</summary>
    [Inject] private IStringLocalizer<RequestAssertionsEditor> Text { get; set; } = null!;
    /// <summary>Where the rules' names and checks are read from.</summary>
    [Inject] private IStringLocalizer<AssertionWording> WordingText { get; set; } = null!;

    /// <summary>The wording a row is shown and described in.</summary>
    private AssertionWording Wording => _wording ??= new AssertionWording(WordingText);

    /// <summary>The request's assertions, their rows and body schemas taken.</summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<AssertionDraft> Assertions { get; set; }

    /// <summary>Fires when one is added, removed, switched on or off, or reworded.</summary>
    [Parameter]
    public EventCallback<IReadOnlyList<AssertionDraft>> AssertionsChanged { get; set; }

    /// <summary>The body sample a body check compares the response against, when it has one.</summary>
    [Parameter]
    public string? BodySchema { get; set; }

    /// <summary>
    /// Asks the host whether a body schema is worth being, by its samples and the file
    /// one was imported from, and what is wrong with it when it is not.
    /// </summary>
    [Parameter]
    public Func<string?, string?, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>? Validate { get; set; }

    /// <summary>The table's columns, with its headers taken from where they are shown.</summary>
    private IReadOnlyList<DataColumn> Columns => _columns ??= [
        new DataColumn { Label = string.Empty, Width = "var(--space-key-value-control)" },
        new DataColumn { Label = Text["RequestAssertions_Subject"].Value, Width = "var(--space-assertion-choice)" },
        new DataColumn { Label = Text["RequestAssertions_Selector"].Value },
        new DataColumn { Label = Text["RequestAssertions_Comparison"].Value, Width = "var(--space-assertion-choice)" },
        new DataColumn { Label = Text["RequestAssertions_Expected"].Value },
        new DataColumn { Label = string.Empty, Width = "var(--space-key-value-control)" },
    ];

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // One keystroke back up the tree never remakes the rows, so the field the user is
        // typing into, or has picked a subject in and left open, keeps its place. Only rows
        // that came in as something else are laid out again — a new list, or a different
        // body sample.
        if (_lines is not null && ReferenceEquals(Assertions, _linesOf) && BodySchema == _linesSchema)
        {
            // Same list reference, same body sample and rows already built: nothing to redo, and
            // the rows the table holds stay the same objects.
            return;
        }

        // Runs on first render too, when _lines is still null, so the table always has rows before
        // BuildRenderTree reads them.
        LayOut(Assertions);
    }

    /// <summary>Builds the table's rows over <paramref name="assertions"/>, with an empty one appended.</summary>
    private void LayOut(IReadOnlyList<AssertionDraft> assertions)
    {
        // Recorded before the rows are built, so the check in OnParametersSet and the edits in
        // ChangeAsync and RemoveAsync all see the list these rows came from.
        _linesOf = assertions;
        _linesSchema = BodySchema;

        // One more than the assertions: the last slot is the empty line that offers the suggested
        // row, so an empty list still shows that one line.
        AssertionLine[] lines = new AssertionLine[assertions.Count + 1];

        for (int at = 0; at < assertions.Count; at++)
        {
            lines[at] = new AssertionLine(at, assertions[at]);
        }

        // Its At equals the assertion count, which is what makes ChangeAsync append rather than
        // replace.
        lines[lines.Length - 1] = new AssertionLine(assertions.Count, null);

        // Keys are the position as invariant text, for example "0", "1", "2" for three rows and
        // "3" for the empty one, so no culture setting changes a key between renders.
        _lines = TableRows<AssertionLine>.Of(lines, static line => line.At.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>The subjects a row can watch, each as its dropdown option.</summary>
    private IReadOnlyList<DropdownOption> Subjects
        => _subjects ??= Wording.SubjectOptions();

    /// <summary>The comparisons <paramref name="subject"/> is checked with, each as its dropdown option.</summary>
    private IReadOnlyList<DropdownOption> ComparisonsOf(AssertionSubject subject)
    {
        // Built lazily on first use and then only filled in, never cleared; a subject's options
        // are fetched from the wording once and every later row or render reuses that same list.
        _comparisons ??= [];

        if (!_comparisons.TryGetValue(subject, out IReadOnlyList<DropdownOption>? options))
        {
            // The wording is asked once per subject, so a subject first seen on the empty row past
            // the end caches the same options a real row would get.
            options = _comparisons[subject] = Wording.ComparisonOptions(subject);
        }

        return options;
    }

    /// <summary>Where a row is named which of what it watches.</summary>
    private string SelectorPlaceholder(AssertionSubject subject) => subject switch
    {
        AssertionSubject.Header => Text["RequestAssertions_Selector_Header"],
        AssertionSubject.XmlBody => Text["RequestAssertions_Selector_XmlBody"],
        _ => Text["RequestAssertions_Selector_JsonBody"],
    };

    /// <summary>The body sample a row's check is made against, when it has one.</summary>
    private static string? SchemaOf(AssertionDraft row)
        => string.IsNullOrWhiteSpace(row.Expected) ? null : row.Expected;

    /// <summary>
    /// What changing what a row watches makes true of it — the subject, and the
    /// comparison kept only where it can still be written for the new subject. Expected is
    /// dropped only across the body boundary: every other expected value is still a legal
    /// option once the subject changes, and keeping it spares losing what the user typed.
    /// Across the boundary the body can no longer be pasted in either (paste replaces
    /// Expected outright), so keeping a body sample verbatim would leave a JSON or XML
    /// document sitting in the header field.
    /// </summary>
    private static AssertionDraft WithSubject(AssertionDraft current, AssertionSubject subject)
    {
        IReadOnlyList<AssertionComparison> comparisons = AssertionRules.ComparisonsOf(subject);

        // The new subject's first comparison is the fallback; the loop below keeps the current
        // comparison only when the new subject offers it too.
        AssertionComparison comparison = comparisons[0];

        // Offered comparisons are compared by value, so a comparison both subjects allow survives
        // a subject switch unchanged.
        foreach (AssertionComparison offered in comparisons)
        {
            if (offered == current.Comparison)
            {
                comparison = current.Comparison;
            }
        }

        // Selector is cleared when the new subject takes none, so a header name never lingers
        // under a subject that has no selector cell to show or edit it.
        return current with
        {
            Subject = subject,
            Comparison = comparison,
            Selector = AssertionRules.HasSelector(subject) ? current.Selector : string.Empty,
            Expected = (current.Subject == AssertionSubject.JsonSchema) == (subject == AssertionSubject.JsonSchema)
                ? current.Expected
                : string.Empty,
        };
    }

    /// <summary>The body sample the response is checked against, pasted straight into the row.</summary>
    private Task CopySchemaAsync(int at) =>
        ChangeAsync(at, current => current with { Expected = BodySchema ?? string.Empty });

    /// <summary>Takes what the dialog worked on as the body the row is checked against, or as none.</summary>
    private Task SaveSchemaAsync(int at, string schema)
    {
        // The dialog is closed before the change is sent, so the render after the save does not
        // draw it again.
        _schemaAt = null;

        // A null from the dialog is stored as an empty Expected, which SchemaOf later reads back
        // as no schema.
        return ChangeAsync(at, current => current with { Expected = schema ?? string.Empty });
    }

    /// <summary>Switches what a row watches to the subject picked by name.</summary>
    private Task ChooseSubjectAsync(int at, string value)
        => ChangeAsync(at, current => WithSubject(current, Enum.Parse<AssertionSubject>(value)));

    /// <summary>Switches how a row is checked to the comparison picked by name.</summary>
    private Task ChooseComparisonAsync(int at, string value)
        => ChangeAsync(at, current => current with { Comparison = Enum.Parse<AssertionComparison>(value) });

    /// <summary>
    /// Changes the row at <paramref name="at"/>, or — at the empty one past the end — makes
    /// it out of the suggested one. The edit is made on a copy of the list the rows were
    /// last laid out over.
    /// </summary>
    private Task ChangeAsync(int at, Func<AssertionDraft, AssertionDraft> change)
    {
        // Starting from the list last laid out rather than the parameter keeps two quick edits
        // from both copying the same old list, where the second would undo the first before the
        // host echoes back.
        List<AssertionDraft> rows = [.. _linesOf ?? Assertions];

        // An index equal to the row count can only come from the empty line past the end, so
        // editing it appends a new row built from the suggested one.
        if (at < rows.Count)
        {
            rows[at] = change(rows[at]);
        }
        else
        {
            // The first edit on the empty line becomes a real row: Suggested is never changed
            // itself, only copied with the edit applied.
            rows.Add(change(Suggested));
        }

        return TellAsync(rows);
    }

    /// <summary>Takes the row at <paramref name="at"/> away.</summary>
    private Task RemoveAsync(int at)
    {
        // The removal is made on a copy; the list the rows were laid out over is never changed in
        // place, because reference equality with it is what spares the next layout.
        List<AssertionDraft> rows = [.. _linesOf ?? Assertions];

        // Only real rows get a remove button, so at is always below the count here; every row
        // after it shifts up one place and is rekeyed by its new position on the layout that
        // follows.
        rows.RemoveAt(at);

        return TellAsync(rows);
    }

    /// <summary>
    /// Lays out what the edit produced and tells the host. No row is laid out twice — the
    /// edit itself happens once, against the list being built over — and the host's echo
    /// comes back as the same list reference, so laying it out again changes nothing: the
    /// open editor of the row under the pointer keeps its place through the loop instead
    /// of being rebuilt underneath itself by every keystroke.
    /// </summary>
    private Task TellAsync(IReadOnlyList<AssertionDraft> rows)
    {
        // Laying out before the host is told means _linesOf already holds this exact list, so when
        // the host hands it straight back as Assertions, OnParametersSet sees the same reference
        // and skips rebuilding.
        LayOut(rows);

        return AssertionsChanged.InvokeAsync(rows);
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "assertion-table");
        builder.OpenComponent<DataTable<AssertionLine>>(2);
        builder.AddComponentParameter(3, "Columns", Columns);
        builder.AddComponentParameter(4, "Rows", _lines);
        builder.AddComponentParameter(5, "Virtualized", false);
        builder.AddComponentParameter(6, "Label", Text["RequestAssertions_Label"].Value);
        builder.AddComponentParameter(7, "Row", (RenderFragment<AssertionLine>)RenderLine);
        builder.CloseComponent();
        builder.CloseElement();

        // The bound check keeps the dialog from indexing past the list when the row it was opened
        // on has since been removed or the host sent a shorter list; in that case no dialog is
        // drawn.
        if (_schemaAt is int editing && editing < Assertions.Count)
        {
            builder.OpenComponent<BodySchemaDialog>(8);
            builder.AddComponentParameter(9, "Title", Text["RequestAssertions_SchemaTitle"].Value);
            // A blank Expected opens the dialog with no schema rather than an empty string.
            builder.AddComponentParameter(10, "Schema", SchemaOf(Assertions[editing]));
            builder.AddComponentParameter(11, "Validate", Validate);
            // Editing is captured by value here, so saving writes to the row the dialog was opened
            // for even if _schemaAt changes meanwhile.
            builder.AddComponentParameter(12, "OnSave", EventCallback.Factory.Create<string>(this, schema => SaveSchemaAsync(editing, schema)));
            builder.AddComponentParameter(13, "OnCancel", EventCallback.Factory.Create(this, () => { _schemaAt = null; }));
            builder.CloseComponent();
        }
    }

    /// <summary>The cells of one line of the table.</summary>
    private RenderFragment RenderLine(AssertionLine line) => builder =>
    {
        int at = line.At;
        AssertionDraft? row = line.Row;
        // The empty line past the end is drawn as the suggested row, so its subject and comparison
        // dropdowns show real choices before anything exists.
        AssertionDraft shown = row ?? Suggested;

        builder.OpenComponent<TableCell>(0);
        builder.AddComponentParameter(1, "Class", "assertion-cell assertion-toggle");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cell =>
        {
            // The empty line gets no checkbox: there is nothing to switch on or off until it has
            // been edited into a row.
            if (row is not null)
            {
                cell.OpenComponent<Checkbox>(0);
                cell.AddComponentParameter(1, "Checked", row.Enabled);
                cell.AddComponentParameter(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => ChangeAsync(at, current => current with { Enabled = on })));
                cell.AddComponentParameter(3, "Label", Text["RequestAssertions_Include", Wording.RuleOf(row)].Value);
                cell.AddComponentParameter(4, "LabelHidden", true);
                cell.AddComponentParameter(5, "Cell", true);
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<TableCell>(3);
        builder.AddComponentParameter(4, "Class", "assertion-cell assertion-subject");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<Dropdown>(0);
            cell.AddComponentParameter(1, "data-value", shown.Subject);
            cell.AddComponentParameter(2, "Options", Subjects);
            cell.AddComponentParameter(3, "Value", shown.Subject.ToString());
            cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ChooseSubjectAsync(at, value)));
            cell.AddComponentParameter(5, "Label", Text["RequestAssertions_Subject"].Value);
            cell.AddComponentParameter(6, "Cell", true);
            cell.AddComponentParameter(7, "Suggested", row is null);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TableCell>(6);
        builder.AddComponentParameter(7, "Class", "assertion-cell assertion-selector");
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(cell =>
        {
            // A body check has no selector; its cell offers the schema dialog instead and returns
            // so no text field follows.
            if (shown.Subject == AssertionSubject.JsonSchema)
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "assertion-link");
                cell.OpenComponent<Link>(2);
                cell.AddComponentParameter(3, "data-action", "edit-schema");
                cell.AddComponentParameter(4, "Label", Text["RequestAssertions_EditSchema"].Value);
                // Only marks which row is open; the dialog itself is drawn on the next render of
                // this component.
                cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => { _schemaAt = at; }));
                cell.CloseComponent();
                cell.CloseElement();
                return;
            }

            if (AssertionRules.HasSelector(shown.Subject))
            {
                cell.OpenComponent<TextField>(6);
                cell.AddComponentParameter(7, "Value", shown.Selector);
                cell.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, typed => ChangeAsync(at, current => current with { Selector = typed })));
                cell.AddComponentParameter(9, "Label", Text["RequestAssertions_Selector"].Value);
                cell.AddComponentParameter(10, "Placeholder", SelectorPlaceholder(shown.Subject));
                cell.AddComponentParameter(11, "Monospace", shown.Subject is AssertionSubject.JsonBody or AssertionSubject.XmlBody);
                cell.AddComponentParameter(12, "Cell", true);
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<TableCell>(9);
        builder.AddComponentParameter(10, "Class", "assertion-cell assertion-comparison");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<Dropdown>(0);
            cell.AddComponentParameter(1, "data-value", shown.Comparison);
            cell.AddComponentParameter(2, "Options", ComparisonsOf(shown.Subject));
            cell.AddComponentParameter(3, "Value", shown.Comparison.ToString());
            cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ChooseComparisonAsync(at, value)));
            cell.AddComponentParameter(5, "Label", Text["RequestAssertions_Comparison"].Value);
            cell.AddComponentParameter(6, "Cell", true);
            cell.AddComponentParameter(7, "Suggested", row is null);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TableCell>(12);
        builder.AddComponentParameter(13, "Class", "assertion-cell assertion-expected");
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(cell =>
        {
            if (shown.Subject == AssertionSubject.JsonSchema)
            {
                // Copying is offered only when there is a non-blank body sample to copy, so the
                // link never pastes an empty schema.
                if (!string.IsNullOrWhiteSpace(BodySchema))
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "assertion-link");
                    cell.OpenComponent<Link>(2);
                    cell.AddComponentParameter(3, "data-action", "copy-schema");
                    cell.AddComponentParameter(4, "Label", Text["RequestAssertions_CopySchema"].Value);
                    cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => CopySchemaAsync(at)));
                    cell.CloseComponent();
                    cell.CloseElement();
                }
            }
            else if (AssertionRules.HasExpected(shown.Comparison))
            {
                cell.OpenComponent<TextField>(6);
                // The empty line shows an empty value with a placeholder rather than Suggested's
                // Expected, so typing into it starts from nothing.
                cell.AddComponentParameter(7, "Value", row?.Expected ?? string.Empty);
                cell.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, typed => ChangeAsync(at, current => current with { Expected = typed })));
                cell.AddComponentParameter(9, "Label", Text["RequestAssertions_Expected"].Value);
                cell.AddComponentParameter(10, "Placeholder", row is null ? Text["RequestAssertions_Expected_Placeholder"].Value : null);
                cell.AddComponentParameter(11, "Cell", true);
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<TableCell>(15);
        builder.AddComponentParameter(16, "Class", "assertion-cell assertion-remove");
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(cell =>
        {
            // Only real rows can be removed; the empty line has nothing to take away.
            if (row is not null)
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "assertion-remove-button");
                cell.OpenComponent<ToolbarButton>(2);
                cell.AddComponentParameter(3, "Icon", "general/remove");
                cell.AddComponentParameter(4, "Label", Text["RequestAssertions_Remove"].Value);
                cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, () => RemoveAsync(at)));
                cell.CloseComponent();
                cell.CloseElement();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>One line of the table: a row number for the rows the request holds, none for the empty one after it.</summary>
    internal sealed record AssertionLine(int At, AssertionDraft? Row);
}
