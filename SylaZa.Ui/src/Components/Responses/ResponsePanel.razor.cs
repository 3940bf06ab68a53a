using System.Globalization;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Ui.Components.Requests;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Media;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Responses;

/// <summary>
/// The response panel: a tool window whose header holds the views and the summary with the output
/// actions, and the body below it. While a request is in flight the answer before stays, shaded as
/// stale, beneath a loader with the stop the sending offers. Parameters that change nothing skip
/// their render.
/// </summary>
public sealed partial class ResponsePanel : ComponentBase, IAsyncDisposable
{
    /// <summary>How long a sending takes before its loader shows, so a quick answer shows none.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    [Inject] IStringLocalizer<ResponsePanel> Text { get; set; } = null!;

    [Inject] IStringLocalizer<AssertionWording> WordingText { get; set; } = null!;

    /// <summary>
    /// A new wording is made on each access, over the injected localizer.
    /// </summary>
    AssertionWording Wording => new(WordingText);

    [Inject] IStringLocalizer<ScriptWording> ScriptText { get; set; } = null!;

    ScriptWording Scripts => new(ScriptText);

    [Inject] TimeProvider Clock { get; set; } = null!;

    [Inject] Keyboard Keys { get; set; } = null!;

    string SaveShortcut => Keys.Write(ResponseSaveShortcut.Save);

    [Inject] IDispatcher Dispatcher { get; set; } = null!;

    [Inject] Clipboard Clipboard { get; set; } = null!;

    [Inject] SettingsOpening Settings { get; set; } = null!;

    [Inject] WindowNotificationCentre Notifications { get; set; } = null!;

    readonly ObservedState<TransferProgress> _noProgress = new(null);

    /// <summary>
    /// Without a progress state, a state holding null stands in, so the loader reads as sending
    /// with no known total.
    /// </summary>
    ObservedState<TransferProgress> ProgressState => Progress ?? _noProgress;

    /// <summary>The current exchange, or null while nothing has been asked yet.</summary>
    [Parameter]
    public SendAnswer? Answer { get; set; }

    /// <summary>Whether a request is in flight, before what answers it has returned.</summary>
    [Parameter]
    public bool Sending { get; set; }

    /// <summary>
    /// What the sending has received and has left to send. Watching it here keeps the bar moving
    /// on its own, without the panel drawing again.
    /// </summary>
    [Parameter]
    public ObservedState<TransferProgress>? Progress { get; set; }

    /// <summary>Stops the sending, when it can.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>When the shown answer returned, for the one behind a request still in flight.</summary>
    [Parameter]
    public DateTimeOffset? ReceivedAt { get; set; }

    /// <summary>How many of the request's assertions the run checked, when any ran.</summary>
    [Parameter]
    public int AssertionsSent { get; set; }

    /// <summary>Whether the answer was reopened from the history, with the request unchanged since.</summary>
    [Parameter]
    public bool FromHistory { get; set; }

    /// <summary>Goes back to the answer of the last request, when one was sent.</summary>
    [Parameter]
    public EventCallback OnBackToLast { get; set; }

    /// <summary>Saves the shown answer to a file.</summary>
    [Parameter]
    public EventCallback OnSaveToFile { get; set; }

    /// <summary>
    /// Reads an answered response's image at a size for the screen, or null when it is gone from the
    /// store. Not given, an image shows in the code editor, as the body always has.
    /// </summary>
    [Parameter]
    public Func<CancellationToken, Task<ResponseImage?>>? ReadImage { get; set; }

    /// <summary>
    /// Whether a supported body shows as a preview rather than in the code editor, or null for the
    /// preview's own choice. Not given, the panel keeps whichever the reader has chosen since.
    /// </summary>
    [Parameter]
    public bool? Preview { get; set; }

    /// <summary>Told when the reader chooses the preview or the code editor for a supported body.</summary>
    [Parameter]
    public EventCallback<bool> PreviewChanged { get; set; }

    /// <summary>Opens the environments, when a response names one that does not exist.</summary>
    [Parameter]
    public EventCallback OnManageEnvironments { get; set; }

    /// <summary>Adds an assertion to the request, over an exchange that checked none.</summary>
    [Parameter]
    public EventCallback OnAddAssertion { get; set; }

    /// <summary>Adds a variable the request reads back out of a response, over an exchange that named none.</summary>
    [Parameter]
    public EventCallback OnAddExtraction { get; set; }

    const string BodyView = "body";
    const string HeadersView = "headers";
    const string AssertionsView = "assertions";
    const string CookiesView = "cookies";
    const string VariablesView = "variables";
    const string TestsView = "tests";
    const string ConsoleView = "console";
    const string VisualizeView = "visualize";

    const string CodeMode = "code";
    const string PreviewMode = "preview";

    const float LineHeight = 24f;

    /// <summary>
    /// This is 1,310,720 bytes, which SizeSaying words as 1.25 megabytes in the most-shown banner.
    /// </summary>
    const long MostShownBytes = 1280 * 1024;
    /// <summary>
    /// This is 10,485,760 bytes, named in the note for an image that could not be shown.
    /// </summary>
    const long ImageMostBytes = GetResponseImage.MostBytes;

    string _view = BodyView;
    IReadOnlyList<HeaderTabItem> _views = [];

    /// <summary>
    /// Each panel gets its own id, so two panels on a page never share tab and panel ids.
    /// </summary>
    readonly string _tabsId = $"response-views-{Guid.NewGuid():N}";

    readonly CancellationTokenSource _gone = new();

    /// <summary>
    /// Sent requests are told apart by reference, so two equal-valued requests open and close on
    /// their own.
    /// </summary>
    readonly HashSet<ScriptSentRequest> _opened = new(ReferenceEqualityComparer.Instance);

