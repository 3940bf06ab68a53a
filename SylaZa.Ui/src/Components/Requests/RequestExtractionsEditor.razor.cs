/*
 * Edits a request's list of extraction drafts as a table that has one row per draft and a trailing
 * row showing suggested starting values. The list is never changed in place: each edit copies
 * Extractions, applies the change and passes the copy to ExtractionsChanged, and the parent's new
 * list comes back through OnParametersSet. Each new list gets a verdict, either one already kept
 * in EditorReadings or one asked of the dispatcher, and that verdict marks which variable names
 * are refused. LayOut rebuilds the rows when the list changes or the refused flags change, and
 * RowOf renders each row's seven cells under the Columns headers.
 */
using System.Globalization;
using SylaZa.Application.Extraction;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Extraction;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace SylaZa.Ui.Components.Requests;

public sealed class RequestExtractionsEditor : ComponentBase, IDisposable
{
    /// <summary>A new row's starting values, shown on the trailing row before it holds a request.</summary>
    private static readonly ExtractionDraft Suggested = new()
    {
        Enabled = true,
        Origin = ExtractionOrigin.JsonBody,
        Selector = string.Empty,
        Variable = string.Empty,
        Scope = ExtractionScope.ActiveEnvironment,
    };

    /// <summary>
    /// Captured only from the trailing row's origin dropdown, so it stays null until that row has
    /// rendered, a case FocusTheNewRowAsync allows for.
    /// </summary>
    private Dropdown? _newOrigin;
    /// <summary>
    /// The rows handed to the table; null until the first OnParametersSet, which is how that method
    /// knows no layout has been made yet.
    /// </summary>
    private TableRows<ExtractionLine>? _lines;
    /// <summary>
    /// The Extractions instance _lines was built from; it is compared by reference, so passing the
    /// same list instance again skips both the relayout and the query.
    /// </summary>
    private IReadOnlyList<ExtractionDraft>? _linesOf;
    /// <summary>
    /// Runs the verdict query; created in OnInitialized and released in Dispose.
    /// </summary>
    private SpacedAsk<ExtractionsSection>? _reading;
    /// <summary>
    /// The latest verdict, replaced whenever one arrives or is found kept; VariableError reads its
    /// refused flags by row position.
    /// </summary>
    private ExtractionsSection _section = ExtractionsSection.None;
    /// <summary>
    /// The column, origin and scope lists are built on first use and then reused on every render.
    /// </summary>
    private IReadOnlyList<DataColumn>? _columns;
    private IReadOnlyList<DropdownOption>? _origins;
    private IReadOnlyList<DropdownOption>? _scopes;

    [Parameter, EditorRequired]
    public required IReadOnlyList<ExtractionDraft> Extractions { get; set; }

    [Parameter] public EventCallback<IReadOnlyList<ExtractionDraft>> ExtractionsChanged { get; set; }

    [Inject] private IStringLocalizer<RequestExtractionsEditor> Text { get; set; } = default!;

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;

    [Inject] private EditorReadings Readings { get; set; } = default!;

    [Inject] private TimeProvider Clock { get; set; } = default!;

    /// <summary>
    /// Seven columns, one for each cell RowOf opens, in the same order; the first and last have no
    /// label because they hold the toggle and the remove button.
    /// </summary>
    private IReadOnlyList<DataColumn> Columns => _columns ??=
    [
        new DataColumn { Label = string.Empty, Width = "var(--space-key-value-control)" },
        new DataColumn { Label = Text["RequestExtractions_Origin"], Width = "var(--space-extraction-choice)" },
        new DataColumn { Label = Text["RequestExtractions_Selector"] },
        new DataColumn { Label = Text["RequestExtractions_Expression"] },
        new DataColumn { Label = Text["RequestExtractions_Variable"] },
        new DataColumn { Label = Text["RequestExtractions_Scope"], Width = "var(--space-extraction-choice)" },
        new DataColumn { Label = string.Empty, Width = "var(--space-key-value-control)" },
    ];

