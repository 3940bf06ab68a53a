/*
 * Edits one scope's settings draft in four tabbed sections: variables, headers, auth and scripts.
 * Each new Settings instance triggers a validity query through a SpacedAsk. The result is stored
 * in _validity, which marks failing tabs and guides FocusFirstInvalid. Variables and headers are
 * shown as key-value rows built from the draft and cached by list reference. When a table writes
 * rows, the change handlers convert them back, remember both lists and raise SettingsChanged with
 * a copied draft. When the parent passes that same list back, the table gets its own rows again
 * instead of rebuilt ones.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Edits the variables, the headers, the auth and the scripts of one scope.
/// </summary>
public sealed partial class ScopeSettingsEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// The section showing the variables.
    /// </summary>
    public const string VariablesSection = "variables";

    /// <summary>
    /// The section showing the headers.
    /// </summary>
    public const string HeadersSection = "headers";

    /// <summary>
    /// The section showing the auth.
    /// </summary>
    public const string AuthSection = "auth";

    /// <summary>
    /// The section showing the scripts.
    /// </summary>
    public const string ScriptsSection = "scripts";

    /// <summary>
    /// A fresh GUID per instance gives several editors on one page distinct tab ids; PanelId
    /// appends "-panel" to it.
    /// </summary>
    readonly string _tabsId = $"scope-settings-{Guid.NewGuid():N}";
    string _section = VariablesSection;
    /// <summary>
    /// Starts as Valid, so no tab is marked invalid before the first query result arrives.
    /// </summary>
    ScopeSettingsValidity _validity = ScopeSettingsValidity.Valid;
    KeyValueTable? _variables;
    KeyValueTable? _headers;
    /// <summary>
    /// Set by FocusFirstInvalid and cleared in OnAfterRenderAsync once the focus is handled or has
    /// nothing to focus.
    /// </summary>
    bool _focusInvalid;
    HeaderSuggestions? _suggested;
    /// <summary>
    /// The last SectionAsked instance acted on. It is compared by reference, so a parent re-passing
    /// the same ask does not undo a later change of _section.
    /// </summary>
    ScopeSectionAsk? _asked;
    SpacedAsk<ScopeSettingsValidity>? _validating;
    /// <summary>
    /// The Settings instance last sent for validation, so parameter updates that keep the same
    /// draft skip the query.
    /// </summary>
    ScopeSettingsDraft? _validated;
    IReadOnlyList<KeyValueRow> _variableRows = [];
    IReadOnlyList<KeyValueRow> _headerRows = [];
    IReadOnlyList<HeaderTabItem>? _sections;
    (ScopeSettingsValidity Validity, int Scripts, string Section)? _sectionsOf;
    /// <summary>
    /// Cache keys and the last lists written by the tables. The properties below compare them by
    /// reference, not by content.
    /// </summary>
    IReadOnlyList<VariableDraft>? _variableRowsOf;
    IReadOnlyList<VariableDraft>? _toldVariables;
    IReadOnlyList<KeyValueRow>? _toldVariableRows;
    IReadOnlyList<RequestRow>? _headerRowsOf;
    IReadOnlyList<RequestRow>? _toldHeaders;
    IReadOnlyList<KeyValueRow>? _toldHeaderRows;
    /// <summary>
    /// Created once in OnInitialized, so every render passes the same delegate instances to the
    /// tables.
    /// </summary>
    Func<IReadOnlyList<KeyValueRow>, CancellationToken, Task<IReadOnlyList<KeyValueCheck>>>? _checkVariables;
    Func<IReadOnlyList<KeyValueRow>, CancellationToken, Task<IReadOnlyList<KeyValueCheck>>>? _checkHeaders;
    Func<KeyValueColumn, KeyValueRow, string, CancellationToken, Task<IReadOnlyList<KeyValueSuggestion>>>? _suggest;

    /// <summary>
    /// The scope's settings.
    /// </summary>
    [Parameter, EditorRequired]
    public required ScopeSettingsDraft Settings { get; set; }

    /// <summary>
    /// Raised when the scope's settings change.
    /// </summary>
    [Parameter]
    public EventCallback<ScopeSettingsDraft> SettingsChanged { get; set; }

    /// <summary>
    /// The rules a text value must obey.
    /// </summary>
    [Parameter]
    public TextMarks Marks { get; set; }

    /// <summary>
    /// <c>true</c> when the auth may inherit from an outer scope.
    /// </summary>
    [Parameter]
    public bool Inheritable { get; set; }

    /// <summary>
    /// The OAuth helpers, or <c>null</c> when the request has no project.
    /// </summary>
    [Parameter]
    public OAuthAssists? OAuth { get; set; }

    /// <summary>
    /// The section the helper has just asked to show, or <c>null</c>.
    /// </summary>
    [Parameter]
    public ScopeSectionAsk? SectionAsked { get; set; }

    [Inject] IStringLocalizer<ScopeSettingsEditor> Text { get; set; } = null!;
    [Inject] IStringLocalizer<RequestEditor> RequestText { get; set; } = null!;
    [Inject] IStringLocalizer<HeaderSuggestions> SuggestionsText { get; set; } = null!;
    [Inject] IDispatcher Dispatcher { get; set; } = null!;
    [Inject] TimeProvider Clock { get; set; } = null!;

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        _checkVariables = CheckVariablesAsync;
        _checkHeaders = CheckHeaders;
        _suggest = Suggested.For;
        // The result callback stores the reported validity and re-renders; the third argument
        // routes calls through InvokeAsync onto the renderer's context.
        _validating = new SpacedAsk<ScopeSettingsValidity>(
            Clock,
            TimeSpan.Zero,
            call => InvokeAsync(call),
            validity =>
            {
                _validity = validity;
                StateHasChanged();
                return Task.CompletedTask;
            });
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        ScopeSectionAsk? asked = SectionAsked;
        // Only a new ask object moves the section. Two asks for the same section still count as
        // two if they are distinct instances.
        if (asked is not null && !ReferenceEquals(asked, _asked))
        {
            _asked = asked;
            _section = asked.Section;
        }

        if (ReferenceEquals(Settings, _validated))
        {
            return;
        }

        ScopeSettingsDraft settings = _validated = Settings;
        // Not awaited; the validity arrives later through the callback set up in OnInitialized.
        // Blazor runs OnInitialized before OnParametersSet, so _validating is set here.
        _validating!.NowAsync(cancellationToken
            => Dispatcher.QueryAsync(new GetScopeSettingsValidity(settings), cancellationToken));
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The auth section has no key-value table, so a focus request for it is simply dropped.
        if (_focusInvalid && _section == AuthSection)
        {
            _focusInvalid = false;
        }

        if (_focusInvalid)
        {
            // Any section other than headers, including scripts, uses the variables table.
            KeyValueTable? table = _section == HeadersSection ? _headers : _variables;
            // While the table reference is still unset, the flag stays true and a later render
            // retries. The flag is cleared before the await, so a re-render meanwhile does not
            // focus twice.
            if (table is not null)
            {
                _focusInvalid = false;
                await table.FocusFirstInvalidAsync();
            }
        }
    }

    /// <summary>
    /// Selects the first failing section, and gives it the focus once it rendered.
    /// </summary>
    public void FocusFirstInvalid(ScopeSettingsValidity validity)
    {
        ArgumentNullException.ThrowIfNull(validity);

        // Checks variables, then headers, then auth. For example, valid variables with invalid
        // headers select headers. If all three pass, it falls back to variables.
        _section = !validity.Variables
            ? VariablesSection
            : !validity.Headers
                ? HeadersSection
                : !validity.Auth
                    ? AuthSection
                    : VariablesSection;
        _focusInvalid = true;
        StateHasChanged();
    }

    /// <summary>
    /// Puts the tables' unconfirmed rows into the settings.
    /// </summary>
    public async Task CommitAsync()
    {
        // Variables commit before headers, one after the other; a table not yet rendered is
        // skipped.
        if (_variables is not null)
        {
            await _variables.CommitAsync();
        }

        if (_headers is not null)
        {
            await _headers.CommitAsync();
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // The null check covers disposal before OnInitialized created the asker.
        _validating?.Dispose();
    }

    string? HeaderNameError(string name)
        => new HeaderNameWording(RequestText).ErrorOf(name);

    /// <summary>
    /// A hint appears only for names RequestTables reports as computed; other headers get null.
    /// </summary>
    string? HeaderHint(string name)
        => RequestTables.IsComputedHeader(name)
            ? RequestText["RequestEditor_Header_Computed"].Value
            : null;

    /// <summary>
    /// Created on first use and reused afterwards.
    /// </summary>
    HeaderSuggestions Suggested => _suggested ??= new(SuggestionsText);

    /// <summary>
    /// Any unknown section falls back to the variables label, matching the variables fallback
    /// elsewhere.
    /// </summary>
    string SectionLabel => _section switch
    {
        HeadersSection => Text["ScopeSettingsEditor_Headers"],
        AuthSection => Text["ScopeSettingsEditor_Auth"],
        ScriptsSection => Text["ScopeSettingsEditor_Scripts"],
        _ => Text["ScopeSettingsEditor_Variables"]
    };

    string PanelId => $"{_tabsId}-panel";

    IReadOnlyList<HeaderTabItem> Sections
    {
        get
        {
            (ScopeSettingsValidity, int, string) state = (_validity, ScriptsWritten, _section);
            if (_sections is not null && _sectionsOf == state)
            {
                return _sections;
            }

            _sectionsOf = state;
            return _sections =
            [
                new()
                {
                    // Only the selected tab gets Controls set to the shared panel id; the others
                    // get null.
                    Key = VariablesSection,
                    Label = Text["ScopeSettingsEditor_Variables"],
                    Controls = _section == VariablesSection ? PanelId : null,
                    Invalid = !_validity.Variables
                },
                new()
                {
                    Key = HeadersSection,
                    Label = Text["ScopeSettingsEditor_Headers"],
                    Controls = _section == HeadersSection ? PanelId : null,
                    Invalid = !_validity.Headers
                },
                new()
                {
                    Key = AuthSection,
                    Label = Text["ScopeSettingsEditor_Auth"],
                    Controls = _section == AuthSection ? PanelId : null,
                    Invalid = !_validity.Auth
                },
                new()
                {
                    Key = ScriptsSection,
                    Label = ScriptsWritten == 0
                        ? Text["ScopeSettingsEditor_Scripts"].Value
                        : RequestText["RequestEditor_Section_Counted",
                                Text["ScopeSettingsEditor_Scripts"].Value, ScriptsWritten].Value,
                    Controls = _section == ScriptsSection ? PanelId : null,
                    Attributes = new Dictionary<string, object> { ["data-count"] = ScriptsWritten }
                }
            ];
        }
    }

    /// <summary>
    /// Ranges from 0 to 2; a script holding only whitespace does not count.
    /// </summary>
    int ScriptsWritten
        => (!string.IsNullOrWhiteSpace(Settings.PreRequestScript) ? 1 : 0)
           + (!string.IsNullOrWhiteSpace(Settings.TestScript) ? 1 : 0);

    IReadOnlyList<KeyValueRow> VariableRows
    {
        get
        {
            // Rebuilt only when the draft holds a different list. If that list is the one
            // ChangeAsync last produced, the table's own rows are handed back instead of being
            // rebuilt by ToTable.
            if (!ReferenceEquals(Settings.Variables, _variableRowsOf))
            {
                _variableRowsOf = Settings.Variables;
                _variableRows = ReferenceEquals(Settings.Variables, _toldVariables) && _toldVariableRows is not null
                    ? _toldVariableRows
                    : ScopeVariableRows.ToTable(Settings.Variables);
            }

            return _variableRows;
        }
    }

    IReadOnlyList<KeyValueRow> HeaderRows
    {
        get
        {
            // Same reuse rule as VariableRows, keyed on the list ChangeHeadersAsync last produced.
            if (!ReferenceEquals(Settings.Headers, _headerRowsOf))
            {
                _headerRowsOf = Settings.Headers;
                _headerRows = ReferenceEquals(Settings.Headers, _toldHeaders) && _toldHeaderRows is not null
                    ? _toldHeaderRows
                    : RequestRows.ToTable(Settings.Headers);
            }

            return _headerRows;
        }
    }

    async Task<IReadOnlyList<KeyValueCheck>> CheckVariablesAsync(
        IReadOnlyList<KeyValueRow> rows,
        CancellationToken cancellationToken)
    {
        // Only the names go to the query. ChecksOf then pairs the returned refusals with the rows
        // to build the checks.
        IReadOnlyList<ScopeVariableRefusal?> refusals = await Dispatcher.QueryAsync(
            new CheckScopeVariables(ScopeVariableRows.NamesOf(rows)), cancellationToken);

        return ScopeVariableRows.ChecksOf(rows, refusals, Text);
    }

    Task<IReadOnlyList<KeyValueCheck>> CheckHeaders(
        IReadOnlyList<KeyValueRow> rows,
        CancellationToken cancellationToken)
    {
        // Header checks need no query: one check per row, in row order, wrapped in a completed
        // task to fit the delegate's signature.
        IReadOnlyList<KeyValueCheck> checks =
        [
            .. rows.Select(row => new KeyValueCheck
            {
                NameError = HeaderNameError(row.Name),
                Hint = HeaderHint(row.Name)
            })
        ];

        return Task.FromResult(checks);
    }

    /// <summary>
    /// Remembers the rows the table wrote, so their own request rows come back untouched.
    /// </summary>
    Task ChangeHeadersAsync(IReadOnlyList<KeyValueRow> rows)
    {
        IReadOnlyList<RequestRow> headers = RequestRows.ToRequest(rows);
        // Stored before raising the event, so when the parent passes this list back, HeaderRows
        // finds it by reference.
        _toldHeaders = headers;
        _toldHeaderRows = rows;
        return SettingsChanged.InvokeAsync(Settings with { Headers = headers });
    }

    /// <summary>
    /// Remembers the rows the table wrote, so their own variables come back untouched.
    /// </summary>
    Task ChangeAsync(IReadOnlyList<KeyValueRow> rows)
    {
        IReadOnlyList<VariableDraft> variables = ScopeVariableRows.ToSettings(rows);
        // Stored before raising the event, so when the parent passes this list back, VariableRows
        // returns these exact rows.
        _toldVariables = variables;
        _toldVariableRows = rows;
        return SettingsChanged.InvokeAsync(Settings with { Variables = variables });
    }
}