    bool _wasSending;
    bool _loaderShown;
    ITimer? _loader;
    CodeEditorPane? _body;
    SendAnswer? _answerShown;
    bool _savingCutOff;
    bool _stopping;
    bool? _preview;
    bool? _previewGiven;
    ReceivedAnswer? _imageOf;
    ResponseImage? _image;
    bool _imageMissing;
    ScriptVisualization? _visualizationOf;
    byte[]? _visualizationDocument;
    bool _visualizationDrawn;
    byte[]? _previewDocument;
    bool _previewReading;
    bool _previewGone;
    string? _bodyShown;
    int _bodyLength;
    bool _paging;
    bool _bodyGone;
    bool _bodyEnded;
    int _bodyEditor;
    CodeEditorPane? _bodyPagedBy;
    bool _bodyAskedWhilePaging;
    (string? Message, string? Keys) _banner;
    Given? _given;
    bool _skipping;

    ReceivedAnswer? Shown => Answer?.Response;

    string BodyShown => _bodyShown ?? string.Empty;

    EventCallback EndOfThePage => EventCallback.Factory.Create(this, NextPageAsync);

    bool CanSave => Shown is { ShownSize: > 0 } && OnSaveToFile.HasDelegate;

    /// <summary>Disposed once, before the view goes; any read still out is cancelled.</summary>
    public async ValueTask DisposeAsync()
    {
        // The timer goes first so its callback cannot arrive after disposal. The token is
        // cancelled before the source is disposed, so reads still out end through their
        // OperationCanceledException handlers.
        _loader?.Dispose();
        _loader = null;
        await _gone.CancelAsync();
        _gone.Dispose();
    }

    protected override void OnParametersSet()
    {
        // Parameters the same as the last set change nothing on screen, so their render is skipped.
        var given = new Given(Answer, Sending, Progress, ReceivedAt, AssertionsSent, FromHistory, Preview,
            OnBackToLast.HasDelegate, OnSaveToFile.HasDelegate, OnCancel.HasDelegate, ReadImage is not null,
            OnManageEnvironments.HasDelegate, OnAddAssertion.HasDelegate, OnAddExtraction.HasDelegate);
        // The first set always renders, because _given starts null. After that, a set equal to the
        // last one marks the next ShouldRender to be skipped.
        _skipping = _given == given;
        _given = given;

        // A preview choice given anew overrides the one the reader made since.
        if (Preview != _previewGiven) { _previewGiven = Preview; _preview = Preview; }

        // _headerRows starts null, so the very first set counts as a turnover even when Answer is
        // null, and the tables and views get laid out once.
        var turnedOver = !ReferenceEquals(Answer, _answerShown) || _headerRows is null;
        if (turnedOver)
        {
            _answerShown = Answer;
            _savingCutOff = false;

            // An editor that paged in more than its answer came with holds text a new answer must not
            // inherit: a new key mounts a fresh one.
            if (_bodyLength > (_bodyShown?.Length ?? 0))
                _bodyEditor++;

            // The paging count restarts at the text the answer came with. The store is read from
            // this offset onward.
            _bodyShown = Shown?.BodyText;
            _bodyLength = _bodyShown?.Length ?? 0;
            _bodyGone = false;
            _bodyEnded = false;

            _previewDocument = null;
            _previewReading = false;
            _previewGone = false;
            _visualizationDrawn = false;

            _opened.Clear();
            // The banner's words are worked out once per answer, not on every render.
            _banner = BannerOf(Answer);

            LayOutTheTables();
        }

        // A view the answer offers only while it has a response leaves when the response goes, and
        // the body takes its place.
        var noLongerOffered = _view is AssertionsView or VariablesView or TestsView or ConsoleView && Shown is null ||
            _view == VisualizeView && Shown?.Visualization is null;
        if (noLongerOffered)
            _view = BodyView;
        // The tab list is rebuilt whenever the view may have moved, because each tab's Controls
        // depends on which view is shown.
        if (turnedOver || noLongerOffered)
            LayOutTheViews();

        // The loader waits out a quick answer before it shows.
        if (Sending && !_wasSending)
        {
            _loaderShown = false;
            _stopping = false;
            _loader?.Dispose();
            // This is a one-shot timer: it fires once after LoaderDelay and has no period. The
            // callback goes through InvokeAsync so the state is changed on the renderer's context.
            _loader = Clock.CreateTimer(
                _ => InvokeAsync(ShowTheLoader),
                null,
                LoaderDelay,
                Timeout.InfiniteTimeSpan);
        }
        else if (!Sending)
        {
            // Once sending ends, the timer is disposed so no loader shows afterwards, and the
            // stopping mark is reset for the next send.
            _loader?.Dispose();
            _loader = null;
            _loaderShown = false;
            _stopping = false;
        }

        // The last Sending value is kept so the next set can tell a start from a continuation.
        _wasSending = Sending;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Both reads check the current view and answer themselves. Each does nothing unless its
        // view is shown and it has not read for this answer yet.
        await ReadTheImageAsync();
        await ReadTheVisualizationAsync();
    }

    // A render the parameters caused without changing anything is skipped once.
    protected override bool ShouldRender()
    {
        // The flag is cleared as it is read. Only the render that follows this parameter set is
        // skipped; a later StateHasChanged or event still draws.
        var skipped = _skipping;
        _skipping = false;
        return !skipped;
    }

    // A page always has a preview; an image only where there is a way to read it.
    bool HasPreview(ReceivedAnswer response) => response.BodyKind switch
    {
        ResponseBodyKind.Html => true,
        ResponseBodyKind.Image => ReadImage is not null,
        _ => false,
    };

