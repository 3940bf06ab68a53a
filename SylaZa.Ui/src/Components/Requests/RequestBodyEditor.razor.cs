using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Globalization;
using AppRequests = SylaZa.Application.Requests;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Edits a request's body, in whichever of its kinds it is sent as.
/// </summary>
public sealed partial class RequestBodyEditor : ComponentBase, IDisposable
{
    /// <summary>How long after a keystroke the typed draft is told upward, and its json read.</summary>
    public static readonly TimeSpan TypedAfter = CodeEditorPane.AssistedAfter;

    /// <summary>One kilobyte, in the bytes a file is reported as.</summary>
    private const double Kilo = 1024d;

    /// <summary>The shortest either side of the query's splitter may be.</summary>
    private const int TheLeastHeight = 72;

    /// <summary>The body's height, until it has been measured.</summary>
    private const int TheUnmeasured = 400;

    /// <summary>The CSS variable the query's height is carried by.</summary>
    private const string QueryVariable = "--request-body-query-height";

    private readonly string _ownId
        = string.Create(CultureInfo.InvariantCulture, $"request-body-{Guid.NewGuid():N}");

    /// <summary>The draft last mirrored in from the outside.</summary>
    private BodyDraft? _given;

    /// <summary>
    /// The draft held back, while it is being typed. The <c>Body</c> a parent hands back is as
    /// many keystrokes behind as its own rendering takes; showing that instead would scroll away
    /// whatever is being typed.
    /// </summary>
    private BodyDraft? _held;

    /// <summary>What the editor is shown. Starts out as the parent's own draft.</summary>
    private BodyDraft Shown => _typed ?? _held ?? Body;

    /// <summary>
    /// The body this is showing, and the box that shows it.
    ///
    /// <para>A draft, and not its json on its own, because a graphql body carries a second piece
    /// beside its query.</para>
    /// </summary>
    [Parameter, EditorRequired]
    public required BodyDraft Body { get; set; }

    /// <summary>Called with a new draft, when it changes.</summary>
    [Parameter]
    public EventCallback<BodyDraft> BodyChanged { get; set; }

    /// <summary>
    /// The schema the json body is held against. Offered back through <c>SchemaChanged</c> when its
    /// dialog saves.
    /// </summary>
    [Parameter]
    public string? Schema { get; set; }

    /// <summary>Called with the schema, when its dialog saves.</summary>
    [Parameter]
    public EventCallback<string> SchemaChanged { get; set; }

    /// <summary>
    /// Checks the json body against the schema, or offers nothing to check against.
    /// </summary>
    [Parameter]
    public Func<string, string, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>? Validate {
        get;
        set;
    }

    /// <summary>
    /// Completes inside the json body against the schema, or offers nothing to complete with.
    /// </summary>
    [Parameter]
    public Func<string, JsonPosition, string, CancellationToken, Task<BodySuggestions?>>? Suggest { get; set; }

    /// <summary>
    /// The graphql assists: fetching a schema from the server it is for, and reaching the calls
    /// a graphql body's editors are asked to make. Given for a draft of a graphql request, only.
    /// </summary>
    [Parameter]
    public GraphQlAssists? GraphQl { get; set; }

    /// <summary>
    /// The marks painted in the boxes here, such as the braces around a <c>{{variable}}</c>.
    /// </summary>
    [Parameter]
    public TextMarks? Marks { get; set; }

    /// <summary>The draft last told to the parent.</summary>
    internal BodyDraft? Told { get; private set; }

    /// <summary>The typed draft last told to the parent.</summary>
    internal BodyDraft? TypedTold { get; private set; }

    /// <summary>
    /// Tells the parent what was typed, <see cref="TypedAfter"/> after the keystroke.
    /// </summary>
    private SpacedAsk<BodyDraft> _telling = null!;