    /// <summary>
    /// Releases the ask created in OnInitialized.
    /// </summary>
    public void Dispose() => _reading?.Dispose();

    protected override void OnInitialized()
    {
        // The ask is given the clock, a zero interval, InvokeAsync and a callback; the callback
        // receives each verdict and decides whether the table must be rebuilt.
        _reading = new SpacedAsk<ExtractionsSection>(
            Clock,
            TimeSpan.Zero,
            InvokeAsync,
            section =>
            {
                // Only a change in which names are refused lays the rows out again.
                var before = _section.VariableRefused;
                // _section is replaced on every verdict, even when nothing is laid out again, so
                // later renders read the newest flags.
                _section = section;

                // For example, a verdict that only changes data other than the refused flags
                // stores the new section but causes no relayout or render.
                if (RefusedOtherwise(before, section.VariableRefused))
                {
                    // LayOut gives the table a fresh row set, and StateHasChanged is called
                    // because this callback arrives outside the parameter lifecycle that would
                    // otherwise lead to a render.
                    LayOut();
                    StateHasChanged();
                }

                return Task.CompletedTask;
            });
    }

    /// <summary>
    /// Compares two lists of refused flags position by position and reads a missing position as not
    /// refused, so lists of different lengths are compared only by their true entries. For example,
    /// before [false, true] and after [false] differ at position 1 (true against false) and give
    /// true, while [false] against [false, false] gives false.
    /// </summary>
    private static bool RefusedOtherwise(IReadOnlyList<bool> before, IReadOnlyList<bool> after)
    {
        for (var at = 0; at < Math.Max(before.Count, after.Count); at++)
        {
            if ((at < before.Count && before[at]) != (at < after.Count && after[at]))
            {
                return true;
            }
        }

        return false;
    }

    protected override void OnParametersSet()
    {
        // _lines is null only before the first layout, so the first call always goes on past this
        // check.
        if (_lines is not null && ReferenceEquals(Extractions, _linesOf))
        {
            // The same list as before: nothing laid out here changed, so the editor keeps its rendering.
            return;
        }

        // wanted holds this call's list, so the query and the kept verdict both refer to it even
        // if Extractions is replaced before the answer arrives.
        var wanted = _linesOf = Extractions;

        // A verdict already kept for this list is used as it is: nothing is asked, and so nothing is awaited.
        if (Readings.ExtractionsOf(wanted) is { } settled)
        {
            // Any pending ask is stopped so that an answer for an earlier list does not replace
            // this verdict; _reading is set in OnInitialized, which Blazor runs before this
            // method.
            _reading!.Stop();
            _section = settled;
        }
        else
        {
            // The verdict is kept, so the same list is not asked about again.
            _reading!.NowAsync(async cancellationToken =>
            {
                // The query is sent with the ask's cancellation token, and the verdict is kept
                // only after the query completes.
                var section = await Dispatcher.QueryAsync(new GetExtractionsSection(wanted), cancellationToken);

                Readings.KeepExtractions(wanted, section);

                return section;
            });
        }

        // Layout runs for every new list, whether or not its verdict is known yet; no
        // StateHasChanged is needed here because a render follows the setting of parameters.
        LayOut();
    }