    /// <summary>
    /// Without a choice from the reader, an image previews by default and a page opens in the code
    /// editor.
    /// </summary>
    bool Previewed(ReceivedAnswer response) => HasPreview(response) && (_preview ?? response.BodyKind == ResponseBodyKind.Image);

    void LayOutTheViews()
    {
        // The body and headers tabs are always there. The other tabs need a response.
        List<HeaderTabItem> views =
        [
            new() { Key = BodyView, Label = Text["ResponsePanel_Body"], Controls = ControlsOf(BodyView) },
            new() { Key = HeadersView, Label = Text["ResponsePanel_Headers"], Controls = ControlsOf(HeadersView) },
        ];

        if (Shown is { } response)
            views.AddRange([CookiesTab(response.Cookies), AssertionsTab(response), VariablesTab(response), TestsTab(response), ConsoleTab]);

        if (Shown?.Visualization is not null)
            views.Add(new() { Key = VisualizeView, Label = Text["ResponsePanel_Visualize"], Controls = ControlsOf(VisualizeView) });

        _views = views;
    }

    /// <summary>The shown view's name, for the panel's label.</summary>
    string ViewLabel
    {
        get
        {
            foreach (var view in _views)
            {
                if (view.Key == _view)
                    return view.Label;
            }

            // If the selected key matches no tab, the first tab's label names the panel.
            return _views.Count > 0 ? _views[0].Label : string.Empty;
        }
    }

    string PanelId => _tabsId + "-panel";

    IReadOnlyList<SegmentedOption> BodyModes =>
    [
        new() { Value = CodeMode, Label = Text["ResponsePanel_BodyMode_Code"] },
        new() { Value = PreviewMode, Label = Text["ResponsePanel_BodyMode_Preview"] },
    ];

    async Task SelectAsync(string view)
    {
        _view = view;

        // Only the shown view's tab names the panel it controls.
        LayOutTheViews();

        await ReadTheImageAsync();
        await ReadTheVisualizationAsync();
    }

    // A visualization's document is read once per answer, and only while its view is the shown
    // one. A new visualization lets the last one's document go.
    async Task ReadTheVisualizationAsync()
    {
        var visualization = Shown?.Visualization;
        // A different visualization object drops the document read for the last one, and its
        // drawn-anyway mark.
        if (!ReferenceEquals(visualization, _visualizationOf))
        {
            _visualizationOf = null;
            _visualizationDocument = null;
            _visualizationDrawn = false;
        }

        // _visualizationOf is set before the await. A second call made while the read is out sees
        // it set and does not start another read.
        if (visualization is null || _visualizationOf is not null || _view != VisualizeView)
            return;

        _visualizationOf = visualization;
        byte[]? document;
        try
        {
            document = await Dispatcher.QueryAsync(
                new GetVisualizationDocument(visualization, Text["ResponsePanel_Visualize_Error"]),
                _gone.Token);
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
            return;
        }

        // The reader may have turned to another answer's visualization before the read came back.
        if (ReferenceEquals(_visualizationOf, visualization))
            _visualizationDocument = document;
    }

    // The bytes the preview frame draws: the answer's own when it kept them, or the whole page read
    // on request when the answer was over the preview's limit.
    byte[]? PreviewDocumentOf(ReceivedAnswer response) =>
        response is { HtmlPreviewOverLimit: false, HtmlPreview: var kept } ? kept ?? [] : _previewDocument;

    /// <summary>
    /// With no BodyId there is nothing to read the whole page from, so the preview counts as gone.
    /// </summary>
    bool PreviewGone(ReceivedAnswer response) => _previewGone || response.BodyId is null;

    // Reads the whole page for a preview that was over its limit, when the reader asks for it.
    async Task DrawThePreviewAnywayAsync()
    {
        // There is one read per answer. Nothing is read when one is out, when it came back gone,
        // or when the page is already in.
        if (Shown is not { HtmlPreviewOverLimit: true, BodyId: { } id } response ||
            _previewReading || _previewGone || _previewDocument is not null)
            return;

        _previewReading = true;
        try
        {
            var page = await Dispatcher.QueryAsync(new GetHtmlPreviewDocument(id), _gone.Token);

            // The answer may have turned over before the read came back.
            if (!ReferenceEquals(Shown, response))
                return;

            // The store no longer holding the page marks the preview gone, and the banner then
            // offers only the code.
            _previewDocument = page.Kept ? page.Content : null;
            _previewGone = _previewDocument is null;
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
        }
        finally
        {
            // The reading mark is cleared only for the same answer. A turnover has already reset
            // it for the new one.
            if (ReferenceEquals(Shown, response))
                _previewReading = false;
        }
    }

    Task SeeTheCodeAsync() => ChooseAsync(CodeMode);

    // Draws a visualization past the most a view draws on its own.
    void DrawTheVisualizationAnyway() => _visualizationDrawn = true;

    Task SeeTheBodyAsync() => SelectAsync(BodyView);

