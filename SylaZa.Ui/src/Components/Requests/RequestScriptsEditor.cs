/*
 * Shows the request's two scripts one at a time: a segmented control picks the moment, and below
 * it sits a single code editor for that moment's script. `_moment` holds the choice, starts at
 * "before", and only changes through `Choose`. Each editor is bound directly to the pane's script
 * parameter and its change callback, so edits reach the pane without being stored here. Both
 * editors share one completion delegate, which asks the dispatcher for completions at the cursor.
 */
namespace SylaZa.Ui.Components.Requests;

using SylaZa.Application.Scripts;
using SylaZa.Contracts.Scripts;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

/// <summary>
/// The pane's scripts — one code editor per script, a segmented control choosing which is shown.
/// The segmented control is a visibility choice, not an appearance one: the scripts are the request,
/// and the one whose time has come is the work — not a setting of the mode, which is the same in
/// either.
/// </summary>
public sealed class RequestScriptsEditor : ComponentBase
{
    /// <summary>
    /// These two values serve as the segment values, the data-state attribute and the editors'
    /// keys, so they must stay distinct.
    /// </summary>
    private const string BeforeTheSending = "before";
    private const string AfterTheResponse = "after";
    /// <summary>
    /// Cached on first use so that each render hands the control and editors the same instances
    /// rather than new ones.
    /// </summary>
    private IReadOnlyList<SegmentedOption>? _moments;
    private Func<CodeLocation, Task<CodeCompletion>>? _completing;

    /// <summary>The code that runs before the request leaves.</summary>
    [Parameter]
    public string PreRequestScript { get; set; } = string.Empty;

    /// <summary>Tells the pane the code that runs before the request leaves.</summary>
    [Parameter]
    public EventCallback<string> PreRequestScriptChanged { get; set; }

    /// <summary>The code that runs after the response arrives.</summary>
    [Parameter]
    public string TestScript { get; set; } = string.Empty;

    /// <summary>Tells the pane the code that runs after the response arrives.</summary>
    [Parameter]
    public EventCallback<string> TestScriptChanged { get; set; }

    [Inject] private IStringLocalizer<RequestScriptsEditor> Text { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// Sends the editor text, line and column as a `CompleteScript` query; a null answer stays
    /// null, and anything else is reworded through `ScriptCompletionWording`.
    /// `CancellationToken.None` means this component never cancels a query once it has been sent.
    /// </summary>
    private async Task<CodeCompletion?> CompletedAsync(CodeLocation at)
    {
        ScriptCompletion? completions = await Dispatcher
            .QueryAsync(new CompleteScript(at.Text, at.Line, at.Column), CancellationToken.None);
        return completions is null ? null : ScriptCompletionWording.Of(completions);
    }

    private string _moment = BeforeTheSending;

    /// <summary>
    /// The labels are localized when the list is first built and are then reused unchanged.
    /// </summary>
    private IReadOnlyList<SegmentedOption> Moments => _moments ??=
    [
        new SegmentedOption { Value = BeforeTheSending, Label = Text["RequestScripts_BeforeTheSending"] },
        new SegmentedOption { Value = AfterTheResponse, Label = Text["RequestScripts_AfterTheResponse"] },
    ];

    /// <summary>
    /// Caching the method-group conversion keeps the `Complete` parameter the same delegate across
    /// renders.
    /// </summary>
    private Func<CodeLocation, Task<CodeCompletion>> Completing
        => _completing ??= CompletedAsync;

    /// <summary>
    /// Values other than the two moments are ignored, so the editor on show stays as it was.
    /// </summary>
    private void Choose(string moment) { if (moment is BeforeTheSending or AfterTheResponse) _moment = moment; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "request-scripts");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "request-scripts-bar");
        builder.OpenComponent<SegmentedControl>(4);
        builder.AddComponentParameter(5, "Options", Moments);
        builder.AddComponentParameter(6, "Value", _moment);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, Choose));
        // The localizer returns a `LocalizedString`; the cast passes its text as the string
        // parameter.
        builder.AddComponentParameter(8, "Label", (string)Text["RequestScripts_Moment"]);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "request-scripts-editor");
        // Exposes the current moment on the element, for example "after" while the test script is
        // shown.
        builder.AddAttribute(11, "data-state", _moment);
        // Only one editor is in the tree at a time. Distinct sequence numbers and keys make
        // switching moments dispose one editor and create the other, rather than reuse one
        // instance with the other script.
        if (_moment == AfterTheResponse)
        {
            builder.OpenComponent<CodeEditorPane>(12);
            builder.AddComponentParameter(13, "Value", TestScript);
            // The pane's callback is passed straight through, so the pane must feed the new text
            // back into `TestScript` for the editor to keep it.
            builder.AddComponentParameter(14, "ValueChanged", TestScriptChanged);
            builder.AddComponentParameter(15, "Language", CodeLanguage.JavaScript);
            builder.AddComponentParameter(16, "Label", (string)Text["RequestScripts_AfterTheResponse_Editor"]);
            builder.AddComponentParameter(17, "Searchable", true);
            builder.AddComponentParameter(18, "Replaceable", true);
            builder.AddComponentParameter(19, "Foldable", true);
            builder.AddComponentParameter(20, "Complete", Completing);
            builder.SetKey(AfterTheResponse);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<CodeEditorPane>(21);
            builder.AddComponentParameter(22, "Value", PreRequestScript);
            builder.AddComponentParameter(23, "ValueChanged", PreRequestScriptChanged);
            builder.AddComponentParameter(24, "Language", CodeLanguage.JavaScript);
            builder.AddComponentParameter(25, "Label", (string)Text["RequestScripts_BeforeTheSending_Editor"]);
            builder.AddComponentParameter(26, "Searchable", true);
            builder.AddComponentParameter(27, "Replaceable", true);
            builder.AddComponentParameter(28, "Foldable", true);
            builder.AddComponentParameter(29, "Complete", Completing);
            builder.SetKey(BeforeTheSending);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
