/*
 * Renders one tab of the collection screen as one of three things: a scope settings editor, a
 * read-only history entry, or the full request editor with its response panel. The component
 * registers with its owner when created and unregisters when disposed. Before the request editor
 * is shown, it reads the parameter, header and extraction sections through the dispatcher,
 * skipping any that the readings cache already holds, and only then marks the editor as shown.
 * Each parameter update works out a quiet flag, which the next ShouldRender consumes to skip one
 * render. After each render it reports its group and editor references to the owner. Every edit
 * goes back to the owner keyed by the tab id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Application.Extraction;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

// One request in the tab. They all stay on the screen, only the selected one is shown.
public sealed class CollectionTabPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Sends the three section queries when the readings cache has no answer yet.
    /// </summary>
    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// Cache checked before each section query and filled after it, so tabs with the same inputs
    /// reuse one answer.
    /// </summary>
    [Inject]
    private EditorReadings Readings { get; set; } = null!;

    /// <summary>
    /// Screen that receives every edit, plus the Entered, Left, Shows and TabDrawn calls this panel
    /// makes.
    /// </summary>
    [Parameter, EditorRequired]
    public required CollectionScreen Owner { get; set; }

    // What gets drawn of the tab, the hidden flag and the group that says how tall the
    // response is, handed in by the screen and never touched here.
    [Parameter, EditorRequired]
    public required EditorPanel<OpenRequest> Panel { get; set; }

    /// <summary>
    /// Looked up for the banner text and the splitter label.
    /// </summary>
    [Inject]
    private IStringLocalizer<CollectionScreen> Text { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture in DrawTheEditor, so it stays null until the editor has been
    /// rendered once.
    /// </summary>
    private RequestEditor? _editor;

    /// <summary>
    /// Set by the reference capture in DrawTheSettings and handed to the owner after each visible
    /// render.
    /// </summary>
    private ScopeSettingsEditor? _settingsEditor;

    /// <summary>
    /// The panel from the previous parameter update, kept only to compare with the next one.
    /// </summary>
    private EditorPanel<OpenRequest>? _seen;

    /// <summary>
    /// Written in OnParametersSet and cleared by the first ShouldRender that reads it, so it skips
    /// at most one render.
    /// </summary>
    private bool _quiet;

    /// <summary>
    /// True once the sections are read for a visible editor tab. It stays true until the tab is
    /// hidden or becomes a settings or history tab, so later updates don't read again.
    /// </summary>
    private bool _editorShown;

    /// <summary>
    /// Worked out after each render and read through DrewItsTabIn.
    /// </summary>
    private bool _tabDrawn;

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's context, so the owner can call this from
    /// any thread.
    /// </summary>
    public Task RedrawAsync() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Pairs with Entered in OnInitialized, so the owner drops this panel when it leaves the render
    /// tree.
    /// </summary>
    public void Dispose() => Owner.Left(this);

    /// <summary>
    /// True only if the last render drew content, the panel is still visible, and it belongs to the
    /// given group.
    /// </summary>
    internal bool DrewItsTabIn(int group)
        => _tabDrawn && !Panel.Hidden && Panel.Group == group;

    /// <summary>
    /// Registers with the owner before the first render.
    /// </summary>
    protected override void OnInitialized()
        => Owner.Entered(this);

    /// <summary>
    /// A render is skipped only when visibility, group and id are unchanged, the tab says only the
    /// body changed, and the new body is the very object the editor already holds as its typed
    /// body. In that case the change came from the editor itself, and a render would only hand the
    /// editor the body it already has.
    /// </summary>
    protected override void OnParametersSet()
    {
        // The previous panel is read before it is overwritten. On the first call it is null, so
        // the first update is never quiet.
        var previous = _seen;
        _seen = Panel;
        _quiet = previous is not null
            && previous.Hidden == Panel.Hidden
            && previous.Group == Panel.Group
            && previous.Id == Panel.Id
            && _editor?.TypedBody is { } typed
            && ReferenceEquals(Panel.Tab.Draft.Body, typed)
            && Panel.Tab.OnlyTheBodyChangedSince(previous.Tab);
    }

    /// <summary>
    /// Hidden, settings and history tabs clear the shown flag, so the sections are read again when
    /// the editor comes back.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var tab = Panel.Tab;
        if (Panel.Hidden || tab.IsSettings || tab.OfHistory)
        {
            _editorShown = false;
            return;
        }

        if (_editorShown) return; // Same page again, the same sections are on it.

        // Each section is queried only when Readings has no entry for these exact inputs.
        // Otherwise it counts as a completed task, and the missing reads run at the same time.
        var draft = tab.Draft;
        var parameters = Readings.ParametersOf(
            draft.Url, draft.PathValues, draft.Parameters) is not null
            ? Task.CompletedTask
            : ReadTheParametersAsync(draft);
        // The header query covers the draft headers, the inherited ones and the auth that will
        // actually be sent, as worked out by RequestEditor.SentBy from the draft auth and the
        // inherited auth.
        var asked = new GetHeadersSection(
            draft.Headers, tab.Inherited, draft.Auth, RequestEditor.SentBy(draft.Auth, tab.InheritedAuth));
        var headers = Readings.HeadersOf(asked) is not null
            ? Task.CompletedTask
            : ReadTheHeadersAsync(asked);
        var extractions = Readings.ExtractionsOf(draft.Extractions) is not null
            ? Task.CompletedTask
            : ReadTheExtractionsAsync(draft.Extractions);
        // If any query throws, WhenAll rethrows here and the shown flag stays false, so the editor
        // is not drawn.
        await Task.WhenAll(parameters, headers, extractions);
        // Panel is read again after the await because new parameters may have arrived meanwhile.
        // If the tab was hidden during the reads, the editor stays unshown.
        _editorShown = !Panel.Hidden;
    }

    /// <summary>
    /// Stores the answer under the same url, path values and parameters that ParametersOf is
    /// checked with, so the next check finds it.
    /// </summary>
    private async Task ReadTheParametersAsync(SylaZa.Contracts.Requests.RequestDraft draft)
    {
        var asked = new GetParametersSection(draft.Url, draft.PathValues, draft.Parameters);
        var sections = await Dispatcher.QueryAsync(asked);
        Readings.KeepParameters(draft.Url, draft.PathValues, draft.Parameters, sections);
    }

    /// <summary>
    /// The whole query object is the cache key for headers, the same one HeadersOf is asked with.
    /// </summary>
    private async Task ReadTheHeadersAsync(GetHeadersSection asked)
    {
        var sections = await Dispatcher.QueryAsync(asked);
        Readings.KeepHeaders(asked, sections);
    }

    /// <summary>
    /// The extraction drafts list is both the query input and the cache key.
    /// </summary>
    private async Task ReadTheExtractionsAsync(IReadOnlyList<SylaZa.Contracts.Extraction.ExtractionDraft> extractions)
    {
        var asked = new GetExtractionsSection(extractions);
        var sections = await Dispatcher.QueryAsync(asked);
        Readings.KeepExtractions(extractions, sections);
    }

    /// <summary>
    /// The flag is read and cleared in one step, so only the render right after a quiet update is
    /// skipped and later StateHasChanged calls render normally.
    /// </summary>
    protected override bool ShouldRender()
    {
        var quiet = _quiet;
        _quiet = false;
        return !quiet;
    }

    /// <summary>
    /// A hidden tab reports nothing to the owner and counts as not drawn.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (Panel.Hidden)
        {
            _tabDrawn = false;
            return;
        }

        // Called on every visible render, so the owner always has the current editor references
        // for this group.
        Owner.Shows(Panel.Group, _editor, _settingsEditor);
        var tab = Panel.Tab;
        // Settings and history tabs count as drawn at once. An editor tab counts only once its
        // sections are ready, because until then it renders an empty div.
        _tabDrawn = tab.IsSettings || tab.OfHistory || _editorShown;
        if (_tabDrawn)
            Owner.TabDrawn();
    }

    /// <summary>
    /// The outer div is always emitted, even when hidden or still loading. Settings wins over
    /// history, and history wins over the editor.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "collection-request");
        if (!Panel.Hidden && Panel.Tab.IsSettings)
            DrawTheSettings(builder);
        else if (!Panel.Hidden && Panel.Tab.OfHistory)
            DrawTheHistoryRead(builder);
        else if (!Panel.Hidden && _editorShown)
            DrawTheEditor(builder);
        builder.CloseElement();
    }

    /// <summary>
    /// The scope id is captured when drawing, so a settings change goes to the scope this tab
    /// showed at that render.
    /// </summary>
    private void DrawTheSettings(RenderTreeBuilder builder)
    {
        var scope = Panel.Tab;
        builder.OpenComponent<ScopeSettingsEditor>(3);
        builder.AddComponentParameter(4, "Settings", scope.Settings);
        builder.AddComponentParameter(5, "SettingsChanged",
            EventCallback.Factory.Create<ScopeSettingsDraft>(this, settings => Owner.ChangeSettings(scope.Id, settings)));
        builder.AddComponentParameter(6, "Marks", Owner.MarksOf(scope));
        // Only folder scopes offer inheritance.
        builder.AddComponentParameter(7, "Inheritable", scope.Kind == RenromexTabKind.Folder);
        builder.AddComponentParameter(8, "OAuth", Owner.ScopeOAuthOf(scope));
        builder.AddComponentParameter(9, "SectionAsked", scope.SectionAsked);
        builder.AddComponentReferenceCapture(10, editor => _settingsEditor = (ScopeSettingsEditor)editor);
        builder.CloseComponent();
    }

    /// <summary>
    /// Read-only view of a history entry: method and address above a response panel fed only from
    /// FromHistory. When FromHistory is null, the answer and time are null and the assertion count
    /// is 0. It has no send or edit callbacks.
    /// </summary>
    private void DrawTheHistoryRead(RenderTreeBuilder builder)
    {
        var read = Panel.Tab;
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "collection-history-read");
        builder.AddAttribute(13, "data-state", "history-read");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "collection-history-request");
        builder.OpenComponent<RequestMethodText>(18);
        builder.AddComponentParameter(19, "Method", read.Draft.Method);
        builder.CloseComponent();
        builder.AddMarkupContent(20, " ");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "collection-history-address");
        builder.AddContent(24, read.Draft.Url);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(25, " ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "collection-history-response");
        builder.OpenComponent<ResponsePanel>(29);
        builder.AddComponentParameter(30, "Answer", read.FromHistory?.Answer);
        builder.AddComponentParameter(31, "ReceivedAt", read.FromHistory?.SentAt);
        builder.AddComponentParameter(32, "FromHistory", true);
        builder.AddComponentParameter(33, "AssertionsSent", read.FromHistory?.AssertionsSent ?? 0);
        builder.AddComponentParameter(34, "OnSaveToFile", EventCallback.Factory.Create(this, Owner.SaveTheResponseOf(read)));
        builder.AddComponentParameter(35, "ReadImage", Owner.ImageOf(read));
        builder.AddComponentParameter(36, "Preview", read.Preview);
        builder.AddComponentParameter(37, "PreviewChanged",
            EventCallback.Factory.Create<bool>(this, preview => Owner.ChoosePreview(read.Id, preview)));
        builder.AddComponentParameter(38, "OnManageEnvironments", EventCallback.Factory.Create(this, Owner.ManageTheEnvironments));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each draft field is passed with a matching Changed callback that forwards to the owner with
    /// the request id. The editor doesn't change the draft itself; the new value comes back through
    /// Panel.
    /// </summary>
    private void DrawTheEditor(RenderTreeBuilder builder)
    {
        var request = Panel.Tab;
        var group = Panel.Group;
        // Shared by the editor's ResponseId and the splitter's Controls so both name the same
        // element; for example, an id of "r7" gives "r7-response".
        var responseId = Panel.Id + "-response";
        var draft = request.Draft;

        // Banner shown only while the tab still carries the specification-changed flag.
        if (request.SpecificationChanged)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "collection-specification-banner");
            builder.AddAttribute(41, "data-state", "specification-changed");
            builder.AddAttribute(42, "data-message", "Collection_SpecificationChanged");
            builder.OpenComponent<Banner>(44);
            builder.AddComponentParameter(45, "Kind", BannerKind.Info);
            builder.AddComponentParameter(46, "Text", Text["Collection_SpecificationChanged"].Value);
            // Closing asks the owner to copy the tab with the flag off, so the banner goes away
            // when the new panel arrives.
            builder.AddComponentParameter(47, "OnClose", EventCallback.Factory.Create(this,
                () => Owner.Update(request.Id, tab => tab with { SpecificationChanged = false })));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<RequestEditor>(48);
        builder.AddComponentParameter(49, "Method", draft.Method);
        builder.AddComponentParameter(50, "MethodChanged",
            EventCallback.Factory.Create<RequestMethod>(this, method => Owner.ChangeMethod(request.Id, method)));
        builder.AddComponentParameter(51, "Url", draft.Url);
        builder.AddComponentParameter(52, "UrlChanged",
            EventCallback.Factory.Create<string>(this, url => Owner.ChangeUrl(request.Id, url)));
        builder.AddComponentParameter(53, "Parameters", draft.Parameters);
        builder.AddComponentParameter(54, "ParametersChanged",
            EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, rows => Owner.ChangeParameters(request.Id, rows)));
        builder.AddComponentParameter(55, "PathValues", draft.PathValues);
        builder.AddComponentParameter(56, "PathValuesChanged",
            EventCallback.Factory.Create<IReadOnlyList<PathParameterValue>>(this, values => Owner.ChangePathValues(request.Id, values)));
        builder.AddComponentParameter(57, "Headers", draft.Headers);
        builder.AddComponentParameter(58, "HeadersChanged",
            EventCallback.Factory.Create<IReadOnlyList<RequestRow>>(this, rows => Owner.ChangeHeaders(request.Id, rows)));
        builder.AddComponentParameter(59, "Inherited", request.Inherited);
        builder.AddComponentParameter(60, "OnOpenInheritedOrigin",
            EventCallback.Factory.Create<Guid?>(this, Owner.OpenTheSettings));
        builder.AddComponentParameter(61, "InheritedAuth", request.InheritedAuth);
        builder.AddComponentParameter(62, "OnOpenInheritedAuthOrigin",
            EventCallback.Factory.Create<Guid?>(this, Owner.OpenTheAuthOfTheSettings));
        builder.AddComponentParameter(63, "Body", draft.Body);
        builder.AddComponentParameter(64, "BodyChanged",
            EventCallback.Factory.Create<BodyDraft>(this, Owner.BodyChangedOf(request.Id)));
        builder.AddComponentParameter(65, "BodySchema", draft.BodySchema);
        builder.AddComponentParameter(66, "BodySchemaChanged",
            EventCallback.Factory.Create<string>(this, schema => Owner.ChangeBodySchema(request.Id, schema)));
        // Passed as plain delegates instead of EventCallbacks, so validating or suggesting doesn't
        // make this component render again.
        builder.AddComponentParameter(67, "ValidateBody",
            new Func<string, string, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>(Owner.ValidateBodyAsync));
        builder.AddComponentParameter(68, "SuggestProperties",
            new Func<string, JsonPosition, string, CancellationToken, Task<BodySuggestions>>(Owner.SuggestPropertiesAsync));
        // GraphQL and OAuth state come from the owner by request id, not from the draft.
        builder.AddComponentParameter(69, "GraphQl", Owner.GraphQlOf(request.Id));
        builder.AddComponentParameter(70, "OAuth", Owner.OAuthOf(request.Id));
        builder.AddComponentParameter(71, "Auth", draft.Auth);
        builder.AddComponentParameter(72, "AuthChanged",
            EventCallback.Factory.Create<AuthDraft>(this, auth => Owner.ChangeAuth(request.Id, auth)));
        builder.AddComponentParameter(73, "Assertions", draft.Assertions);
        builder.AddComponentParameter(74, "AssertionsChanged",
            EventCallback.Factory.Create<IReadOnlyList<AssertionDraft>>(this, assertions => Owner.ChangeAssertions(request.Id, assertions)));
        builder.AddComponentParameter(75, "Extractions", draft.Extractions);
        builder.AddComponentParameter(76, "ExtractionsChanged",
            EventCallback.Factory.Create<IReadOnlyList<ExtractionDraft>>(this, extractions => Owner.ChangeExtractions(request.Id, extractions)));
        builder.AddComponentParameter(77, "PreRequestScript", draft.PreRequestScript);
        builder.AddComponentParameter(78, "PreRequestScriptChanged",
            EventCallback.Factory.Create<string>(this, script => Owner.ChangePreRequestScript(request.Id, script)));
        builder.AddComponentParameter(79, "TestScript", draft.TestScript);
        builder.AddComponentParameter(80, "TestScriptChanged",
            EventCallback.Factory.Create<string>(this, script => Owner.ChangeTestScript(request.Id, script)));
        builder.AddComponentParameter(81, "AuthRefused", request.AuthRefused);
        // Sending and Refusal are tab state from the owner; the editor only shows them and asks
        // through OnSend and OnCancel.
        builder.AddComponentParameter(82, "Sending", request.Sending);
        builder.AddComponentParameter(83, "Refusal", request.Refusal);
        builder.AddComponentParameter(84, "OnSend",
            EventCallback.Factory.Create(this, () => Owner.SendAsync(request.Id)));
        builder.AddComponentParameter(85, "OnCopy",
            EventCallback.Factory.Create<RequestCopy>(this, copy => Owner.CopyAsync(request.Id, copy)));
        builder.AddComponentParameter(86, "OnCancel",
            EventCallback.Factory.Create(this, () => Owner.StopSending(request.Id)));
        builder.AddComponentParameter(87, "OnManageCookies", EventCallback.Factory.Create(this, Owner.ManageTheCookies));
        builder.AddComponentParameter(88, "OnImportCurl",
            EventCallback.Factory.Create<string>(this, Owner.CurlImportOf(request.Id)));
        // The response share and size are read per group, the same group the splitter below
        // resizes.
        builder.AddComponentParameter(89, "ResponseShare", Owner.ResponseShare);
        builder.AddComponentParameter(90, "ResponseId", responseId);
        builder.AddComponentParameter(91, "ResponseSize", Owner.ResponseSizeDeclaredIn(group));
        builder.AddComponentParameter(92, "Marks", Owner.MarksOf(request));
        // Divider and Response are RenderFragments passed as attributes. Their inner sequence
        // numbers continue the outer numbering, so every number in this method stays unique.
        builder.AddAttribute(93, "Divider", (RenderFragment)(divider =>
        {
            divider.OpenComponent<Splitter>(94);
            divider.AddComponentParameter(95, "Label", Text["Collection_Response_Resize"].Value);
            divider.AddComponentParameter(96, "Orientation", SplitterOrientation.Horizontal);
            divider.AddComponentParameter(97, "Side", SplitterSide.End);
            // Size and limits come from the owner for the whole group, and a resize is stored for
            // that group through KeepTheResponseSizeAsync.
            divider.AddComponentParameter(98, "Size", Owner.ResponseSizeIn(group));
            divider.AddComponentParameter(99, "Limits", Owner.ResponseLimitsIn(group));
            divider.AddComponentParameter(100, "Controls", responseId);
            divider.AddComponentParameter(101, "Variable", "--tool-window-size");
            divider.AddComponentParameter(102, "OnResize",
                EventCallback.Factory.Create<int>(this, height => Owner.KeepTheResponseSizeAsync(group, height)));
            // Area changes go to the owner separately from the dragged height.
            divider.AddComponentParameter(103, "OnAreaResize",
                EventCallback.Factory.Create<int>(this, area => Owner.ShowTheResponseInTheArea(group, area)));
            divider.CloseComponent();
        }));
        builder.AddAttribute(104, "Response", (RenderFragment)(response =>
        {
            response.OpenComponent<ResponsePanel>(105);
            // A chosen history entry takes the place of the latest answer, time and assertion
            // count. OnBackToLast asks the owner to return to the latest.
            response.AddComponentParameter(106, "Answer", request.FromHistory?.Answer ?? request.Answer);
            response.AddComponentParameter(107, "ReceivedAt", request.FromHistory?.SentAt ?? request.ReceivedAt);
            response.AddComponentParameter(108, "FromHistory", request.FromHistory is not null);
            response.AddComponentParameter(109, "OnBackToLast",
                EventCallback.Factory.Create(this, () => Owner.BackToTheLast(request.Id)));
            response.AddComponentParameter(110, "AssertionsSent", request.FromHistory?.AssertionsSent ?? request.AssertionsSent);
            response.AddComponentParameter(111, "Sending", request.Sending);
            response.AddComponentParameter(112, "Progress", request.Progress);
            response.AddComponentParameter(113, "OnCancel",
                EventCallback.Factory.Create(this, () => Owner.StopSending(request.Id)));
            response.AddComponentParameter(114, "OnSaveToFile", EventCallback.Factory.Create(this, Owner.SaveTheResponseOf(request)));
            response.AddComponentParameter(115, "ReadImage", Owner.ImageOf(request));
            response.AddComponentParameter(116, "Preview", request.Preview);
            response.AddComponentParameter(117, "PreviewChanged",
                EventCallback.Factory.Create<bool>(this, preview => Owner.ChoosePreview(request.Id, preview)));
            response.AddComponentParameter(118, "OnManageEnvironments", EventCallback.Factory.Create(this, Owner.ManageTheEnvironments));
            // Adding an assertion or extraction from the response opens the matching section of
            // the request editor through the captured reference.
            response.AddComponentParameter(119, "OnAddAssertion", EventCallback.Factory.Create(this, ShowTheAssertions));
            response.AddComponentParameter(120, "OnAddExtraction", EventCallback.Factory.Create(this, ShowTheExtractions));
            response.CloseComponent();
        }));
        // Captures the editor so the quiet check and the two Show methods below can reach it.
        builder.AddComponentReferenceCapture(121, editor => _editor = (RequestEditor)editor);
        builder.CloseComponent();
    }

    /// <summary>
    /// Does nothing when the editor has not been captured yet.
    /// </summary>
    private void ShowTheAssertions() => _editor?.ShowAssertions();

    private void ShowTheExtractions() => _editor?.ShowExtractions();
}