    // Reads the next page of the body into the editor once its end comes into view. One read at a
    // time, never past the body's end or a body the store has let go of; an ask that comes while a
    // page is being read is answered once that page is in.
    async Task NextPageAsync()
    {
        // A new editor starts the count again at what it was given.
        if (!ReferenceEquals(_body, _bodyPagedBy))
        {
            _bodyPagedBy = _body;
            _bodyLength = _bodyShown?.Length ?? 0;
            _bodyEnded = false;
            // When the editor changes while a page is read for the old one, the new editor's ask
            // is held and answered once that read ends.
            _bodyAskedWhilePaging = _paging;
        }

        // The guard also stops at BodyTextLength, so a full body never asks the store again.
        if (Shown is not { BodyId: { } id } response ||
            _body is not { } editor ||
            _paging ||
            _bodyGone ||
            _bodyEnded ||
            _bodyLength >= response.BodyTextLength)
            return;

        _paging = true;
        try
        {
            // The offset is the count of characters already in the editor, including the pages
            // appended so far.
            var page = await Dispatcher.QueryAsync(new GetResponseBodyPage(id, _bodyLength), _gone.Token);

            // The reader may have left before the page came back, or the answer turned over.
            if (!ReferenceEquals(Shown, response) || !ReferenceEquals(_body, editor))
                return;

            // A page the store no longer keeps ends paging for this answer, and the body-gone
            // banner shows.
            if (!page.Kept)
            {
                _bodyGone = true;
                return;
            }

            _bodyEnded = page.Last;
            if (page.Text is { Length: > 0 } next)
            {
                await editor.AppendAsync(next, _gone.Token);
                _bodyLength += next.Length;
            }
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
        }
        finally
        {
            // The paging mark is cleared before any queued ask is answered, or the recursive call
            // would return at the guard.
            _paging = false;

            // An ask that came while this page was read is answered now, past the same guard.
            if (_bodyAskedWhilePaging && !_gone.IsCancellationRequested)
            {
                _bodyAskedWhilePaging = false;
                await NextPageAsync();
            }
        }
    }

    /// <summary>Opens one sent exchange's details, or closes them when already open.</summary>
    void Toggle(ScriptSentRequest sent)
    {
        // Remove returns false when the item was absent, so one call either opens or closes.
        if (!_opened.Remove(sent))
            _opened.Add(sent);
    }

    // Virtualize takes a collection; a list that is not one is copied.
    static System.Collections.Generic.ICollection<T> InView<T>(IReadOnlyList<T> lines) =>
        lines as System.Collections.Generic.ICollection<T> ?? [.. lines];

    async Task ChooseAsync(string mode)
    {
        _preview = mode == PreviewMode;
        // The choice is kept locally before the parent hears of it. This holds even where the
        // parent passes no Preview back.
        await PreviewChanged.InvokeAsync(_preview.Value);

        // Turning to the preview may need the image read.
        await ReadTheImageAsync();
    }

    // The image a preview draws is read once per answer, and let go when the answer turns over. An
    // image cut short, or one with no way to read it, is not read.
    async Task ReadTheImageAsync()
    {
        if (!ReferenceEquals(Shown, _imageOf))
        {
            _imageOf = null;
            _image = null;
            _imageMissing = false;
        }

        // An image is read only in the body view, only when previewed, and only once per answer. A
        // truncated image is never read, because its banner shows instead.
        if (Shown is not { } response || _imageOf is not null || ReadImage is null ||
            _view != BodyView || response.BodyKind != ResponseBodyKind.Image || response.Truncated ||
            !Previewed(response))
            return;

        // The answer is marked before the await, so repeated calls while the read is out do not
        // read it again.
        _imageOf = response;
        ResponseImage? image;
        try
        {
            image = await ReadImage(_gone.Token);
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
            return;
        }

        // The answer may have turned over before the read came back.
        if (!ReferenceEquals(Shown, response))
            return;

        // A null image is one gone from the store, and the panel shows the unavailable note.
        _image = image;
        _imageMissing = image is null;
    }

    // The image's dimensions beside its size, or the size alone when they are not known.
    string ImageHint(ResponseImage? image, ReceivedAnswer response) =>
        image is { Width: { } width, Height: { } height }
            ? Text["ResponsePanel_Image_Dimensions", width, height, Size(response.Size)]
            : Size(response.Size);

    void ShowTheLoader()
    {
        // The timer can fire after the sending has already ended. In that case it shows nothing.
        if (!Sending)
            return;

        _loaderShown = true;
        StateHasChanged();
    }

    // What the transfer line says: the direction under way, and the count against its total when
    // the total is known.
    Said ProgressSaying(TransferProgress? progress) => progress switch
    {
        { Receiving: true, ToReceive: { } toReceive } => new("ResponsePanel_Receiving_Of", Size(progress.Received), Size(toReceive)),
        { Receiving: true } => new("ResponsePanel_Receiving", Size(progress.Received)),
        { ToSend: > 0 and var toSend } => new("ResponsePanel_Sending_Of", Size(progress.Sent), Size(toSend)),
        _ => new("ResponsePanel_Sending"),
    };

    // The bar's value for the direction under way: null while its total is not known, so the bar
    // runs indeterminate.
    static double? ProgressValue(TransferProgress? progress) => progress switch
    {
        { Receiving: true, ToReceive: > 0 } => progress.Received,
        { Receiving: true } => null,
        { ToSend: > 0 } => progress.Sent,
        _ => null,
    };

    /// <summary>
    /// While the total is unknown, the value is null and the bar runs indeterminate. The 100 only
    /// keeps the maximum positive.
    /// </summary>
    static double ProgressMaximum(TransferProgress? progress) => progress switch
    {
        { Receiving: true, ToReceive: > 0 and var toReceive } => toReceive,
        { Receiving: true } => 100,
        { ToSend: > 0 and var toSend } => toSend,
        _ => 100,
    };

    // The stop the loader offers, absent where the sending offers none.
    EventCallback Stop => OnCancel.HasDelegate ? EventCallback.Factory.Create(this, StopAsync) : default;

    Task StopAsync()
    {
        _stopping = true;
        // The stopping mark shows on the bar at once. It is cleared only when Sending ends.
        return OnCancel.InvokeAsync();
    }

    // Says how much of the body is shown, when not all of it is.
    string PartOf(ReceivedAnswer response) => PartSaying(response).In(Text);