    /// <summary>
    /// Reads a body's json, for the mark under its editor: after the keystroke, and not on it.
    /// </summary>
    private SpacedAsk<JsonBodyReading> _jsonReading = null!;

    /// <summary>
    /// The json last asked about, and the last answer about it. A reading lives for as long as that
    /// json is what a draft says.
    /// </summary>
    private string? _jsonAsked;
    private JsonBodyReading? _reading;

    private int _area = TheUnmeasured;

    /// <summary>The table shown for a form or multipart body, to commit its pending edits.</summary>
    private KeyValueTable? _pairs;

    /// <summary>The editor box shown, for its find.</summary>
    private CodeEditorPane? _editor;

    /// <summary>The file path last sized, to know when it changed.</summary>
    private string? _sizeOf;
    private string? _size;
    private long? _bytes;

    /// <summary>A new size for the file the draft points at.</summary>
    private SpacedAsk<MachineFileReading<MachineFileInfo>> _sizing = null!;

    /// <summary>The graphql query's height, once someone has dragged its splitter.</summary>
    private int? _query;

    /// <summary>The workspace the splitter works within, last measured.</summary>
    private SplitterLimits? _queryLimits;
    private bool _editingSchema;

    /// <summary>
    /// Whether the next render can be skipped: what caused it is already on screen.
    /// </summary>
    private bool _quiet;

    /// <summary>The body types offered, worded once.</summary>
    private IReadOnlyList<SegmentedOption>? _types;
    private IReadOnlyList<RequestRow>? _formOf;
    private IReadOnlyList<KeyValueRow> _formRows = [];
    private IReadOnlyList<MultipartRow>? _multipartOf;
    private IReadOnlyList<KeyValueRow> _multipartRows = [];

