/*
 * Renders the request line (method combobox, address field, send or cancel, and the optional copy
 * and cookie buttons) above tabbed sections for parameters, headers, body, auth, assertions,
 * extractions and scripts, with an optional response canvas beside them. Edits go up through the
 * Changed callbacks, and the parent hands the new values back as parameters. Local state covers
 * the method being typed, the curl import offer, the copy popup, the selected section and pending
 * focus requests. On each parameter set, the tab counts for parameters, headers and extractions
 * come from the injected Readings store, or, when the store has none, from a dispatcher query
 * whose result arrives later through a SpacedAsk. Callers switch sections through the public Show
 * methods, and CommitAsync flushes the open section's pending edits; sending always does this
 * first.
 */
using SylaZa.Application.Extraction;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;
using SylaZa.Contracts.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Disposable because it owns the three SpacedAsk instances that OnInitialized creates and Dispose
/// releases.
/// </summary>
public sealed class RequestEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// Each instance gets fresh Guids in N format (32 hex digits, no dashes), so two editors on one
    /// page do not share a tab panel id or the element id the copy popup is placed beside.
    /// </summary>
    private readonly string _tabsId = $"request-sections-{Guid.NewGuid():N}";    private readonly string _copyId = $"request-copy-{Guid.NewGuid():N}";
    /// <summary>
    /// Receives the address text when the user accepts the curl banner. With no delegate attached,
    /// TypeTheAddressAsync never raises the offer.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnImportCurl { get; set; }

    /// <summary>
    /// Leading whitespace is trimmed, case is ignored and the trailing space is required. For
    /// example, "  CURL -X POST ..." matches, while "curl" alone or "curlx" does not.
    /// </summary>
    private static bool IsCurl(string text) => text.TrimStart().StartsWith("curl ", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Set by the paste event on the address span, and honoured only by the address change that
    /// follows.
    /// </summary>
    private bool _pasting;
    /// <summary>
    /// Decides whether BuildEditor shows the import banner above the request line.
    /// </summary>
    private bool _offeringCurl;

    private void Pasting() => _pasting = true;

    /// <summary>
    /// Records whether the new address should keep or raise the curl offer, then passes the text up
    /// unchanged. The paste event fires before the field reports the value, so _pasting is already
    /// set when a pasted value arrives here.
    /// </summary>
    private Task TypeTheAddressAsync(string url)
    {
        // The offer starts only from a paste, and once shown it survives further typing while the
        // text still starts with curl. Typing "curl " by hand never raises it. Example: pasting
        // "curl -H ..." with a delegate attached sets the offer; deleting the leading c then
        // clears it.
        _offeringCurl = OnImportCurl.HasDelegate && IsCurl(url) && (_pasting || _offeringCurl);
        // Cleared on every change so that a later typed edit is not taken for a paste.
        _pasting = false;
        return UrlChanged.InvokeAsync(url);
    }

    /// <summary>
    /// Hides the banner first, then hands the parent Url, which is the address as last given back
    /// as a parameter.
    /// </summary>
    private Task ImportTheCurlAsync()
    {
        _offeringCurl = false;
        return OnImportCurl.InvokeAsync(Url);
    }

    /// <summary>
    /// Leaves the address as it is. The offer returns only after a new paste of curl text, because
    /// TypeTheAddressAsync needs _pasting to raise it again.
    /// </summary>
    private void KeepTheCurl() => _offeringCurl = false;

    /// <summary>
    /// Runs on every parameter set, so the banner drops once the parent replaces the address with
    /// text that does not start with curl, for instance after an import.
    /// </summary>
    private void ForgetTheCurlUnlessStillGiven()
    {
        if (!IsCurl(Url))
        {
            _offeringCurl = false;
        }
    }

    /// <summary>
    /// The method as the parent holds it. The combobox may show another one while _told or _written
    /// is set; see Shown.
    /// </summary>
    [Parameter, EditorRequired]
    public required RequestMethod Method { get; set; }

    [Parameter]
    public EventCallback<RequestMethod> MethodChanged { get; set; }

    /// <summary>
    /// ReadTheTabs compares this by reference, so a new string instance starts a new parameters
    /// reading even when its text is unchanged.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Url { get; set; }

    [Parameter]
    public EventCallback<string> UrlChanged { get; set; }

    /// <summary>
    /// ReadTheTabs compares this list and the other lists below by reference. A parent has to pass
    /// a new list for the tab counts to refresh, because an in-place edit of the same list instance
    /// is not noticed.
    /// </summary>
    [Parameter]
    public IReadOnlyList<RequestRow> Parameters { get; set; } = [];

    [Parameter]
    public IReadOnlyList<PathParameterValue> PathValues { get; set; } = [];

    [Parameter]
    public EventCallback<IReadOnlyList<RequestRow>> ParametersChanged { get; set; }

    [Parameter]
    public EventCallback<IReadOnlyList<PathParameterValue>> PathValuesChanged { get; set; }

    [Parameter]
    public IReadOnlyList<RequestRow> Headers { get; set; } = [];

    [Parameter]
    public IReadOnlyList<InheritedHeaderRow> Inherited { get; set; } = [];

    [Parameter]
    public EventCallback<IReadOnlyList<RequestRow>> HeadersChanged { get; set; }

    [Parameter]
    public EventCallback<Guid?> OnOpenInheritedOrigin { get; set; }

    /// <summary>
    /// Used only when Auth has the Inherit type. When it is null nothing is inherited, and SentBy
    /// falls back to AuthDraft.None.
    /// </summary>
    [Parameter]
    public InheritedAuthRow? InheritedAuth { get; set; }

    [Parameter]
    public EventCallback<Guid?> OnOpenInheritedAuthOrigin { get; set; }

    [Parameter]
    public BodyDraft Body { get; set; } = BodyDraft.None;

    [Parameter]
    public EventCallback<BodyDraft> BodyChanged { get; set; }

    [Parameter]
    public string? BodySchema { get; set; }

    [Parameter]
    public EventCallback<string?> BodySchemaChanged { get; set; }

    [Parameter]
    public Func<string?, string, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>? ValidateBody { get; set; }

    [Parameter]
    public Func<string?, JsonPosition, string, CancellationToken, Task<BodySuggestions>>? SuggestProperties { get; set; }

    [Parameter]
    public GraphQlAssists? GraphQl { get; set; }

    [Parameter]
    public AuthDraft Auth { get; set; } = AuthDraft.None;

    [Parameter]
    public EventCallback<AuthDraft> AuthChanged { get; set; }

    [Parameter]
    public IReadOnlyList<AssertionDraft> Assertions { get; set; } = [];

    [Parameter]
    public EventCallback<IReadOnlyList<AssertionDraft>> AssertionsChanged { get; set; }

    [Parameter]
    public IReadOnlyList<ExtractionDraft> Extractions { get; set; } = [];

    [Parameter]
    public EventCallback<IReadOnlyList<ExtractionDraft>> ExtractionsChanged { get; set; }

    [Parameter]
    public string PreRequestScript { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> PreRequestScriptChanged { get; set; }

    [Parameter]
    public string TestScript { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> TestScriptChanged { get; set; }

    [Parameter]
    public bool AuthRefused { get; set; }

    /// <summary>
    /// While true, the send button is replaced by a cancel button and the RequestSendShortcut
    /// wrapper is disabled.
    /// </summary>
    [Parameter]
    public bool Sending { get; set; }

    /// <summary>
    /// The parent's verdict on the address. AddressRefusalKey still lets the local length check win
    /// over it.
    /// </summary>
    [Parameter]
    public AddressRefusal? Refusal { get; set; }

    [Parameter]
    public EventCallback OnSend { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Parameter]
    public EventCallback<RequestCopy> OnCopy { get; set; }

    [Parameter]
    public EventCallback OnManageCookies { get; set; }

    [Parameter]
    public RenderFragment? Response { get; set; }

    [Parameter]
    public string? ResponseId { get; set; }

    /// <summary>
    /// The response canvas' height in pixels; when omitted the canvas is sized by the default share.
    /// </summary>
    [Parameter]
    public int? ResponseSize { get; set; }

    /// <summary>
    /// The handle the response canvas is dragged by, placed before the canvas.
    /// </summary>
    [Parameter]
    public RenderFragment? Divider { get; set; }

    [Parameter]
    public TextMarks? Marks { get; set; }

    [Parameter]
    public OAuthAssists? OAuth { get; set; }

    /// <summary>
    /// Example: a ResponseSize of 320 gives "--tool-window-size: 320px". Otherwise, a ResponseShare
    /// of 0.5 gives "50%" and 0.33333 gives "33.333%". The invariant culture keeps the decimal
    /// point a dot in any UI culture.
    /// </summary>
    private string ResponseStyle => ResponseSize is { } pixels
        ? string.Create(CultureInfo.InvariantCulture, $"--tool-window-size: {pixels}px")
        : string.Create(CultureInfo.InvariantCulture, $"--tool-window-size: {ResponseShare * 100:0.####}%");

    /// <summary>
    /// Used only when ResponseSize is null. It is a fraction of the space, scaled to a percentage
    /// by ResponseStyle.
    /// </summary>
    [Parameter]
    public double ResponseShare { get; set; } = 0.5;

    [Inject]
    private IStringLocalizer<RequestEditor> Text { get; set; } = null!;

    [Inject]
    private IStringLocalizer<HeaderSuggestions> SuggestionsText { get; set; } = null!;

    [Inject]
    private Keyboard Keys { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// ReadTheTabs looks here before querying, and stores each dispatched result here under the
    /// inputs it was asked for.
    /// </summary>
    [Inject]
    private EditorReadings Readings { get; set; } = null!;

    /// <summary>
    /// The time source handed to each SpacedAsk.
    /// </summary>
    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    /// <summary>
    /// Built once for all instances from RequestMethod.Known, with each option's value and label
    /// set to the method name. WriteTheMethodAsync matches typed text against these values.
    /// </summary>
    private static readonly IReadOnlyList<DropdownOption> Methods =
        [.. RequestMethod.Known.Select(method => new DropdownOption { Value = method.Name, Label = method.Name })];

    /// <summary>
    /// Component references captured while rendering. _copy supplies the popup's trigger element,
    /// and the three section references let CommitAsync and the focus requests reach the open
    /// section.
    /// </summary>
    private ToolbarButton? _copy;
    private RequestCopyLines? _copyLines;
    private bool _copyOpen;
    private RequestHeadersSection? _headersTable;
    private RequestParametersSection? _parametersTable;
    private RequestBodyEditor? _bodyEditor;

    // The readings the section tabs show: the one Readings holds is taken at once, otherwise it
    // is asked for and the last one shown stays until another arrives.
    private SpacedAsk<ParametersSection>? _parametersRead;
    private SpacedAsk<HeadersSection>? _headersRead;
    private SpacedAsk<ExtractionsSection>? _extractionsRead;
    /// <summary>
    /// These start at the None readings until the first stored or queried reading arrives. The
    /// fully qualified type names are needed because the section key constants below use the same
    /// names.
    /// </summary>
    private ParametersSection _parametersShown = SylaZa.Contracts.Requests.ParametersSection.None;
    private HeadersSection _headersShown = SylaZa.Contracts.Requests.HeadersSection.None;
    private ExtractionsSection _extractionsShown = SylaZa.Contracts.Extraction.ExtractionsSection.None;

    /// <summary>
    /// The url, path values and rows behind the last parameters reading. A reference change in any
    /// of the three starts a new reading.
    /// </summary>
    private (string, IReadOnlyList<PathParameterValue>, IReadOnlyList<RequestRow>)? _parametersAsked;
    /// <summary>
    /// The last header query; ReadTheTabs compares its members one by one.
    /// </summary>
    private GetHeadersSection? _headersAsked;
    private IReadOnlyList<ExtractionDraft>? _extractionsAsked;

    /// <summary>
    /// Built once in OnInitialized so that every render hands the headers section the same delegate
    /// instances.
    /// </summary>
    private Func<IReadOnlyList<KeyValueRow>, CancellationToken, Task<IReadOnlyList<KeyValueCheck>>>? _checkHeaders;
    private Func<KeyValueColumn, KeyValueRow, string, CancellationToken, Task<IReadOnlyList<KeyValueSuggestion>>>? _suggest;

    /// <summary>
    /// _given is the Method last received. _told is a method already sent up through MethodChanged.
    /// _written is combobox text not yet told. OnParametersSet clears the last two when a different
    /// method arrives.
    /// </summary>
    private RequestMethod? _given;
    private RequestMethod? _told;
    private string? _written;

    public void Dispose()
    {
        // Null-conditional because the asks exist only after OnInitialized has run.
        _parametersRead?.Dispose();
        _headersRead?.Dispose();
        _extractionsRead?.Dispose();
    }

    /// <summary>
    /// Each ask gets a zero spacing and InvokeAsync, so its callback runs on the renderer's
    /// context. The callback stores the reading through Took, which triggers a render.
    /// </summary>
    protected override void OnInitialized()
    {
        _checkHeaders = CheckHeaders;
        _suggest = Suggested.For;
        _parametersRead = new SpacedAsk<ParametersSection>(
            Clock,
            TimeSpan.Zero,
            InvokeAsync,
            section => Took(() => _parametersShown = section));
        _headersRead = new SpacedAsk<HeadersSection>(
            Clock,
            TimeSpan.Zero,
            InvokeAsync,
            section => Took(() => _headersShown = section));
        _extractionsRead = new SpacedAsk<ExtractionsSection>(
            Clock,
            TimeSpan.Zero,
            InvokeAsync,
            section => Took(() => _extractionsShown = section));
    }
    /// <summary>
    /// Section keys, used as tab keys, as values of _section and in ControlsOf. The editor opens on
    /// parameters.
    /// </summary>
    private const string ParametersSection = "parameters";
    private const string HeadersSection = "headers";
    private const string BodySection = "body";
    private const string AuthSection = "auth";
    private const string AssertionsSection = "assertions";
    private const string ExtractionsSection = "extractions";
    private const string ScriptsSection = "scripts";
    private string _section = ParametersSection;

    // The section tabs, each label with the count of enabled rows the section sends when there
    // is one — the query strings beside Parameters, the enabled headers beside Headers.
    private void ReadTheTabs()
    {
        // Url is compared by reference and the two lists with !=, which is also a reference
        // comparison for these interface types. The first pass always reads, because
        // _parametersAsked starts out null.
        if (_parametersAsked is not (var asked, var askedPath, var askedRows) || !ReferenceEquals(asked, Url) || askedPath != PathValues || askedRows != Parameters)
        {
            // Copied to locals so the query and the Keep call use this pass's inputs even if new
            // parameters arrive before the query finishes.
            var url = Url;
            var path = PathValues;
            var rows = Parameters;
            _parametersAsked = (url, path, rows);
            if (Readings.ParametersOf(url, path, rows) is { } held)
            {
                // Any pending ask on this reading is stopped before the held reading is shown.
                _parametersRead!.Stop();
                _parametersShown = held;
            }
            else
            {
                // When nothing is held, the query runs through Dispatcher. Its result is stored
                // under the same inputs for later passes, then returned to the ask, which shows it
                // through Took.
                Ask(_parametersRead!, async cancellationToken =>
                {
                    var read = await Dispatcher.QueryAsync(new GetParametersSection(url, path, rows), cancellationToken);
                    Readings.KeepParameters(url, path, rows, read);
                    return read;
                });
            }
        }

        // The header reading depends on the effective auth as well as the rows. Switching Auth to
        // Inherit changes SentAuth, which starts a new reading.
        var headers = new GetHeadersSection(Headers, Inherited, Auth, SentAuth);
        // Headers and Inherited are compared with !=, and Auth and SentAuth by reference. A new
        // AuthDraft with equal contents therefore still counts as a change.
        if (_headersAsked is not { } askedHeaders || askedHeaders.Headers != headers.Headers || askedHeaders.Inherited != headers.Inherited || !ReferenceEquals(askedHeaders.Auth, headers.Auth) || !ReferenceEquals(askedHeaders.Sent, headers.Sent))
        {
            _headersAsked = headers;
            if (Readings.HeadersOf(headers) is { } held)
            {
                _headersRead!.Stop();
                _headersShown = held;
            }
            else
            {
                Ask(_headersRead!, async cancellationToken =>
                {
                    var read = await Dispatcher.QueryAsync(headers, cancellationToken);
                    Readings.KeepHeaders(headers, read);
                    return read;
                });
            }
        }

        // Only a new Extractions list instance starts a read, because != is a reference comparison
        // here.
        if (_extractionsAsked != Extractions)
        {
            var extractions = _extractionsAsked = Extractions;
            if (Readings.ExtractionsOf(extractions) is { } held)
            {
                _extractionsRead!.Stop();
                _extractionsShown = held;
            }
            else
            {
                Ask(_extractionsRead!, async cancellationToken =>
                {
                    var read = await Dispatcher.QueryAsync(new GetExtractionsSection(extractions), cancellationToken);
                    Readings.KeepExtractions(extractions, read);
                    return read;
                });
            }
        }
    }

    /// <summary>
    /// Starts the read without awaiting it. The result reaches the shown field through the callback
    /// the SpacedAsk was built with.
    /// </summary>
    private static void Ask<T>(SpacedAsk<T> asks, Func<CancellationToken, Task<T>> read) => asks.NowAsync(read);

    /// <summary>
    /// Runs from the ask's callback rather than from a UI event, so StateHasChanged is called
    /// explicitly to render the new reading.
    /// </summary>
    private Task Took(Action take)
    {
        take();
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Counts the scripts that contain non-whitespace text, so the value ranges from 0 to 2.
    /// </summary>
    private int ScriptsWritten => (string.IsNullOrWhiteSpace(PreRequestScript) ? 0 : 1)
        + (string.IsNullOrWhiteSpace(TestScript) ? 0 : 1);

    /// <summary>
    /// The list is rebuilt only when a shown reading, the script count or the selected section
    /// changes. _section is part of the key because ControlsOf gives the panel id to the selected
    /// tab alone. SectionLabel scans this same cached list.
    /// </summary>
    private IReadOnlyList<HeaderTabItem> Sections
    {
        get
        {
            var of = (_parametersShown, _headersShown, _extractionsShown, ScriptsWritten, _section);
            if (_sections is not null && _sectionsOf == of)
            {
                return _sections;
            }

            _sectionsOf = of;
            // The extractions and scripts tabs carry a single count with no named total, so their
            // label gains the number only when it is above zero.
            return _sections = [
            new HeaderTabItem
            {
                // Example: with Counted 2 and Named 3, the label uses the CountedOfNamed text with
                // 2 and 3, and the title wraps the plural active phrase in ActiveOfNamed. The
                // attributes are data-count "2" and data-named "3". With Named 0, the label is
                // plain and the title is null.
                Key = ParametersSection,
                Label = Counted("RequestEditor_Parameters", _parametersShown.Counted, _parametersShown.Named),
                Title = CountSaid(_parametersShown.Counted, _parametersShown.Named,
                    counted => counted == 1 ? Text["RequestEditor_Parameters_Active_One", counted] : Text["RequestEditor_Parameters_Active_Other", counted]),
                Controls = ControlsOf(ParametersSection),
                Attributes = CountOf(_parametersShown.Counted, _parametersShown.Named)
            },
            new HeaderTabItem
            {
                Key = HeadersSection,
                Label = Counted("RequestEditor_Headers", _headersShown.Counted, _headersShown.Named),
                Title = CountSaid(_headersShown.Counted, _headersShown.Named,
                    counted => counted == 1 ? Text["RequestEditor_Headers_Active_One", counted] : Text["RequestEditor_Headers_Active_Other", counted]),
                Controls = ControlsOf(HeadersSection),
                Attributes = CountOf(_headersShown.Counted, _headersShown.Named)
            },
            new HeaderTabItem { Key = BodySection, Label = Text["RequestEditor_Body"], Controls = ControlsOf(BodySection) },
            new HeaderTabItem { Key = AuthSection, Label = Text["RequestEditor_Auth"], Controls = ControlsOf(AuthSection) },
            new HeaderTabItem { Key = AssertionsSection, Label = Text["RequestEditor_Assertions"], Controls = ControlsOf(AssertionsSection) },
            new HeaderTabItem
            {
                Key = ExtractionsSection,
                Label = _extractionsShown.On == 0 ? Text["RequestEditor_Extractions"].Value : Text["RequestEditor_Section_Counted", Text["RequestEditor_Extractions"].Value, _extractionsShown.On].Value,
                Controls = ControlsOf(ExtractionsSection),
                Attributes = Count(_extractionsShown.On)
            },
            new HeaderTabItem
            {
                Key = ScriptsSection,
                Label = ScriptsWritten == 0 ? Text["RequestEditor_Scripts"].Value : Text["RequestEditor_Section_Counted", Text["RequestEditor_Scripts"].Value, ScriptsWritten].Value,
                Controls = ControlsOf(ScriptsSection),
                Attributes = Count(ScriptsWritten)
            }
        ];
        }
    }

    /// <summary>
    /// Written with the invariant culture so the attribute value never picks up culture-specific
    /// digits or separators.
    /// </summary>
    private static Dictionary<string, object> Count(int counted) => new()
    {
        ["data-count"] = counted.ToString(CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Copies the data-count entry from Count and adds data-named beside it.
    /// </summary>
    private static Dictionary<string, object> CountOf(int counted, int named) => new(Count(counted))
    {
        ["data-named"] = named.ToString(CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Cache for Sections and the tuple it was built from. Both stay null until the first read.
    /// </summary>
    private IReadOnlyList<HeaderTabItem>? _sections;
    private (ParametersSection, HeadersSection, ExtractionsSection, int, string)? _sectionsOf;

    /// <summary>
    /// Labels the tab panel for assistive technology with the selected tab's text, counts included.
    /// It falls back to empty when no tab has the _section key.
    /// </summary>
    private string SectionLabel
    {
        get
        {
            foreach (var tab in Sections)
            {
                if (tab.Key == _section)
                {
                    return tab.Label;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// The body as typed in the body editor. It is null while the body section has never been
    /// rendered.
    /// </summary>
    internal BodyDraft? TypedBody => _bodyEditor?.TypedTold;

    /// <summary>
    /// Matches the id given to the panel element, which ControlsOf points the selected tab at.
    /// </summary>
    private string PanelId => _tabsId + "-panel";

    /// <summary>
    /// Created on first use because it needs the injected localizer.
    /// </summary>
    private RequestCopyLines CopyLines => _copyLines ??= new RequestCopyLines(Text);

    /// <summary>
    /// Closes the popup before anything else. A key that RequestCopyLines.Of does not map leaves
    /// OnCopy uninvoked.
    /// </summary>
    private async Task CopyAsync(string key)
    {
        _copyOpen = false;
        if (RequestCopyLines.Of(key) is { } copy)
        {
            await OnCopy.InvokeAsync(copy);
        }
    }

    /// <summary>
    /// Only the selected tab refers to the panel, since only that tab's content is rendered.
    /// </summary>
    private string? ControlsOf(string section) => section == _section ? PanelId : null;

    /// <summary>
    /// An address exactly at the maximum length is accepted; only longer ones are refused.
    /// </summary>
    private bool TooLong => Url.Length > RequestLimits.AddressMaximumLength;

    /// <summary>
    /// Maps the key from AddressRefusalKey to its message. The too-long message receives the length
    /// cap as its argument.
    /// </summary>
    private string? AddressError => AddressRefusalKey switch
    {
        "RequestEditor_Address_TooLong" => Text["RequestEditor_Address_TooLong", RequestLimits.AddressMaximumLength].Value,
        "RequestEditor_Address_Required" => Text["RequestEditor_Address_Required"].Value,
        "RequestEditor_Address_UnsupportedScheme" => Text["RequestEditor_Address_UnsupportedScheme"].Value,
        "RequestEditor_Address_Invalid" => Text["RequestEditor_Address_Invalid"].Value,
        _ => null
    };

    /// <summary>The refusal on the address — the length cap first — as its message key, marked
    /// on the row.</summary>
    private string? AddressRefusalKey => TooLong
        ? "RequestEditor_Address_TooLong"
        : Refusal switch
        {
            AddressRefusal.Required => "RequestEditor_Address_Required",
            AddressRefusal.UnsupportedScheme => "RequestEditor_Address_UnsupportedScheme",
            AddressRefusal.Invalid => "RequestEditor_Address_Invalid",
            _ => null
        };

    /// <summary>
    /// Called from outside the component, hence the explicit StateHasChanged. The auth editor
    /// replaces whatever section was open.
    /// </summary>
    public void ShowAuth()
    {
        _section = AuthSection;
        StateHasChanged();
    }

    /// <summary>Opens the Assertions section.</summary>
    public void ShowAssertions()
    {
        _section = AssertionsSection;
        StateHasChanged();
    }

    /// <summary>
    /// A focus request that waits for a render in which the target table has been captured.
    /// OnAfterRenderAsync consumes it.
    /// </summary>
    private bool _focusNewExtraction;
    private RequestExtractionsEditor? _extractionsTable;

    /// <summary>Opens the Extractions section and flags the next render to hand focus to its
    /// new row.</summary>
    public void ShowExtractions()
    {
        _section = ExtractionsSection;
        _focusNewExtraction = true;
        StateHasChanged();
    }

    private HeaderSuggestions? _suggested;
    private bool _focusInvalidHeader;

    /// <summary>
    /// Opens the headers section and asks OnAfterRenderAsync to focus the first header row the
    /// table flags as invalid.
    /// </summary>
    public void ShowInvalidHeader()
    {
        _section = HeadersSection;
        _focusInvalidHeader = true;
        StateHasChanged();
    }

    /// <summary>
    /// Flushes only the open section, through its captured reference. Auth, assertions, extractions
    /// and scripts have nothing to flush here, and a section that has not been captured yet is
    /// skipped.
    /// </summary>
    public async Task CommitAsync()
    {
        switch (_section)
        {
            case HeadersSection:
                if (_headersTable is { } headers)
                {
                    await headers.CommitAsync();
                }

                break;
            case BodySection:
                if (_bodyEditor is not null)
                {
                    await _bodyEditor.CommitAsync();
                }

                break;
            case ParametersSection:
                if (_parametersTable is not null)
                {
                    await _parametersTable.CommitAsync();
                }

                break;
        }
    }

    /// <summary>
    /// Created on first use with the injected suggestions localizer. OnInitialized reads it to
    /// build _suggest.
    /// </summary>
    private HeaderSuggestions Suggested => _suggested ??= new HeaderSuggestions(SuggestionsText);

    /// <summary>
    /// Each request flag is cleared before its await, so a render during the focus call does not
    /// focus again. A flag whose table has not been captured waits for a later render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusInvalidHeader && _headersTable is { } headers)
        {
            _focusInvalidHeader = false;
            await headers.FocusFirstInvalidAsync();
        }

        if (_focusNewExtraction && _extractionsTable is { } extractions)
        {
            _focusNewExtraction = false;
            await extractions.FocusTheNewRowAsync();
        }
    }

    /// <summary>
    /// With Named 0 the bare label is returned. When every named row is counted, the
    /// Section_Counted text is used with one number. Otherwise CountedOfNamed carries both numbers,
    /// for example 1 and 4.
    /// </summary>
    private string Counted(string key, int counted, int named)
    {
        if (named == 0)
        {
            return Text[key].Value;
        }

        return counted == named
            ? Text["RequestEditor_Section_Counted", Text[key].Value, counted].Value
            : Text["RequestEditor_Section_CountedOfNamed", Text[key].Value, counted, named].Value;
    }

    /// <summary>
    /// No title when nothing is named. Otherwise the active phrase is built for Counted, and it is
    /// wrapped with the named total only when the two numbers differ.
    /// </summary>
    private string? CountSaid(int counted, int named, Func<int, LocalizedString> active)
    {
        if (named == 0)
        {
            return null;
        }

        var said = active(counted).Value;
        return counted == named ? said : Text["RequestEditor_Section_ActiveOfNamed", said, named].Value;
    }

    /// <summary>
    /// Builds a fresh HeaderNameWording on each call, using the current localizer.
    /// </summary>
    private string? HeaderNameError(string name) => new HeaderNameWording(Text).ErrorOf(name);

    /// <summary>
    /// Runs synchronously and wraps the result in a completed task. Each row gets a name error and
    /// a hint, in the same order as the rows.
    /// </summary>
    private Task<IReadOnlyList<KeyValueCheck>> CheckHeaders(IReadOnlyList<KeyValueRow> rows, CancellationToken cancellationToken) =>
        Task.FromResult<IReadOnlyList<KeyValueCheck>>(
            [.. rows.Select(row => new KeyValueCheck { NameError = HeaderNameError(row.Name), Hint = HeaderHint(row.Name) })]);

    private string? HeaderHint(string name)
    {
        // Example: with a multipart body, a row named "content-type" is marked computed, since the
        // match ignores case. A header matching the key of the auth actually sent is marked too,
        // even when that auth is inherited.
        var computed = RequestTables.IsComputedHeader(name)
            || (Body.Type == BodyType.Multipart && string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
            || RequestAuths.IsTheHeaderOfTheKey(SentAuth, name);
        return computed ? Text["RequestEditor_Header_Computed"].Value : null;
    }

    private AuthDraft SentAuth => SentBy(Auth, InheritedAuth);

    /// <summary>
    /// Example: an Inherit auth with inherited set to null yields AuthDraft.None. Any other auth
    /// type is returned as it is.
    /// </summary>
    internal static AuthDraft SentBy(AuthDraft auth, InheritedAuthRow? inherited) =>
        auth.Type != AuthType.Inherit ? auth : inherited?.Auth ?? AuthDraft.None;

    /// <summary>
    /// A told method is shown until the parent hands back a different Method.
    /// </summary>
    private RequestMethod Shown => _told ?? Method;

    protected override void OnParametersSet()
    {
        // The tabs are read before the method check because that check can return early.
        ReadTheTabs();
        ForgetTheCurlUnlessStillGiven();

        // A different method given resets what was told and written in the editor; the same
        // one keeps them.
        if (_given is not null && _given == Method)
        {
            return;
        }

        _given = Method;
        _told = null;
        _written = null;
    }

    /// <summary>The refusal on the shown method as its message.</summary>
    private string? MethodError => RequestMethods.RefusalOf(Shown) switch
    {
        MethodRefusal.Invalid => Text["RequestEditor_Method_Invalid"].Value,
        MethodRefusal.TooLong => Text["RequestEditor_Method_TooLong", RequestLimits.MethodMaximumLength].Value,
        _ => null
    };

    /// <summary>
    /// Uses the same refusal as MethodError, as a key for data-refusal on the method span. Both
    /// judge Shown, not the text still being typed.
    /// </summary>
    private string? MethodRefusalKey => RequestMethods.RefusalOf(Shown) switch
    {
        MethodRefusal.Invalid => "RequestEditor_Method_Invalid",
        MethodRefusal.TooLong => "RequestEditor_Method_TooLong",
        _ => null
    };

    /// <summary>
    /// Typing keeps the raw text as the combobox value. Only an exact, case-sensitive match with a
    /// known option name is told at once, and always is true so it is sent even when it equals
    /// Shown. For example, "GET" is told immediately, while "get" waits for confirmation.
    /// </summary>
    private Task WriteTheMethodAsync(string text)
    {
        _written = text;
        return Methods.Any(option => option.Value == text)
            ? TellTheMethodAsync(always: true)
            : Task.CompletedTask;
    }

    /// <summary>
    /// A confirmed value is told only when it differs from the method shown.
    /// </summary>
    private Task ConfirmTheMethodAsync(string text)
    {
        _written = text;
        return TellTheMethodAsync(always: false);
    }

    /// <summary>
    /// Clears _written in every path that has text, so the combobox falls back to Shown.Name. Empty
    /// text tells nothing, so it simply reverts to the shown method.
    /// </summary>
    private Task TellTheMethodAsync(bool always)
    {
        if (_written is not { } text)
        {
            return Task.CompletedTask;
        }

        _written = null;
        if (text.Length == 0)
        {
            return Task.CompletedTask;
        }

        var method = RequestMethods.Of(text);
        if (!always && method == Shown)
        {
            return Task.CompletedTask;
        }

        // Kept as _told so the combobox shows the new method even if the parent never hands it
        // back.
        _told = method;
        return MethodChanged.InvokeAsync(method);
    }

    /// <summary>
    /// Commits first, so edits still pending in the open table reach the parent before OnSend runs.
    /// </summary>
    private async Task SendAsync()
    {
        await CommitAsync();
        await OnSend.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The send shortcut wraps the whole editor and is disabled while a request is being sent.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "request-editor");
        builder.OpenComponent<RequestSendShortcut>(2);
        builder.AddComponentParameter(3, "OnSend", EventCallback.Factory.Create(this, SendAsync));
        builder.AddComponentParameter(4, "Disabled", Sending);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildEditor);
        builder.CloseComponent();
        builder.CloseElement();

        // The popup is rendered after the editor's div, placed beside the copy span's id and tied
        // to the captured button element.
        if (_copyOpen)
        {
            builder.OpenComponent<Popup>(6);
            builder.AddComponentParameter(7, "Cells", CopyLines.Lines);
            builder.AddComponentParameter(8, "Label", CopyLines.Label);
            builder.AddComponentParameter(9, "Origin", PopupOrigin.Beside(_copyId));
            builder.AddComponentParameter(10, "Trigger", _copy?.Element);
            builder.AddComponentParameter(11, "OnChoose", EventCallback.Factory.Create<string>(this, CopyAsync));
            builder.AddComponentParameter(12, "OnClose", EventCallback.Factory.Create(this, () => { _copyOpen = false; }));
            builder.CloseComponent();
        }
    }

    private void BuildEditor(RenderTreeBuilder builder)
    {
        // The banner sits above the request line and offers import or keep. Both choices clear the
        // offer.
        if (_offeringCurl)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "request-editor-curl");
            builder.AddAttribute(2, "data-state", "curl");
            builder.OpenComponent<Banner>(3);
            builder.AddComponentParameter(4, "Kind", BannerKind.Info);
            builder.AddComponentParameter(5, "Text", Text["RequestEditor_Curl_Question"].Value);
            builder.AddComponentParameter(6, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<Link>(7);
                actions.AddComponentParameter(8, "data-action", "import-curl");
                actions.AddComponentParameter(9, "Label", Text["RequestEditor_Curl_Import"].Value);
                actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, ImportTheCurlAsync));
                actions.CloseComponent();
                actions.OpenComponent<Link>(11);
                actions.AddComponentParameter(12, "data-action", "keep-curl");
                actions.AddComponentParameter(13, "Label", Text["RequestEditor_Curl_Keep"].Value);
                actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, KeepTheCurl));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "request-line");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "request-line-method");
        builder.AddAttribute(19, "data-refusal", MethodRefusalKey);
        builder.OpenComponent<Combobox>(20);
        builder.AddComponentParameter(21, "Options", Methods);
        // While text is being typed, the combobox shows that text instead of the method.
        builder.AddComponentParameter(22, "Value", _written ?? Shown.Name);
        builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, WriteTheMethodAsync));
        builder.AddComponentParameter(24, "OnConfirm", EventCallback.Factory.Create<string>(this, ConfirmTheMethodAsync));
        builder.AddComponentParameter(25, "Label", Text["RequestEditor_Method"].Value);
        builder.AddComponentParameter(26, "Error", MethodError);
        builder.AddComponentParameter(27, "Folds", true);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "request-line-url");
        // The paste handler is on the wrapping span, so it sets _pasting before the field reports
        // the pasted value.
        builder.AddAttribute(30, "onpaste", EventCallback.Factory.Create<ClipboardEventArgs>(this, Pasting));
        builder.OpenComponent<TextField>(31);
        builder.AddComponentParameter(32, "data-refusal", AddressRefusalKey);
        builder.AddComponentParameter(33, "Value", Url);
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeTheAddressAsync));
        builder.AddComponentParameter(35, "Label", Text["RequestEditor_Address"].Value);
        builder.AddComponentParameter(36, "Placeholder", Text["RequestEditor_Address_Placeholder"].Value);
        builder.AddComponentParameter(37, "Monospace", true);
        builder.AddComponentParameter(38, "Error", AddressError);
        builder.AddComponentParameter(39, "Marks", Marks);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "request-line-buttons");
        builder.OpenElement(42, "span");
        builder.AddAttribute(43, "class", "request-line-send");
        // Send and cancel occupy the same slot. Only one of them exists at a time, depending on
        // Sending.
        if (Sending)
        {
            builder.OpenComponent<Button>(44);
            builder.AddComponentParameter(45, "data-action", "cancel");
            builder.AddComponentParameter(46, "Label", Text["RequestEditor_Cancel"].Value);
            builder.AddComponentParameter(47, "Icon", "run/stop");
            builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            builder.AddComponentParameter(49, "Folds", true);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Button>(50);
            builder.AddComponentParameter(51, "data-action", "send");
            builder.AddComponentParameter(52, "Label", Text["RequestEditor_Send"].Value);
            builder.AddComponentParameter(53, "Icon", "send");
            builder.AddComponentParameter(54, "Variant", ButtonVariant.Primary);
            builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create(this, SendAsync));
            builder.AddComponentParameter(56, "Shortcut", RequestShortcuts.Send);
            builder.AddComponentParameter(57, "TooltipPlacement", TooltipPlacement.Below);
            builder.AddComponentParameter(58, "Folds", true);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The copy button and its anchor span exist only when a parent listens to OnCopy. Clicking
        // toggles the popup, and Expanded reflects its state.
        if (OnCopy.HasDelegate)
        {
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "id", _copyId);
            builder.AddAttribute(61, "class", "request-line-copy");
            builder.OpenComponent<ToolbarButton>(62);
            builder.AddComponentParameter(63, "Icon", "general/copy");
            builder.AddComponentParameter(64, "Label", CopyLines.Label);
            builder.AddComponentParameter(65, "Expanded", (bool?)_copyOpen);
            builder.AddComponentParameter(66, "TooltipPlacement", TooltipPlacement.Below);
            builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create(this, () => { _copyOpen = !_copyOpen; }));
            builder.AddComponentReferenceCapture(68, value => _copy = (ToolbarButton)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The cookie button is shown only when OnManageCookies has a delegate.
        if (OnManageCookies.HasDelegate)
        {
            builder.OpenComponent<ToolbarButton>(69);
            builder.AddComponentParameter(70, "data-action", "cookies");
            builder.AddComponentParameter(71, "Icon", "cookie");
            builder.AddComponentParameter(72, "Label", Text["RequestEditor_Cookies"].Value);
            builder.AddComponentParameter(73, "TooltipPlacement", TooltipPlacement.Below);
            builder.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create(this, OnManageCookies));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "request-editor-split");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "request-editor-sections");

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "request-editor-section-tabs");
        builder.OpenComponent<HeaderTabs>(81);
        builder.AddComponentParameter(82, "Id", _tabsId);
        builder.AddComponentParameter(83, "Tabs", Sections);
        builder.AddComponentParameter(84, "Selected", _section);
        // Selecting a tab only changes _section. The next render rebuilds Sections and swaps the
        // panel content.
        builder.AddComponentParameter(85, "SelectedChanged", EventCallback.Factory.Create<string>(this, (string section) => { _section = section; }));
        builder.AddComponentParameter(86, "Label", Text["RequestEditor_Sections"].Value);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "request-editor-section");
        builder.AddAttribute(89, "id", PanelId);
        builder.AddAttribute(90, "role", "tabpanel");
        builder.AddAttribute(91, "aria-label", SectionLabel);
        // Only the selected section's editor is rendered, so switching tabs removes the previous
        // one. Any key not matched below falls through to the parameters section.
        if (_section == ScriptsSection)
        {
            builder.OpenComponent<RequestScriptsEditor>(92);
            builder.AddComponentParameter(93, "PreRequestScript", PreRequestScript);
            builder.AddComponentParameter(94, "PreRequestScriptChanged", EventCallback.Factory.Create<string>(this, PreRequestScriptChanged));
            builder.AddComponentParameter(95, "TestScript", TestScript);
            builder.AddComponentParameter(96, "TestScriptChanged", EventCallback.Factory.Create<string>(this, TestScriptChanged));
            builder.CloseComponent();
        }
        else if (_section == ExtractionsSection)
        {
            builder.OpenComponent<RequestExtractionsEditor>(97);
            builder.AddComponentParameter(98, "Extractions", Extractions);
            builder.AddComponentParameter(99, "ExtractionsChanged", EventCallback.Factory.Create<IReadOnlyList<ExtractionDraft>>(this, ExtractionsChanged));
            builder.AddComponentReferenceCapture(100, value => _extractionsTable = (RequestExtractionsEditor)value);
            builder.CloseComponent();
        }
        else if (_section == AssertionsSection)
        {
            builder.OpenComponent<RequestAssertionsEditor>(101);
            builder.AddComponentParameter(102, "Assertions", Assertions);
            builder.AddComponentParameter(103, "AssertionsChanged", EventCallback.Factory.Create<IReadOnlyList<AssertionDraft>>(this, AssertionsChanged));
            builder.AddComponentParameter(104, "BodySchema", BodySchema);
            builder.AddComponentParameter(105, "Validate", ValidateBody);
            builder.CloseComponent();
        }
        else if (_section == AuthSection)
        {
            builder.OpenComponent<RequestAuthEditor>(106);
            builder.AddComponentParameter(107, "Auth", Auth);
            builder.AddComponentParameter(108, "AuthChanged", EventCallback.Factory.Create<AuthDraft>(this, AuthChanged));
            builder.AddComponentParameter(109, "Inheritable", true);
            builder.AddComponentParameter(110, "Inherited", InheritedAuth);
            builder.AddComponentParameter(111, "OnOpenInheritedOrigin", EventCallback.Factory.Create<Guid?>(this, OnOpenInheritedAuthOrigin));
            // Taken from the header reading, which is built from both Auth and SentAuth, so it
            // follows the current auth choice.
            builder.AddComponentParameter(112, "Overridden", _headersShown.AuthOverridden);
            builder.AddComponentParameter(113, "Refused", AuthRefused);
            builder.AddComponentParameter(114, "Marks", Marks);
            builder.AddComponentParameter(115, "OAuth", OAuth);
            builder.CloseComponent();
        }
        else if (_section == BodySection)
        {
            builder.OpenComponent<RequestBodyEditor>(116);
            builder.AddComponentParameter(117, "Body", Body);
            builder.AddComponentParameter(118, "BodyChanged", EventCallback.Factory.Create<BodyDraft>(this, BodyChanged));
            builder.AddComponentParameter(119, "Schema", BodySchema);
            builder.AddComponentParameter(120, "SchemaChanged", EventCallback.Factory.Create<string?>(this, BodySchemaChanged));
            builder.AddComponentParameter(121, "Validate", ValidateBody);
            builder.AddComponentParameter(122, "Suggest", SuggestProperties);
            builder.AddComponentParameter(123, "GraphQl", GraphQl);
            builder.AddComponentParameter(124, "Marks", Marks);
            builder.AddComponentReferenceCapture(125, value => _bodyEditor = (RequestBodyEditor)value);
            builder.CloseComponent();
        }
        else if (_section == HeadersSection)
        {
            builder.OpenComponent<RequestHeadersSection>(126);
            builder.AddComponentParameter(127, "Headers", Headers);
            builder.AddComponentParameter(128, "HeadersChanged", EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, HeadersChanged));
            builder.AddComponentParameter(129, "Label", Text["RequestEditor_Headers"].Value);
            builder.AddComponentParameter(130, "Checks", _checkHeaders);
            builder.AddComponentParameter(131, "Suggestions", _suggest);
            builder.AddComponentParameter(132, "Marks", Marks);
            builder.AddComponentParameter(133, "Inherited", Inherited);
            builder.AddComponentParameter(134, "Replaced", _headersShown.Replaced);
            builder.AddComponentParameter(135, "OnOpenOrigin", EventCallback.Factory.Create<Guid?>(this, OnOpenInheritedOrigin));
            builder.AddComponentReferenceCapture(136, value => _headersTable = (RequestHeadersSection)value);
            builder.CloseComponent();
        }
        else
        {
            // The path rows come from the parameters reading, and the values are the parent's
            // PathValues.
            builder.OpenComponent<RequestParametersSection>(137);
            builder.AddComponentParameter(138, "Parameters", Parameters);
            builder.AddComponentParameter(139, "ParametersChanged", EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, ParametersChanged));
            builder.AddComponentParameter(140, "PathRows", _parametersShown.PathRows);
            builder.AddComponentParameter(141, "PathValues", PathValues);
            builder.AddComponentParameter(142, "PathValuesChanged", EventCallback.Factory.Create<IReadOnlyList<PathParameterValue>>(this, PathValuesChanged));
            builder.AddComponentParameter(143, "Label", Text["RequestEditor_Parameters"].Value);
            builder.AddComponentParameter(144, "Marks", Marks);
            builder.AddComponentReferenceCapture(145, value => _parametersTable = (RequestParametersSection)value);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The divider and canvas appear only when a Response fragment is given. The canvas size
        // comes from ResponseStyle.
        if (Response is not null)
        {
            builder.AddContent(146, Divider);
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "request-editor-response");
            builder.AddAttribute(149, "id", ResponseId);
            builder.AddAttribute(150, "style", ResponseStyle);
            builder.AddContent(151, Response);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