    /// <summary>
    /// A body cut short names what was kept; the whole size is not known then. Otherwise the note
    /// names what is shown and what is left. For example, 1000 of 3000 bytes shown leaves 2000.
    /// </summary>
    Said PartSaying(ReceivedAnswer response) => response.Truncated
        ? new("ResponsePanel_CutOff", Size(response.ShownSize))
        : new("ResponsePanel_Truncated", Size(response.ShownSize), Size(response.Size - response.ShownSize));

    // A body past the most the editor shows says so, and names the save that keeps all of it.
    bool PastTheMostShown(ReceivedAnswer response) => response.BodyTextPastTheMostShown && InTheEditor(response);

    /// <summary>
    /// There are three wordings: the whole body was kept, more was kept than shown, or the body was
    /// cut short.
    /// </summary>
    Said MostShownSaying(ReceivedAnswer response) => !response.Truncated
        ? response.Size <= response.ShownSize
            ? new("ResponsePanel_MostShown", Size(MostShownBytes), Size(response.ShownSize))
            : new("ResponsePanel_MostShown_Truncated", Size(MostShownBytes), Size(response.Size), Size(response.ShownSize))
        : new("ResponsePanel_MostShown_CutOff", Size(MostShownBytes), Size(response.ShownSize));

    string Duration(TimeSpan duration) => DurationSaying(duration).In(Text);

    /// <summary>
    /// At one second and above the duration is given in seconds: 1500 ms gives 1.5. Below that it
    /// is rounded milliseconds: 999.6 ms gives 1000.
    /// </summary>
    static Said DurationSaying(TimeSpan duration) => duration >= TimeSpan.FromSeconds(1)
        ? new("ResponsePanel_Duration_Seconds", duration.TotalSeconds)
        : new("ResponsePanel_Duration_Milliseconds", Math.Round(duration.TotalMilliseconds));

    string Size(long bytes) => SizeSaying(bytes).In(Text);

    /// <summary>
    /// The size is in powers of 1024. For example, 1536 bytes gives 1.5 kilobytes, and 1,310,720
    /// bytes gives 1.25 megabytes.
    /// </summary>
    static Said SizeSaying(long bytes) => bytes switch
    {
        < 1024 => new("ResponsePanel_Size_Bytes", bytes),
        < 1024 * 1024 => new("ResponsePanel_Size_Kilobytes", bytes / 1024.0),
        < 1024 * 1024 * 1024 => new("ResponsePanel_Size_Megabytes", bytes / (1024.0 * 1024)),
        _ => new("ResponsePanel_Size_Gigabytes", bytes / (1024.0 * 1024 * 1024)),
    };

    string TitleOf(ReceivedAnswer response) =>
        ReceivedAt is { } received
            ? $"{StatusOf(response)}\n{Text["ResponsePanel_ReceivedAt", Instant(received)]}"
            : StatusOf(response);

    /// <summary>
    /// Without a reason phrase the status is the bare code, written in invariant digits.
    /// </summary>
    string StatusOf(ReceivedAnswer response) =>
        response.ReasonPhrase is { Length: > 0 } reason
            ? Text["ResponsePanel_Status", response.StatusCode, reason]
            : response.StatusCode.ToString(CultureInfo.InvariantCulture);

    // A client certificate the send could not use, named with the host it was bound for and the
    // file it came from, since that file is where the fix is made.
    static Said ClientCertificateFailureOf(FailedAnswer failure) => (failure.Host ?? string.Empty, failure.File ?? string.Empty) switch
    {
        var (host, file) => failure.ClientCertificateRefusal switch
        {
            TlsMaterialRefusal.FileMissing => new("ResponsePanel_Failure_ClientCertificate_FileMissing", host, file),
            TlsMaterialRefusal.FileUnreadable => new("ResponsePanel_Failure_ClientCertificate_FileUnreadable", host, file),
            TlsMaterialRefusal.NoCertificate => new("ResponsePanel_Failure_ClientCertificate_NoCertificate", host, file),
            TlsMaterialRefusal.KeyDoesNotMatch => new("ResponsePanel_Failure_ClientCertificate_KeyDoesNotMatch", host, file),
            TlsMaterialRefusal.KeyNotEncrypted => new("ResponsePanel_Failure_ClientCertificate_KeyNotEncrypted", host, file),
            _ => new("ResponsePanel_Failure_ClientCertificate_PasswordRefused", host, file),
        },
    };

    // A trust-authority file the send could not use, named by its file.
    static Said AuthorityFailureOf(FailedAnswer failure) => (failure.File ?? string.Empty) switch
    {
        var file => failure.AuthorityRefusal switch
        {
            TlsMaterialRefusal.FileMissing => new("ResponsePanel_Failure_Authority_FileMissing", file),
            TlsMaterialRefusal.FileUnreadable => new("ResponsePanel_Failure_Authority_FileUnreadable", file),
            _ => new("ResponsePanel_Failure_Authority_NoCertificate", file),
        },
    };