    [Inject] private IStringLocalizer<RequestBodyEditor> Text { get; set; } = null!;
    [Inject] private IStringLocalizer<SchemaWording> SchemaText { get; set; } = null!;
    [Inject] private IStringLocalizer<GraphQlWording> GraphQlText { get; set; } = null!;
    [Inject] private TimeProvider Time { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>What is already known about the body being typed, and whose answer is kept.</summary>
    [Inject] private EditorReadings Readings { get; set; } = null!;
    [CascadingParameter] private DesktopHostKind Host { get; set; }

    /// <summary>The keyboard words, for the body editor's own: find, and format.</summary>
    [Inject] private Keyboard Keys { get; set; } = null!;

    /// <summary>
    /// The graphql query's schema, once read.
    /// </summary>
    private GraphQlSchemaSummary? _schema;

    /// <summary>The request <see cref="_schema"/> was read for.</summary>
    private Guid? _schemaOf;

    private bool _fetching;
    private IntrospectionRefusal? _refusal;

    /// <summary>Checks what the typed graphql query's body is held against, when a schema is known.</summary>
    private readonly TextChecks<GraphQlProblem> _queryChecks = new();

    /// <summary>The problems of <see cref="_queryChecks"/> that <see cref="_queryProblems"/> was worded from.</summary>
    private IReadOnlyList<GraphQlProblem>? _queryWordedFrom;
    private IReadOnlyList<CodeProblem>? _queryProblems;

    /// <summary>Checks what the typed body is held against, when a schema is known.</summary>
    private readonly TextChecks<BodyDiagnostic> _checks = new();

    /// <summary>The problems of <see cref="_checks"/> that <see cref="_problems"/> was worded from.</summary>
    private IReadOnlyList<BodyDiagnostic>? _wordedFrom;
    private IReadOnlyList<CodeProblem>? _problems;

    private readonly CancellationTokenSource _alive = new();

    /// <summary>
    /// The height the query above the variables is shown at: as dragged, or half the body's
    /// height, kept within <see cref="QueryLimits"/>.
    /// </summary>
    private int QueryShown => QueryLimits.Clamp(_query ?? _area / 2);

    /// <summary>
    /// How much of the body's height its query may take: at least <see cref="TheLeastHeight"/>,
    /// and no more than leaves the variables that much. Held until the body is measured again.
    /// </summary>
    private SplitterLimits QueryLimits
        => _queryLimits ??= new SplitterLimits
        {
            Minimum = TheLeastHeight,
            Maximum = _area - TheLeastHeight,
            Default = _area / 2,
        };

    /// <summary>The CSS the queries split is carried by, when someone has dragged.</summary>
    private string? QueryStyle
        => _query is null
            ? null
            : string.Create(CultureInfo.InvariantCulture, $"{QueryVariable}: {QueryShown}px");

    /// <summary>
    /// The draft being typed, until it has been told to the parent.
    /// </summary>
    private BodyDraft? _typed;

    private IReadOnlyList<SegmentedOption> Types
        => _types ??=
        [
            new SegmentedOption { Value = "None", Label = Text["RequestBody_None"] },
            new SegmentedOption { Value = "Json", Label = Text["RequestBody_Json"] },
            new SegmentedOption { Value = "Text", Label = Text["RequestBody_Text"] },
            new SegmentedOption { Value = "Form", Label = Text["RequestBody_FormType"] },
            new SegmentedOption { Value = "Multipart", Label = Text["RequestBody_MultipartType"] },
            new SegmentedOption { Value = "Binary", Label = Text["RequestBody_BinaryType"] },
            new SegmentedOption { Value = "GraphQl", Label = Text["RequestBody_GraphQlType"] },
            new SegmentedOption { Value = "Xml", Label = Text["RequestBody_XmlType"] },
        ];

    private static IReadOnlyList<DropdownOption> MediaTypes => RequestRows.BinaryContentTypes;

    private string PathId => _ownId + "-path";

    private string ContentTypeId => _ownId + "-content-type";

    private string QueryId => _ownId + "-query";

    private IReadOnlyList<KeyValueRow> FormRows
    {
        get
        {
            if (!ReferenceEquals(Shown.Form, _formOf))
            {
                _formOf = Shown.Form;
                _formRows = RequestRows.ToTable(Shown.Form);
            }

            return _formRows;
        }
    }

    private IReadOnlyList<KeyValueRow> MultipartTableRows
    {
        get
        {
            if (!ReferenceEquals(Shown.Multipart, _multipartOf))
            {
                _multipartOf = Shown.Multipart;
                _multipartRows = MultipartRows.ToTable(Shown.Multipart);
            }

            return _multipartRows;
        }
    }

    public void Dispose()
    {
        // A keystroke still waiting for its pause is told at once on the way out, so closing the
        // editor never loses typing; the call is not awaited because Dispose cannot wait.
        if (_typed is { } typed)
        {
            _typed = null;
            Told = typed;
            TypedTold = typed;
            _ = BodyChanged.InvokeAsync(typed);
        }

        _telling?.Dispose();
        _jsonReading?.Dispose();
        _sizing?.Dispose();
        _checks.Dispose();
        _queryChecks.Dispose();
        // Cancelling before disposing lets schema loads, fetches and completions already in flight
        // end through their OperationCanceledException filters instead of answering a gone
        // component.
        _alive.Cancel();
        _alive.Dispose();
    }

    protected override void OnInitialized()
    {
        _telling = new SpacedAsk<BodyDraft>(Time, TypedAfter, InvokeAsync, TellTypedAsync, null);
        _jsonReading = new SpacedAsk<JsonBodyReading>(Time, TypedAfter, InvokeAsync, TakeTheReading, null);
        _sizing = new SpacedAsk<MachineFileReading<MachineFileInfo>>(Time, TimeSpan.Zero, InvokeAsync, TakeTheSize, null);
    }

    protected override void OnParametersSet()
    {
        // Body is compared by reference, not by value: a parent that hands back the same draft
        // object again changes nothing here, and a new object, even an equal one, is taken as a
        // new draft.
        if (!ReferenceEquals(Body, _given))
        {
            _given = Body;
            // A draft that is not the one last told upward came from elsewhere, so any typed draft
            // still waiting to be told is dropped and its pending tell stopped; the outside draft
            // wins over the keystrokes.
            if (!ReferenceEquals(Body, Told))
            {
                _telling.Stop();
                _typed = null;
            }

            // Even the parent's echo of what was told is held, so Shown stays on it rather than on
            // a later Body that may lag behind.
            _held = Body;
        }

        Took(typed: false);
    }

    protected override Task OnParametersSetAsync() => ReadTheSchemaAsync();

    protected override bool ShouldRender()
    {
        if (_quiet)
        {
            _quiet = false;
            return false;
        }

        return true;
    }

    /// <summary>Brings what is read, checked and sized about the shown draft up to date.</summary>
    private void Took(bool typed)
    {
        ReadTheJson(typed);
        CheckTheQuery();
        ValidateTheJson();
        SizeTheFile();
    }

    /// <summary>Takes a keystroke: shown at once, told to the parent after <see cref="TypedAfter"/>.</summary>
    private void Type(Func<BodyDraft, BodyDraft> change)
    {
        // The change is applied to Shown, not Body, so successive keystrokes build on each other
        // before any of them has reached the parent.
        var typed = _typed = change(Shown);
        // The keystroke is already on screen in the editor itself; rendering again would only
        // redraw the same text, so the next render is skipped.
        _quiet = true;
        // The same draft is asked each time, and only the last one asked within TypedAfter is
        // told; earlier ones are dropped by the spacing.
        _telling.Ask(_ => Task.FromResult(typed));
        Took(typed: true);
    }

    private Task TellTypedAsync(BodyDraft typed)
    {
        // An older typed draft arriving after a newer keystroke, or after an outside draft cleared
        // _typed, is not told: only the draft still being typed is.
        if (!ReferenceEquals(_typed, typed))
            return Task.CompletedTask;
        _typed = null;
        _held = typed;
        Told = typed;
        TypedTold = typed;
        return BodyChanged.InvokeAsync(typed);
    }

    /// <summary>Tells the parent about a change at once, after whatever was still being typed.</summary>
    private async Task ChangeAsync(Func<BodyDraft, BodyDraft> change)
    {
        // Whatever was being typed is told first, so this change is made on top of it and the
        // parent sees both in order.
        await FlushAsync();
        var changed = change(Shown);
        _held = changed;
        Told = changed;
        await BodyChanged.InvokeAsync(changed);
        Took(typed: false);
    }

    private Task FlushAsync() => _telling?.FlushAsync() ?? Task.CompletedTask;

    private void ReadTheJson(bool typed)
    {
        if (Shown.Type != BodyType.Json)
            return;
        var json = Shown.Json;
        // Compared by reference: the same string object asked again reuses the reading; an equal
        // but new string is read again, possibly from the kept readings.
        if (ReferenceEquals(json, _jsonAsked))
            return;
        _jsonAsked = json;

        // A reading already kept for this json is taken as it is.
        if (Readings.JsonOf(json) is { } held)
        {
            _jsonReading.Stop();
            _reading = held;
            return;
        }

        // Otherwise it is asked for, and kept: after the pause while typing, and at once for a
        // draft that came in.
        async Task<JsonBodyReading?> Ask(CancellationToken cancellationToken)
        {
            var reading = await Dispatcher.QueryAsync<JsonBodyReading>(new AppRequests.ReadJsonBody(json), cancellationToken);
            Readings.KeepJson(json, reading);
            return reading;
        }

        // While typing the read waits for the pause so each keystroke does not parse the whole
        // body; a draft that came in is read at once so its error mark shows without delay.
        if (typed)
            _jsonReading.Ask(Ask);
        else
            _jsonReading.NowAsync(Ask);
    }

    /// <summary>
    /// Takes what a reading said about the json.
    /// </summary>
    private Task TakeTheReading(JsonBodyReading reading)
    {
        _reading = reading;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps <see cref="_size"/> as it says for <see cref="Shown"/>'s file. Reread only when the
    /// path changes.
    /// </summary>
    private void SizeTheFile()
    {
        var path = Shown.Type == BodyType.Binary && !string.IsNullOrWhiteSpace(Shown.BinaryPath)
            ? Shown.BinaryPath
            : null;
        // The size is reread only when the path changes, not when the file on disk does; a body
        // that is not binary, or has a blank path, counts as null and clears the size.
        if (path == _sizeOf)
            return;
        _sizeOf = path;
        _size = null;
        _bytes = null;
        if (path is null)
        {
            _sizing.Stop();
            return;
        }

        // Zero spacing: a new path is sized at once, and a later path asked before the first
        // answers replaces it.
        _sizing.NowAsync(async cancellationToken
            => await Dispatcher.QueryAsync(new GetMachineFileInfo(path), cancellationToken));
    }

    private Task TakeTheSize(MachineFileReading<MachineFileInfo>? reading)
    {
        // A reading with no content leaves the size blank, as cleared when the path changed.
        if (reading?.Content is { } info)
        {
            _size = SizeOf(info.Length);
            _bytes = info.Length;
            StateHasChanged();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Where the json is malformed, as its last reading found; null for a body that is not json,
    /// or whose json parses.
    /// </summary>
    private JsonPosition? JsonError
        => Shown.Type is not BodyType.Json ? null : _reading?.Error;

    /// <summary>Whether the typed body is being held against the current schema.</summary>
    private bool HasSchema
        => Shown.Type is BodyType.Json && !string.IsNullOrWhiteSpace(Schema);

    /// <summary>
    /// Whether the schema itself is the problem, and everything about the typed json is set
    /// aside: a schema that is not one holds nothing about the json.
    /// </summary>
    private bool SchemaInvalid
        => HasSchema && _checks.Found is { } found && SchemaWording.AnyInSchema(found);

    /// <summary>
    /// What the check found, as the editor marks it; null about the typed body while it cannot be
    /// held against the schema. Reworded when the check is.
    /// </summary>
    private IReadOnlyList<CodeProblem>? SchemaProblems
    {
        get
        {
            var found = HasSchema && Validate is not null ? _checks.Found : null;
            // Reference comparison keeps one wording per check result, so repeated renders do not
            // reword the same problems.
            if (found != _wordedFrom)
            {
                _wordedFrom = found;
                // When the schema itself is invalid nothing is marked in the body, since problems
                // against a broken schema say nothing about the json.
                _problems = found is null || SchemaInvalid
                    ? null
                    : new SchemaWording(SchemaText).ProblemsOf(found);
            }

            return _problems;
        }
    }

    /// <summary>Whether the json body is held against a schema that is itself valid.</summary>
    private bool Inspected => HasSchema && !SchemaInvalid;

    /// <summary>
    /// What completes inside the graphql query box, against the stored schema, when the assists
    /// are there at all.
    /// </summary>
    private Func<CodeLocation, Task<CodeCompletion?>>? QueryCompleting
        => GraphQl is null ? null : QueryCompletedAsync;

    /// <summary>What completes inside the variables box: keys of the graphql query's own arguments.</summary>
    private Func<CodeLocation, Task<CodeCompletion?>>? VariablesCompleting
        => GraphQl is null ? null : VariablesCompletedAsync;

    /// <summary>The schema tile's own phrasing.</summary>
    private string SchemaHint
        => SchemaSaying.In(Text);

    /// <summary>
    /// The stored schema: when it was fetched, and how many types it has. Worded as no schema
    /// while none is read.
    /// </summary>
    private Said SchemaSaying
    {
        get
        {
            if (_schema is not { } loaded)
                return new Said("RequestBody_NoSchema");
            // FetchedAt is converted to the local zone of the injected TimeProvider, so the
            // wording follows that provider rather than the machine clock.
            var fetched = TimeZoneInfo.ConvertTime(loaded.FetchedAt, Time.LocalTimeZone).DateTime;
            // Any count but one, zero included, takes the plural wording.
            return loaded.TypeCount != 1
                ? new Said("RequestBody_SchemaOf", fetched, loaded.TypeCount)
                : new Said("RequestBody_SchemaOfOne", fetched);
        }
    }

    /// <summary>
    /// What the check found of <see cref="Shown"/>'s query, as the editor marks it; null while it
    /// cannot be held against the schema. Reworded when the check is (see <see cref="SchemaProblems"/>).
    /// </summary>
    private IReadOnlyList<CodeProblem>? QueryProblems
    {
        get
        {
            var found = Shown.Type is BodyType.GraphQl && GraphQl is not null && _schema is not null
                ? _queryChecks.Found
                : null;
            if (found != _queryWordedFrom)
            {
                _queryWordedFrom = found;
                _queryProblems = found is null ? null : new GraphQlWording(GraphQlText).ProblemsOf(found);
            }

            return _queryProblems;
        }
    }

    /// <summary>
    /// Reads the stored schema, when there is one, so checking can begin; and forgets a read for a
    /// previous selection, which must not be answered for this one.
    /// </summary>
    private async Task ReadTheSchemaAsync()
    {
        // The schema is reread only when the request the assists are for changes; a new GraphQl
        // object for the same request keeps what was read.
        if (GraphQl?.Request == _schemaOf)
            return;
        _schemaOf = GraphQl?.Request;
        _schema = null;
        _refusal = null;
        _fetching = false;
        _queryChecks.Forget();
        if (GraphQl is not { } assists)
            return;
        try
        {
            var loaded = await assists.Load(_alive.Token);
            // A load that finishes after the selection moved on is thrown away, so one request's
            // schema never checks another's query.
            if (_schemaOf == assists.Request)
            {
                _schema = loaded;
                CheckTheQuery();
            }
        }
        catch (OperationCanceledException) when (_alive.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// Asks for the query's problems, against the schema as it is right now: which has to be
    /// re-asked whenever either changes.
    /// </summary>
    private void CheckTheQuery()
    {
        if (Shown.Type is not BodyType.GraphQl || GraphQl is not { } assists || _schema is not
            {
            } stored)
        {
            _queryChecks.Forget();
            return;
        }

        // The check's key joins the request and the schema's fetch time, so a refetched schema
        // counts as new even for the same request.
        var schema = string.Create(CultureInfo.InvariantCulture, $"{assists.Request:N} {stored.FetchedAt:O}");
        // A schema already held means this is a keystroke and the check waits for the pause; a new
        // schema is checked at once.
        var spacing = _queryChecks.Holds(schema)
            ? CodeEditorPane.AssistedAfter
            : TimeSpan.Zero;
        _queryChecks.Ask(
            Shown.GraphQlQuery,
            schema,
            spacing,
            Time,
            (query, _, cancellationToken) => assists.Validate(query, cancellationToken),
            () => InvokeAsync(StateHasChanged));
    }

    /// <summary>
    /// Fetches the schema from the server, and holds it against the request: the query's checks
    /// are asked again, at once, once it is in hand.
    /// </summary>
    private async Task FetchSchemaAsync()
    {
        // A second click while a fetch runs is ignored, so only one fetch is ever in flight.
        if (GraphQl is not { } assists || _fetching)
            return;
        _fetching = true;
        _refusal = null;
        try
        {
            var answer = await assists.Fetch(_alive.Token);
            if (_schemaOf != assists.Request)
            {
                // The selection moved on while it was being fetched; nothing here is this one's.
                return;
            }
            else if (answer.Schema is { } fetched)
                _schema = fetched;
            else
                _refusal = answer.Refusal;
        }
        catch (OperationCanceledException) when (_alive.IsCancellationRequested)
        {
            return;
        }
        finally
        {
            _fetching = false;
        }

        // Reached only on success or refusal for the current selection; a refusal leaves the
        // earlier schema in place and checks against it again.
        CheckTheQuery();
    }

    /// <summary>The refusal's headline.</summary>
    private string RefusalText(IntrospectionRefusal refusal)
        => Text[RefusalKey(refusal)];

    private static string RefusalKey(IntrospectionRefusal refusal)
        => refusal.Reason switch
        {
            IntrospectionRefusalReason.NotSent => "RequestBody_SchemaNotSent",
            IntrospectionRefusalReason.Failed => "RequestBody_SchemaFailed",
            _ => "RequestBody_SchemaNotAnswered",
        };

    /// <summary>
    /// What was received instead: the answer's own words, or else the status the server named.
    /// </summary>
    private string? RefusalDetail(IntrospectionRefusal? refusal)
        => refusal?.Message is { Length: > 0 } message
            ? message
            : refusal?.StatusCode is { } status
                ? Text["RequestBody_SchemaStatus", status, refusal.ReasonPhrase ?? string.Empty].Value.TrimEnd()
                : null;

    /// <summary>Completes inside the graphql query box, against the same types the checks hold the query to.</summary>
    private async Task<CodeCompletion?> QueryCompletedAsync(CodeLocation at)
    {
        if (GraphQl is not { } assists || _alive.IsCancellationRequested)
            return null;
        try
        {
            var suggested = await assists.Suggest(
                at.Text,
                new GraphQlPosition { Line = at.Line, Column = at.Column },
                _alive.Token);
            return Listed(suggested);
        }
        catch (OperationCanceledException) when (_alive.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>
    /// Completes inside the variables box, among the argument keys the query the same body pairs
    /// them with declares.
    /// </summary>
    private async Task<CodeCompletion?> VariablesCompletedAsync(CodeLocation at)
    {
        if (GraphQl is not { } assists || _alive.IsCancellationRequested)
            return null;
        try
        {
            var suggested = await assists.SuggestVariables(
                at.Text,
                new GraphQlPosition { Line = at.Line, Column = at.Column },
                Shown.GraphQlQuery,
                _alive.Token);
            return Listed(suggested);
        }
        catch (OperationCanceledException) when (_alive.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>The server's listing, said the way the json editor's own is; null when there is nothing to say.</summary>
    private CodeCompletion? Listed(GraphQlSuggestions? suggested)
        => suggested is null ? null : new GraphQlWording(GraphQlText).CompletionOf(suggested);

    /// <summary>
    /// Why files cannot be picked on this host; null where they can.
    /// </summary>
    private string? FileUnavailable
        => Host == DesktopHostKind.Demo ? Text["RequestBody_FileUnavailable"].Value : null;

    /// <summary>
    /// Completes inside the body's own json, against the schema. Null when the body is not json,
    /// or nothing was given to ask.
    /// </summary>
    private Func<CodeLocation, Task<CodeCompletion?>>? Completing
        => Shown.Type is BodyType.Json && Suggest is not null ? CompletedAsync : null;

    /// <summary>Whether the json's last reading says it can be formatted.</summary>
    private bool CanFormat
        => Shown.Type is BodyType.Json && (_reading?.CanFormat ?? false);

    private string FormatShortcut => Keys.Write(RequestShortcuts.Format);

    private string FormatAria => Keys.Aria(RequestShortcuts.Format);

    private string FindShortcut => Keys.Write(new KeyShortcut { Key = "F", Command = true });

    private Task FindAsync() => _editor?.OpenSearchAsync() ?? Task.CompletedTask;

    /// <summary>Tells the parent whatever is still being typed, and the table's pending edits.</summary>
    public async Task CommitAsync()
    {
        await FlushAsync();
        // Only the form and multipart tables hold pending edits; for other kinds _pairs may still
        // point at a table no longer shown.
        if (_pairs is { } pairs && Shown.Type is BodyType.Form or BodyType.Multipart)
            await pairs.CommitAsync();
    }

    private Task<string?> ChooseFileAsync(KeyValueRow row, CancellationToken cancellationToken)
        => Dispatcher.QueryAsync<string>(new PickFileToOpen([FileKind.Any]), cancellationToken);

    private async Task BrowseAsync()
    {
        var path = await Dispatcher.QueryAsync<string>(new PickFileToOpen([FileKind.Any]), _alive.Token);
        if (path is not null)
            await ChangeAsync(body => body with { BinaryPath = path });
    }

    /// <summary>A file's size, in bytes, kilobytes or megabytes.</summary>
    private string SizeOf(long bytes)
        => bytes < Kilo
            ? Text["RequestBody_Size_Bytes", bytes]
            : bytes < Kilo * Kilo
                ? Text["RequestBody_Size_Kilobytes", bytes / Kilo]
                : Text["RequestBody_Size_Megabytes", bytes / (Kilo * Kilo)];

    private Task ChooseAsync(string type)
        => ChangeAsync(body => body with { Type = Enum.Parse<BodyType>(type) });

    /// <summary>Reformats the json, unless it was changed while it was being formatted.</summary>
    private async Task FormatAsync()
    {
        if (!CanFormat)
            return;
        // Flushed first so the json formatted is the one the parent has been told.
        await FlushAsync();
        var json = Shown.Json;
        var formatted = await Dispatcher.QueryAsync<string>(new AppRequests.FormatJsonBody(json), _alive.Token);
        // If the body changed while formatting ran, the result is stale and dropped, so the newer
        // typing is never overwritten; an unchanged result is not told either.
        if (!string.Equals(formatted, json, StringComparison.Ordinal) && ReferenceEquals(Shown.Json, json))
            await ChangeAsync(body => body with { Json = formatted });
    }

    private void ResizeTheQuery(int height)
    {
        // Dragging to the same height again skips the render.
        _quiet = _query == height;
        _query = height;
    }

    private void MeasureTheArea(int height)
    {
        _quiet = _area == height;
        if (_area != height)
        {
            _area = height;
            // Limits depend on the measured height, so they are rebuilt on the next read: with 400
            // measured, the query may take 72 to 328, starting at 200.
            _queryLimits = null;
        }
    }

    private async Task<CodeCompletion?> CompletedAsync(CodeLocation at)
    {
        if (Suggest is not { } suggest || !HasSchema || Schema is not { } schema || _alive.IsCancellationRequested)
            return null;

        try
        {
            var suggested = await suggest(
                at.Text,
                new JsonPosition { Line = at.Line, Column = at.Column },
                schema,
                _alive.Token);
            return suggested is null ? null : new SchemaWording(SchemaText).CompletionOf(suggested);
        }
        catch (OperationCanceledException) when (_alive.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>Checks the body's text against the stored schema, when there is one: after the pause, and not in reach of the keystroke: see <see cref="CodeEditorPane.AssistedAfter"/>.</summary>
    private void ValidateTheJson()
    {
        if (!HasSchema || Validate is not { } validate)
        {
            _checks.Forget();
            return;
        }

        // As with the query, a schema already checked against means typing and waits for the
        // pause; a new schema is checked at once.
        var spacing = _checks.Holds(Schema!)
            ? CodeEditorPane.AssistedAfter
            : TimeSpan.Zero;

        _checks.Ask(Shown.Json, Schema!, spacing, Time, validate, () => InvokeAsync(StateHasChanged));
    }

    private void EditSchema()
    {
        _editingSchema = true;
    }

    private Task SaveSchemaAsync(string schema)
    {
        _editingSchema = false;
        return SchemaChanged.InvokeAsync(schema);
    }
}