    /// <summary>One row per request, and the trailing new one the suggested values land on; each row carries its position so its verdict is found by it.</summary>
    private void LayOut()
    {
        // For example, two requests give an array of three rows keyed "0", "1" and "2", and the
        // last of these carries no request.
        var rows = new ExtractionLine[Extractions.Count + 1];

        for (var at = 0; at < Extractions.Count; at++)
        {
            rows[at] = new ExtractionLine(at, Extractions[at]);
        }

        rows[^1] = new ExtractionLine(Extractions.Count, null);

        // Rows are keyed by their position as text, so after a removal the rows below move up and
        // take the keys of the rows that were above them.
        _lines = TableRows<ExtractionLine>.Of(rows, line => line.At.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Option values are the enum member names because ChooseOriginAsync parses them with
    /// Enum.Parse, and each dropdown's Value is the enum's ToString.
    /// </summary>
    private IReadOnlyList<DropdownOption> Origins => _origins ??=
    [
        new() { Value = "JsonBody", Label = Text["RequestExtractions_Origin_JsonBody"] },
        new() { Value = "Header", Label = Text["RequestExtractions_Origin_Header"] },
        new() { Value = "Status", Label = Text["RequestExtractions_Origin_Status"] },
        new() { Value = "TextBody", Label = Text["RequestExtractions_Origin_TextBody"] },
    ];

    /// <summary>
    /// These values are parsed back into ExtractionScope by ChooseScopeAsync, so they must stay
    /// equal to that enum's member names.
    /// </summary>
    private IReadOnlyList<DropdownOption> Scopes => _scopes ??=
    [
        new() { Value = "ActiveEnvironment", Label = Text["RequestExtractions_Scope_ActiveEnvironment"] },
        new() { Value = "Collection", Label = Text["RequestExtractions_Scope_Collection"] },
    ];

    /// <summary>The path where the origin is the body: in a header it names one by its name instead.</summary>
    private string SelectorPlaceholder(ExtractionOrigin origin) => origin == ExtractionOrigin.Header
        ? Text["RequestExtractions_Selector_Header"]
        : Text["RequestExtractions_Selector_JsonBody"];

    /// <returns>The sentence the Variable cell bears, or none where the name is allowed for this row.</returns>
    private string? VariableError(int at) => at < _section.VariableRefused.Count && _section.VariableRefused[at]
        ? Text["RequestExtractions_Variable_Invalid", EnvironmentLimits.VariableNameMaximumLength].Value
        : null;

    /// <summary>Where the focus lands when a request is added: the trailing row's own origin.</summary>
    public ValueTask FocusTheNewRowAsync() => _newOrigin?.FocusAsync() ?? ValueTask.CompletedTask;

    /// <summary>
    /// The value comes from the Origins options, whose values are ExtractionOrigin member names.
    /// </summary>
    private Task ChooseOriginAsync(int at, string value)
    {
        var origin = Enum.Parse<ExtractionOrigin>(value);

        // On the trailing row this change is applied to Suggested, so a new request starts with
        // the chosen origin and the remaining suggested values.
        return ChangeAsync(at, current => current with
        {
            Origin = origin,

            // An origin without a selector does not keep the one written before.
            Selector = ExtractionRules.HasSelector(origin) ? current.Selector : string.Empty,
        });
    }

    private Task ChooseScopeAsync(int at, string value) => ChangeAsync(
        at,
        current => current with { Scope = Enum.Parse<ExtractionScope>(value) });

    /// <summary>
    /// edited is a copy, so the parent receives a new list reference; that makes OnParametersSet
    /// lay out again and look up a verdict for the new list. For example, with two requests, a
    /// change at position 2 appends change(Suggested), the list grows to three, and the next layout
    /// adds a new trailing row at position 3.
    /// </summary>
    private Task ChangeAsync(int at, Func<ExtractionDraft, ExtractionDraft> change)
    {
        var edited = new List<ExtractionDraft>(Extractions);

        if (at < edited.Count)
        {
            edited[at] = change(edited[at]);
        }
        else
        {
            // The trailing row holds no request: a change there creates one from the suggested values.
            edited.Add(change(Suggested));
        }

        // When no handler is bound the edit goes nowhere, and the table keeps showing the list it
        // already has.
        return ExtractionsChanged.InvokeAsync(edited);
    }

    /// <summary>
    /// The remove button is rendered only on rows that hold a request, so at always falls within
    /// the list here.
    /// </summary>
    private Task RemoveAsync(int at)
    {
        var edited = new List<ExtractionDraft>(Extractions);
        edited.RemoveAt(at);

        return ExtractionsChanged.InvokeAsync(edited);
    }

    /// <summary>
    /// The table gets the cached columns and the current rows with virtualization turned off, and
    /// RowOf builds each row's cells.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "extraction-table");
        builder.AddAttribute(2, "b-u9j0t7ihhq");
        builder.OpenComponent<DataTable<ExtractionLine>>(3);
        builder.AddComponentParameter(4, "Columns", Columns);
        builder.AddComponentParameter(5, "Rows", _lines);
        builder.AddComponentParameter(6, "Virtualized", false);
        builder.AddComponentParameter(7, "Label", Text["RequestExtractions_Label"].Value);
        builder.AddAttribute(8, "Row", (RenderFragment<ExtractionLine>)RowOf);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>The cells of one row: the trailing row shows the suggested values and offers no toggle or removal.</summary>
    private RenderFragment RowOf(ExtractionLine line) => rowBuilder =>
    {
        // Every callback below captures at, so each edit is addressed by the row's position as it
        // was when the rows were laid out.
        var at = line.At;
        var row = line.Row;
        // shown falls back to Suggested, so the trailing row displays the starting values without
        // creating a request.
        var shown = row ?? Suggested;

        rowBuilder.OpenComponent<TableCell>(0);
        rowBuilder.AddComponentParameter(1, "Class", "extraction-cell extraction-toggle");
        rowBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
        {
            // The trailing row has no toggle, because it holds no request to include or exclude.
            if (row is not null)
            {
                cell.OpenComponent<Checkbox>(0);
                cell.AddComponentParameter(1, "Checked", row.Enabled);
                cell.AddComponentParameter(2, "CheckedChanged", EventCallback.Factory.Create<bool>(
                    this,
                    on => ChangeAsync(at, current => current with { Enabled = on })));
                // The hidden label includes the row's variable name, which tells one row's
                // checkbox apart from another's.
                cell.AddComponentParameter(3, "Label", Text["RequestExtractions_Include", row.Variable].Value);
                cell.AddComponentParameter(4, "LabelHidden", true);
                cell.AddComponentParameter(5, "Cell", true);
                cell.CloseComponent();
            }
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(3);
        rowBuilder.AddComponentParameter(4, "Class", "extraction-cell extraction-origin");
        rowBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(cell =>
        {
            if (row is null)
            {
                // The trailing row's dropdown is marked Suggested, and its reference is captured
                // for focusing. Its sequence numbers differ from those of the other branch, so the
                // renderer treats the two dropdowns as different components instead of reusing one
                // when a row changes from trailing to holding a request.
                cell.OpenComponent<Dropdown>(0);
                cell.AddComponentParameter(1, "data-value", shown.Origin);
                cell.AddComponentParameter(2, "Options", Origins);
                cell.AddComponentParameter(3, "Value", shown.Origin.ToString());
                cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(
                    this,
                    value => ChooseOriginAsync(at, value)));
                cell.AddComponentParameter(5, "Label", Text["RequestExtractions_Origin"].Value);
                cell.AddComponentParameter(6, "Cell", true);
                cell.AddComponentParameter(7, "Suggested", true);
                // The reference is captured again on every render of the trailing row, so it
                // follows the dropdown currently shown.
                cell.AddComponentReferenceCapture(8, captured => _newOrigin = (Dropdown)captured);
                cell.CloseComponent();
                return;
            }

            cell.OpenComponent<Dropdown>(9);
            cell.AddComponentParameter(10, "data-value", shown.Origin);
            cell.AddComponentParameter(11, "Options", Origins);
            cell.AddComponentParameter(12, "Value", shown.Origin.ToString());
            cell.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(
                this,
                value => ChooseOriginAsync(at, value)));
            cell.AddComponentParameter(14, "Label", Text["RequestExtractions_Origin"].Value);
            cell.AddComponentParameter(15, "Cell", true);
            cell.CloseComponent();
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(6);
        rowBuilder.AddComponentParameter(7, "Class", "extraction-cell extraction-selector");
        rowBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(cell =>
        {
            // Origins without a selector leave this cell empty, and ChooseOriginAsync clears the
            // stored selector to match.
            if (ExtractionRules.HasSelector(shown.Origin))
            {
                cell.OpenComponent<TextField>(0);
                cell.AddComponentParameter(1, "Value", shown.Selector);
                cell.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(
                    this,
                    typed => ChangeAsync(at, current => current with { Selector = typed })));
                cell.AddComponentParameter(3, "Label", Text["RequestExtractions_Selector"].Value);
                // The placeholder follows the origin: a header name for Header, a body path for
                // every other origin.
                cell.AddComponentParameter(4, "Placeholder", SelectorPlaceholder(shown.Origin));
                cell.AddComponentParameter(5, "Monospace", true);
                cell.AddComponentParameter(6, "Cell", true);
                cell.CloseComponent();
            }
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(9);
        rowBuilder.AddComponentParameter(10, "Class", "extraction-cell extraction-expression");
        rowBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<TextField>(0);
            cell.AddComponentParameter(1, "Value", shown.Expression);
            cell.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(
                this,
                typed => ChangeAsync(at, current => current with { Expression = typed })));
            cell.AddComponentParameter(3, "Label", Text["RequestExtractions_Expression"].Value);
            // Placeholders appear only on the trailing row, where they show what a new request
            // needs.
            cell.AddComponentParameter(4, "Placeholder", row is null ? Text["RequestExtractions_Expression_Placeholder"].Value : null);
            cell.AddComponentParameter(5, "Monospace", true);
            cell.AddComponentParameter(6, "Cell", true);
            cell.CloseComponent();
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(12);
        rowBuilder.AddComponentParameter(13, "Class", "extraction-cell extraction-variable");
        rowBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<TextField>(0);
            cell.AddComponentParameter(1, "Value", shown.Variable);
            cell.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(
                this,
                typed => ChangeAsync(at, current => current with { Variable = typed })));
            cell.AddComponentParameter(3, "Label", Text["RequestExtractions_Variable"].Value);
            cell.AddComponentParameter(4, "Placeholder", row is null ? Text["RequestExtractions_Variable_Placeholder"].Value : null);
            // Only rows that hold a request can show a refused name; the trailing row's suggested
            // name is never given an error.
            cell.AddComponentParameter(5, "Error", row is null ? null : VariableError(at));
            cell.AddComponentParameter(6, "Monospace", true);
            cell.AddComponentParameter(7, "Cell", true);
            cell.CloseComponent();
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(15);
        rowBuilder.AddComponentParameter(16, "Class", "extraction-cell extraction-scope");
        rowBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<Dropdown>(0);
            cell.AddComponentParameter(1, "data-value", shown.Scope);
            cell.AddComponentParameter(2, "Options", Scopes);
            cell.AddComponentParameter(3, "Value", shown.Scope.ToString());
            cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(
                this,
                value => ChooseScopeAsync(at, value)));
            cell.AddComponentParameter(5, "Label", Text["RequestExtractions_Scope"].Value);
            cell.AddComponentParameter(6, "Cell", true);
            // The scope dropdown is marked Suggested only on the trailing row, like the origin
            // dropdown there.
            cell.AddComponentParameter(7, "Suggested", row is null);
            cell.CloseComponent();
        }));
        rowBuilder.CloseComponent();

        rowBuilder.OpenComponent<TableCell>(18);
        rowBuilder.AddComponentParameter(19, "Class", "extraction-cell extraction-remove");
        rowBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(cell =>
        {
            // The trailing row offers no removal, because there is no request at its position.
            if (row is not null)
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "extraction-remove-button");
                cell.AddAttribute(2, "b-u9j0t7ihhq");
                cell.OpenComponent<ToolbarButton>(3);
                cell.AddComponentParameter(4, "Icon", "general/remove");
                cell.AddComponentParameter(5, "Label", Text["RequestExtractions_Remove"].Value);
                // Removal uses the position captured when the row was laid out, and the parent's
                // new list then causes a fresh layout.
                cell.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () => RemoveAsync(at)));
                cell.CloseComponent();
                cell.CloseElement();
            }
        }));
        rowBuilder.CloseComponent();
    };

    /// <summary>One table row: its position among the requests, and its request — none on the trailing one.</summary>
    internal sealed record ExtractionLine(int At, ExtractionDraft? Row);
}