    // A request a script sent, in one line: where it went, then its status and time, its failure,
    // or why it was refused.
    string SentSummaryOf(ScriptSentRequest? sent) =>
        $"{Text["ResponsePanel_Console_Sent", sent?.Method ?? string.Empty, sent?.Url ?? string.Empty]} {
            sent switch
            {
                { StatusCode: { } status, Duration: { } duration } =>
                    Text["ResponsePanel_Console_Sent_Status", status, Math.Round(duration.TotalMilliseconds)].Value,
                { Failure: { } failure } => FailureOf(failure),
                { Refusal: { } refusal } => Scripts.Of(refusal),
                _ => string.Empty,
            }}".TrimEnd();

    // The keys a sent request's summary names. Only a failure or a refusal carries any.
    string? SentKeysOf(ScriptSentRequest? sent) => sent switch
    {
        { StatusCode: null, Failure: { } failure } => Said.KeysOf(FailureSaying(failure)),
        { StatusCode: null, Refusal: { } refusal } => Scripts.KeysOf(refusal),
        _ => null,
    };

    /// <summary>
    /// Without a wording of its own, a failure shows its message, or empty text.
    /// </summary>
    string FailureOf(FailedAnswer failure) =>
        FailureSaying(failure)?.In(Text) ?? failure.Message ?? string.Empty;

    // Why a send failed, in the reader's words, or null where only the failure's own message says it.
    Said? FailureSaying(FailedAnswer failure) => failure.Reason switch
    {
        SendFailureReason.HostNotFound => new("ResponsePanel_Failure_HostNotFound", failure.Host ?? string.Empty),

        // The port beside the host, since two servers on one host are told apart by it.
        SendFailureReason.ConnectionRefused =>
            new("ResponsePanel_Failure_ConnectionRefused", failure.Host ?? string.Empty, failure.Port ?? 0),

        SendFailureReason.TlsRejected =>
            new("ResponsePanel_Failure_TlsRejected", failure.Host ?? string.Empty, (failure.Detail ?? string.Empty).TrimEnd('.', ' ')),

        // A root nobody trusts is said plainly, by whether only the chosen authorities were asked.
        SendFailureReason.Certificate when failure.RootUntrusted == true =>
            new(failure.AuthoritiesOnly == true
                ? "ResponsePanel_Failure_Certificate_RootNotAmongTheAuthorities"
                : "ResponsePanel_Failure_Certificate_RootTrustedByNone"),

        SendFailureReason.Certificate =>
            new("ResponsePanel_Failure_Certificate", (failure.Detail ?? string.Empty).TrimEnd('.', ' ')),

        SendFailureReason.TimedOut =>
            new("ResponsePanel_Failure_TimedOut", (failure.After ?? TimeSpan.Zero).TotalSeconds),

        SendFailureReason.Cancelled => new("ResponsePanel_Failure_Cancelled"),

        SendFailureReason.Stalled =>
            new("ResponsePanel_Failure_Stalled", Size(failure.Received ?? 0), (failure.After ?? TimeSpan.Zero).TotalSeconds),

        SendFailureReason.TooManyRedirects when failure.RedirectLimit is { } limit =>
            new("ResponsePanel_Failure_TooManyRedirects", limit),

        SendFailureReason.ClientCertificate => ClientCertificateFailureOf(failure),

        SendFailureReason.Authority => AuthorityFailureOf(failure),

        _ => null,
    };

    /// <summary>The banner's words, and the key those words can be recovered from, as one.</summary>
    (string? Message, string? Keys) BannerOf(SendAnswer? answer) => answer switch
    {
        { Response: not null } => (null, null),
        { Failure: { } failure } => (FailureOf(failure), Said.KeysOf(FailureSaying(failure))),
        { Variables: { } refused } => (VariableRefusalWording.Of(Text, refused), VariableRefusalWording.KeysOf(refused)),
        _ => (null, null),
    };

    /// <summary>Whether the shown response's body shows in the code editor.</summary>
    bool InTheEditor(ReceivedAnswer response) => response.BodyKind switch
    {
        ResponseBodyKind.Json or ResponseBodyKind.Xml or ResponseBodyKind.Text => true,

        // The preview stands in place of the editor for a supported body.
        ResponseBodyKind.Html => !Previewed(response),
        ResponseBodyKind.Image => response.BodyText is not null && !Previewed(response),
        _ => false,
    };

    async Task SaveToFileAsync()
    {
        // This is also reached through the save shortcut, which is wired on every part of the
        // panel, so the check is repeated here.
        if (!CanSave)
            return;

        // A body cut short saves only what was kept, and the banner says so.
        if (Shown is { Truncated: true })
        {
            _savingCutOff = true;
            StateHasChanged();
        }

        await OnSaveToFile.InvokeAsync();
    }

    // Copies the whole body, read to its end from the store where the answer kept it there.
    async Task CopyAsync()
    {
        if (Shown is not { BodyText: { } text } response)
            return;

        // The token is taken once, so the catch below matches the same token the calls were given.
        var token = _gone.Token;
        try
        {
            if (response.BodyId is { } id)
            {
                // Where the body has a store id, the whole text is read from offset 0 to the end,
                // not only the pages already shown.
                var page = await Dispatcher.QueryAsync(new GetResponseBodyPage(id, 0) { ToTheEnd = true }, token);
                if (page is not { Kept: true, Text: { } whole })
                {
                    // A body the store has let go of also sets the body-gone banner in the body
                    // view.
                    _bodyGone = true;
                    Notify("ResponsePanel_CopyGone");
                    return;
                }

                text = whole;
            }

            if (!await Clipboard.WriteAsync(text, token))
                Notify("ResponsePanel_CopyFailed");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// The localization key goes as the message and its localized text as the title. The key is
    /// empty.
    /// </summary>
    void Notify(string message) =>
        Notifications.Show(new NotificationItem
        {
            Key = string.Empty,
            Message = message,
            Kind = NotificationKind.Error,
            Title = Text[message],
        });

    IReadOnlyList<DataColumn> HeaderColumns =>
    [
        new()
        {
            Label = Text["ResponsePanel_HeaderName"],
            Width = "40%",
        },
        new() { Label = Text["ResponsePanel_HeaderValue"] },
    ];

    IReadOnlyList<DataColumn> CookieColumns =>
    [
        new()
        {
            Label = Text["ResponsePanel_CookieName"],
            Width = "18%",
        },
        new() { Label = Text["ResponsePanel_CookieValue"] },
        new()
        {
            Label = Text["ResponsePanel_CookieDomain"],
            Width = "20%",
        },
        new()
        {
            Label = Text["ResponsePanel_CookiePath"],
            Width = "12%",
        },
        new()
        {
            Label = Text["ResponsePanel_CookieExpires"],
            Width = "18%",
        },
    ];

    /// <summary>The request-send shortcut, written as this platform writes its keys.</summary>
    string SendShortcut => Keys.Write(RequestShortcuts.Send);

    /// <summary>The header rows, rebuilt only with a new response.</summary>
    TableRows<ReceivedHeaderRow> _headerRows = null!;
    TableRows<ReceivedCookieRow> _cookieRows = null!;

    void LayOutTheTables()
    {
        // Rows are keyed by their index, since two headers can share a name.
        _headerRows = TableRows<ReceivedHeaderRow>.Of(
            (Shown?.Headers ?? [])
            .Select((header, at) => new ReceivedHeaderRow(at, header.Name, header.Value)),
            row => row.At.ToString(CultureInfo.InvariantCulture));

        _cookieRows = TableRows<ReceivedCookieRow>.Of(
            (Shown?.Cookies ?? [])
            .Select((cookie, at) => new ReceivedCookieRow(at, cookie)),
            row => row.At.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>The status line's tone, by the status code's class.</summary>
    internal static string ToneOf(int code) => (code / 100) switch
    {
        2 => "success",
        3 => "link",
        4 => "warning",
        5 => "error",
        _ => "plain",
    };

    /// <summary>A view's panel id, given only to the view whose panel is up.</summary>
    string? ControlsOf(string view) => view == _view ? PanelId : null;

    HeaderTabItem CookiesTab(IReadOnlyList<SylaZa.Contracts.Cookies.CookieEntry> cookies) => new()
    {
        Key = CookiesView,
        Label = cookies.Count == 0 ? Text["ResponsePanel_Cookies"] : Text["ResponsePanel_Cookies_Counted", cookies.Count],
        Controls = ControlsOf(CookiesView),
        Attributes = new Dictionary<string, object> { ["data-count"] = Number(cookies.Count) },
    };

    /// <summary>The plain counts a passed-and-total view names itself by.</summary>
    static Dictionary<string, object> PassedOf(int passed, int total) => new()
    {
        ["data-passed"] = Number(passed),
        ["data-total"] = Number(total),
    };

    static string Number(long number) => number.ToString(CultureInfo.InvariantCulture);

    /// <summary>The moment in the client's time zone, to the minute.</summary>
    static string Instant(DateTimeOffset instant) =>
        instant.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

    string ExpiryOf(SylaZa.Contracts.Cookies.CookieEntry cookie) => cookie.Expires is { } expires
        ? expires.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
        : Text["ResponsePanel_CookieSession"];

    HeaderTabItem AssertionsTab(ReceivedAnswer response)
    {
        var passed = response.AssertionsPassed;
        var total = response.Assertions.Count;

        // With no assertions, the counts are written as zeros so the tab still carries both
        // counts.
        if (total is 0)
            return new()
            {
                Key = AssertionsView,
                Label = Text["ResponsePanel_Assertions"],
                Controls = ControlsOf(AssertionsView),

                // Nothing counted: the zeros say so rather than leaving the counts out.
                Attributes = PassedOf(0, 0),
            };

        return new()
        {
            Key = AssertionsView,
            Label = Text["ResponsePanel_Assertions_Counted", passed, total],
            Controls = ControlsOf(AssertionsView),
            Invalid = passed < total,
            Attributes = PassedOf(passed, total),
        };
    }

    /// <summary>The post-send tests' tab, counted the way the assertions' is.</summary>
    HeaderTabItem TestsTab(ReceivedAnswer response)
    {
        var passed = response.TestsPassed;
        var total = response.Tests.Count;

        if (total is 0)
            return new()
            {
                Key = TestsView,
                Label = Text["ResponsePanel_Tests"],
                Controls = ControlsOf(TestsView),
                Attributes = PassedOf(0, 0),
            };

        return new()
        {
            Key = TestsView,
            Label = Text["ResponsePanel_Tests_Counted", passed, total],
            Controls = ControlsOf(TestsView),
            Invalid = passed < total,
            Attributes = PassedOf(passed, total),
        };
    }

    /// <summary>The console's tab, there for every response.</summary>
    HeaderTabItem ConsoleTab => new()
    {
        Key = ConsoleView,
        Label = Text["ResponsePanel_Console"],
        Controls = ControlsOf(ConsoleView),
    };

    HeaderTabItem VariablesTab(ReceivedAnswer response) => new()
    {
        Key = VariablesView,
        Label = Text["ResponsePanel_Variables"],
        Controls = ControlsOf(VariablesView),

        // A variable that could not be saved marks the tab.
        Invalid = response.ExtractionsFailed,
    };

    /// <summary>Where a saved variable landed: the named environment, or the collection.</summary>
    string SavedInOf(ExtractionOutcome outcome) => outcome.EnvironmentName is { } name
        ? Text["ResponsePanel_Variable_InEnvironment", name]
        : Text["ResponsePanel_Variable_InCollection"];

    /// <summary>Why a variable was not saved.</summary>
    string ReasonOf(ExtractionOutcome outcome) => ReasonSaying(outcome).In(Text);

    /// <summary>Why a variable was not saved, with the key its words come from.</summary>
    static Said ReasonSaying(ExtractionOutcome outcome) => outcome.Reason switch
    {
        ExtractionReason.InvalidVariableName => new Said("ResponsePanel_Variable_InvalidVariableName"),
        ExtractionReason.BodyNotJson => new Said("ResponsePanel_Variable_BodyNotJson"),
        ExtractionReason.InvalidJsonPath => new Said("ResponsePanel_Variable_InvalidJsonPath", outcome.Extraction.Selector),
        ExtractionReason.PathNotFound => new Said("ResponsePanel_Variable_PathNotFound", outcome.Extraction.Selector),
        ExtractionReason.HeaderNotFound => new Said("ResponsePanel_Variable_HeaderNotFound", outcome.Extraction.Selector),
        ExtractionReason.InvalidExpression => new Said("ResponsePanel_Variable_InvalidExpression", outcome.Extraction.Expression),
        ExtractionReason.ExpressionNotMatched => new Said("ResponsePanel_Variable_ExpressionNotMatched", outcome.Extraction.Expression),
        ExtractionReason.ExpressionTimedOut => new Said("ResponsePanel_Variable_ExpressionTimedOut", outcome.Extraction.Expression),
        ExtractionReason.SecretRefused => new Said("ResponsePanel_Variable_SecretRefused"),
        _ => new Said("ResponsePanel_Variable_NotSaved"),
    };

    /// <summary>
    /// The origin's kind name is lowercased for the data attribute.
    /// </summary>
    static string OriginOf(ScriptOrigin origin) => origin.Kind.ToString().ToLowerInvariant();

    static string ScopeOf(ExtractionOutcome outcome) => outcome.EnvironmentName is null ? "collection" : "environment";

    /// <summary>What an outcome is worth saying beyond pass or fail.</summary>
    string DetailOf(AssertionOutcome outcome) => DetailSaying(outcome)?.In(Text) ?? string.Empty;

    /// <summary>What an outcome is worth saying beyond pass or fail, with the key its words come from.</summary>
    static Said? DetailSaying(AssertionOutcome outcome)
    {
        Said? reasonSaid = outcome.Reason switch
        {
            AssertionReason.BodyNotJson => new Said("ResponsePanel_Assertion_BodyNotJson"),
            AssertionReason.InvalidJsonPath => new Said("ResponsePanel_Assertion_InvalidJsonPath"),
            AssertionReason.ExpectedNotNumber => new Said("ResponsePanel_Assertion_ExpectedNotNumber"),
            AssertionReason.InvalidSchema => new Said("ResponsePanel_Assertion_InvalidSchema"),
            AssertionReason.BodyNotXml => new Said("ResponsePanel_Assertion_BodyNotXml"),

            // A detail the check's own library wrote already says what was wrong.
            AssertionReason.InvalidXPath when outcome.Message is { Length: > 0 } detail
                => new Said("ResponsePanel_Assertion_InvalidXPath_Message", detail),
            AssertionReason.InvalidXPath => new Said("ResponsePanel_Assertion_InvalidXPath"),
            AssertionReason.InvalidExpression => new Said("ResponsePanel_Assertion_InvalidExpression"),
            AssertionReason.ExpressionTimedOut => new Said("ResponsePanel_Assertion_ExpressionTimedOut"),
            _ => null,
        };

        if (reasonSaid is not null)
            return reasonSaid;

        // A schema check that failed says how many errors it found; the panel's list carries the
        // whole of them under this line.
        if (outcome.Assertion.Subject == AssertionSubject.JsonSchema)
            return outcome.SchemaErrors.Count switch
            {
                0 => null,
                1 => new Said("ResponsePanel_Assertion_SchemaErrors_One"),
                int more => new Said("ResponsePanel_Assertion_SchemaErrors_Many", more),
            };

        // Failing any reason or schema error, the actual value is named. A response-time check
        // words it in milliseconds.
        return outcome.Actual switch
        {
            null => new Said("ResponsePanel_Assertion_ActualNone"),
            { } actual when outcome.Assertion.Subject == AssertionSubject.Duration =>
                new Said("ResponsePanel_Assertion_ActualMilliseconds", actual),
            { } actual => new Said("ResponsePanel_Assertion_Actual", actual),
        };
    }

    // The parameters as last given. The answer and its progress compare by reference.
    private sealed record Given(
        SendAnswer? Answer,
        bool Sending,
        ObservedState<TransferProgress>? Progress,
        DateTimeOffset? ReceivedAt,
        int AssertionsSent,
        bool FromHistory,
        bool? Preview,
        bool BacksToLast,
        bool Saves,
        bool Cancels,
        bool ReadsImages,
        bool ManagesEnvironments,
        bool AddsAssertions,
        bool AddsExtractions)
    {
        /// <summary>
        /// Equals is written out so that the answer and its progress compare by reference rather
        /// than by a record's value equality. A new answer object always counts as a change, even
        /// when it holds the same values.
        /// </summary>
        public bool Equals(Given? other) =>
            other is not null &&
            ReferenceEquals(Answer, other.Answer) &&
            Sending == other.Sending &&
            ReferenceEquals(Progress, other.Progress) &&
            ReceivedAt == other.ReceivedAt &&
            AssertionsSent == other.AssertionsSent &&
            FromHistory == other.FromHistory &&
            Preview == other.Preview &&
            BacksToLast == other.BacksToLast &&
            Saves == other.Saves &&
            Cancels == other.Cancels &&
            ReadsImages == other.ReadsImages &&
            ManagesEnvironments == other.ManagesEnvironments &&
            AddsAssertions == other.AddsAssertions &&
            AddsExtractions == other.AddsExtractions;

        /// <summary>
        /// Only the value fields feed the hash. The answer and progress compare by reference in
        /// Equals, so two equal Givens always share these five values and the hash stays consistent
        /// with Equals.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Sending, ReceivedAt, AssertionsSent, FromHistory, Preview);
    }
}
