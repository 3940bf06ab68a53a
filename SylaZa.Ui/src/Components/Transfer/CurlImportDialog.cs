using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Editor;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// <para>Adds a request to a collection from its command line, the way the
/// browser's developer tools and other API clients offer it ("Copy as cURL").
/// The command is read and previewed as it is typed; on create it is read
/// once more, a request is created in the chosen folder, and the read draft
/// is saved into it.</para>
/// </summary>
public sealed class CurlImportDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// How long after the last keystroke the command is read and its
    /// preview replaced.
    /// </summary>
    public static readonly TimeSpan ReadAfter = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// The collection the request is added to.
    /// </summary>
    [Parameter, EditorRequired]
    public Guid CollectionId { get; set; }

    /// <summary>
    /// The folder the new request lands in, null when it lands at the
    /// root.
    /// </summary>
    [Parameter]
    public Guid? Folder { get; set; }

    /// <summary>
    /// Raised with the id of the created request.
    /// </summary>
    [Parameter]
    public EventCallback<Guid> OnCreated { get; set; }

    /// <summary>Closes the dialog without creating anything.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IStringLocalizer<CurlImportDialog> Text { get; set; } = null!;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    /// <summary>
    /// The command as typed.
    /// </summary>
    private string _text = string.Empty;

    /// <summary>
    /// The last read, null until the first.
    /// </summary>
    private CurlImport? _read;

    /// <summary>
    /// The refusal to say plainly under the command, null when nothing was
    /// refused.
    /// </summary>
    private Said? _refusal;

    /// <summary>
    /// True while the create is on its way, so a click can't send two.
    /// </summary>
    private bool _creating;

    /// <summary>
    /// The read the typing has started and not yet finished, so each key
    /// cancels the last.
    /// </summary>
    private CancellationTokenSource? _reading;

    /// <summary>
    /// Reads what was typed, once the typing stops.
    /// </summary>
    private void Typed(string text)
    {
        _text = text;
        // Any refusal belongs to the text it was said about, so it is cleared as soon as the text
        // changes.
        _refusal = null;

        // The new source is made current before the read starts, so the ReferenceEquals checks in
        // ReadAsync can tell this read apart from any that come after it.
        var reading = new CancellationTokenSource();
        LetGoOfTheReading(reading);
        // This is not awaited, so typing returns at once. Each key starts its own delayed read,
        // and the key that follows it cancels that read.
        ReadAsync(text, reading);
    }

    private async Task ReadAsync(string text, CancellationTokenSource reading)
    {
        // Taken once, as the source may be disposed before the read ends.
        var token = reading.Token;

        try
        {
            // The delay runs on the injected TimeProvider. A key typed within ReadAfter (250 ms)
            // cancels this read before the query is ever sent.
            await Task.Delay(ReadAfter, Clock, token);

            var read = await Dispatcher.QueryAsync(new ReadCurlCommand(text), token);

            // Both checks are needed: a newer key or a create may have replaced the current read
            // while the query ran, and only the read that is still current may replace the
            // preview.
            if (ReferenceEquals(_reading, reading) && !token.IsCancellationRequested)
            {
                _read = read;
                StateHasChanged();
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // A key followed, or the dialog closed: this read is dropped.
        }
        finally
        {
            // Only the current read disposes its own source. Once a newer key or the create has
            // taken over, the source was already cancelled and disposed in LetGoOfTheReading, so
            // disposing it here would do that twice.
            if (ReferenceEquals(_reading, reading))
            {
                _reading = null;
                reading.Dispose();
            }
        }
    }

    /// <summary>
    /// Cancels and disposes the running read, if any, and makes the next
    /// one current.
    /// </summary>
    private void LetGoOfTheReading(CancellationTokenSource? next)
    {
        // The new source takes the field before the old one is cancelled. A cancelled read that
        // wakes up therefore already sees that it is no longer current.
        var last = _reading;
        _reading = next;

        if (last is null)
        {
            return;
        }

        // The source is cancelled before it is disposed, so a read still waiting on the token ends
        // through its catch block. It does not go on running against a disposed source.
        last.Cancel();
        last.Dispose();
    }

    /// <summary>
    /// Closing the dialog drops the running read and makes no read current, so a read that finishes
    /// late never touches the preview.
    /// </summary>
    public void Dispose() => LetGoOfTheReading(null);

    /// <summary>
    /// Reads the typed command once more, creates the request, saves the
    /// read draft into it, and hands it back by id, or says what refused.
    /// </summary>
    private async Task CreateAsync()
    {
        // A second submit or click that arrives while a create is on its way does nothing, since
        // _creating is only cleared in the finally block.
        if (_creating)
        {
            return;
        }

        _creating = true;
        _refusal = null;

        // The click beats the reading the last key started: the read is
        // let go of here, so reading and creating never run at once.
        LetGoOfTheReading(null);

        try
        {
            // Read once more on the way in, from the text itself rather than
            // from what was last shown, so checking what will be made can't
            // ever show one command and make another.
            var read = await Dispatcher.QueryAsync(new ReadCurlCommand(_text));
            _read = read;

            if (read.Draft is not { } draft)
            {
                _refusal = new Said("CurlImportDialog_Unreadable");
                return;
            }

            // The request is made first and filled afterwards, with the draft saved under the new
            // id. If the save fails, the request is removed again below.
            var created = await Dispatcher.SendAsync(new CreateRequest(CollectionId, Folder, read.Name));

            if (created.CreatedId is not { } id)
            {
                // A NotFound refusal (the folder is gone) gets its own message. Any other refusal falls back to
                // the general not-created message.
                _refusal = new Said(created.Refusal == RequestRefusal.NotFound
                    ? "CurlImportDialog_Gone"
                    : "CurlImportDialog_NotCreated");

                return;
            }

            // The draft and the name both come from the read made just above, never from the
            // preview.
            var saved = await Dispatcher.SendAsync(new SaveRequest(CollectionId, id, draft));

            if (!saved.Changed)
            {
                // The draft could not be saved, so the empty request is
                // removed again.
                await Dispatcher.SendAsync(new RemoveRequest(CollectionId, id));

                _refusal = new Said("CurlImportDialog_NotCreated");

                return;
            }

            // OnCreated is only raised after both the create and the save have succeeded. Every
            // refusal leaves the dialog open with its message shown.
            await OnCreated.InvokeAsync(id);
        }
        finally
        {
            // This is cleared on every path, whether the create succeeded, was refused or threw,
            // so the buttons come back and Cancel works again.
            _creating = false;
        }
    }

    /// <summary>
    /// While a create is running, Cancel does nothing, so the dialog cannot close partway through a
    /// create and its cleanup.
    /// </summary>
    private Task CancelAsync() => _creating ? Task.CompletedTask : OnClose.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", (string)Text["CurlImportDialog_Title"]);
        builder.AddComponentParameter(2, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor("renromex.import-curl")));
        builder.AddComponentParameter(3, "Width", "var(--space-dialog-settings-width)");
        builder.AddComponentParameter(4, "Busy", _creating);
        builder.AddComponentParameter(5, "OnSubmit", EventCallback.Factory.Create(this, CreateAsync));
        builder.AddComponentParameter(6, "OnCancel", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildContent);
        builder.AddAttribute(8, "Buttons", (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// The command editor, the preview of what it reads as, and what was
    /// ignored or refused.
    /// </summary>
    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "curl-import");

        content.OpenElement(12, "div");
        content.AddAttribute(13, "class", "curl-import-editor");
        content.OpenComponent<CodeEditorPane>(14);
        content.AddComponentParameter(15, "Value", _text);
        content.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
        content.AddComponentParameter(17, "Language", default(CodeLanguage));
        content.AddComponentParameter(18, "Label", (string)Text["CurlImportDialog_Command"]);
        content.AddComponentParameter(19, "Searchable", false);
        content.CloseComponent();
        content.CloseElement();

        content.OpenElement(20, "dl");
        content.AddAttribute(21, "class", "curl-import-preview");
        // "unread" covers both cases: nothing has been read yet, or the last read gave no draft.
        content.AddAttribute(22, "data-state", _read?.Draft is null ? "unread" : "read");

        content.OpenElement(23, "div");
        content.AddAttribute(24, "class", "curl-import-preview-row");
        content.OpenElement(25, "dt");
        content.AddContent(26, (string)Text["CurlImportDialog_Method"]);
        content.CloseElement();
        content.OpenElement(27, "dd");
        content.AddAttribute(28, "class", "curl-import-preview-value");
        content.AddContent(29, _read?.Draft?.Method.Name ?? (string)Text["CurlImportDialog_None"]);
        content.CloseElement();
        content.CloseElement();

        content.OpenElement(30, "div");
        content.AddAttribute(31, "class", "curl-import-preview-row");
        content.OpenElement(32, "dt");
        content.AddContent(33, (string)Text["CurlImportDialog_Address"]);
        content.CloseElement();
        content.OpenElement(34, "dd");
        content.AddAttribute(35, "class", "curl-import-preview-value");
        content.AddContent(36, _read?.Draft?.Url ?? (string)Text["CurlImportDialog_None"]);
        content.CloseElement();
        content.CloseElement();

        content.CloseElement();

        // The ignored options come from the last read, so they can lag behind the text until the
        // next read finishes.
        if (_read is { Ignored.Count: > 0 } read)
        {
            content.OpenComponent<Hint>(37);
            content.AddComponentParameter(38, "Text", (string)Text["CurlImportDialog_Ignored", string.Join(", ", read.Ignored)]);
            content.AddComponentParameter(39, "Status", HintStatus.Warning);
            content.AddComponentParameter(40, "data-state", "ignored");
            content.CloseComponent();
        }

        if (_refusal is { } refusal)
        {
            content.OpenComponent<Hint>(41);
            content.AddComponentParameter(42, "Text", refusal.In(Text));
            content.AddComponentParameter(43, "Status", HintStatus.Error);
            content.AddComponentParameter(44, "data-state", "refused");
            content.AddComponentParameter(45, "data-message", Said.KeysOf(refusal));
            content.CloseComponent();
        }

        content.CloseElement();
    }

    /// <summary>
    /// Cancel and create.
    /// </summary>
    private void BuildButtons(RenderTreeBuilder buttons)
    {
        buttons.OpenComponent<Button>(50);
        buttons.AddComponentParameter(51, "data-action", "cancel");
        buttons.AddComponentParameter(52, "Label", (string)Text["CurlImportDialog_Cancel"]);
        buttons.AddComponentParameter(53, "Disabled", _creating);
        buttons.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
        buttons.CloseComponent();

        buttons.OpenComponent<Button>(55);
        buttons.AddComponentParameter(56, "data-action", "create");
        buttons.AddComponentParameter(57, "Label", (string)Text["CurlImportDialog_Create"]);
        buttons.AddComponentParameter(58, "Variant", default(ButtonVariant));
        buttons.AddComponentParameter(59, "Busy", _creating);
        buttons.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create(this, CreateAsync));
        buttons.CloseComponent();
    }
}
