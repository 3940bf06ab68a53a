using System.Threading;
using System.Threading.Tasks;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// O diálogo do corpo do schema do teste: abre com o que está no
/// teste, sem lousa em branco nem escolha de fonte — o corpo do
/// schema é JSON sem esquema desde a abertura, e o que o usuário
/// informa é um schema. No Editar passa a dizer remove; no Criar só
/// cancela — um schema vazio não é schema algum, e desfazer o que
/// nunca existiu não é operação nenhuma.
/// </summary>
public sealed class BodySchemaDialog : ComponentBase, IDisposable
{
    private readonly TextChecks<BodyDiagnostic> _checks = new();

    /// <summary>
    /// O título — o do teste que está sendo operado.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// O schema de onde o diálogo parte; nulo, diante de nada.
    /// </summary>
    [Parameter]
    public string? Schema { get; set; }

    /// <summary>
    /// A verificação do texto, que devolve os achados do mestre.
    /// </summary>
    [Parameter]
    public Func<string, string, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>? Validate { get; set; }

    [Parameter]
    public EventCallback<string?> OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    [Inject]
    private IStringLocalizer<BodySchemaDialog> Text { get; set; } = null!;

    [Inject]
    private IStringLocalizer<SchemaWording> SchemaText { get; set; } = null!;

    [Inject]
    private TimeProvider Time { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    private string _text = string.Empty;

    /// <summary>
    /// A escrita rejeitada, explicada aqui em vez de por uma falha de
    /// execução (roteiro 3.6.5.2.30).
    /// </summary>
    private bool _refused;

    private IReadOnlyList<BodyDiagnostic>? _wordedFrom;
    private IReadOnlyList<CodeProblem>? _problems;

    /// <summary>
    /// O que o mestre encontrou, parado no tom desta superfície: nisto o
    /// que vale é o que a página auditaria (checks.md 5.2.4.14).
    /// </summary>
    private IReadOnlyList<CodeProblem>? Problems
    {
        get
        {
            // The wording is rebuilt only when the checks hand back a different list instance, so
            // repeated renders reuse the same problem list.
            IReadOnlyList<BodyDiagnostic>? found = _checks.Found;
            if (!ReferenceEquals(found, _wordedFrom))
            {
                _wordedFrom = found;
                // Null means no check result yet, which the editor shows as no problems rather
                // than an empty list.
                _problems = found is null
                    ? null
                    : new SchemaWording(SchemaText).ProblemsOfTheSchema(found);
            }

            return _problems;
        }
    }

    /// <inheritdoc />
    public void Dispose() => _checks.Dispose();

    protected override void OnInitialized()
    {
        _text = Schema ?? string.Empty;
        // The starting schema is checked at once, with no pause, so problems show as soon as the
        // dialog opens.
        Check(TimeSpan.Zero);
    }

    private void Typed(string text)
    {
        _text = text;
        // Any edit clears the not-JSON banner; it only reflects the text that was last confirmed.
        _refused = false;
        // While typing, the check waits for the editor's assist pause so each keystroke does not
        // start a validation.
        Check(CodeEditorPane.AssistedAfter);
    }

    private void Check(TimeSpan pause)
    {
        Func<string, string, CancellationToken, Task<IReadOnlyList<BodyDiagnostic>>>? validate = Validate;
        // With no validator or only whitespace, any pending or earlier result is dropped, so stale
        // problems never stay on an empty editor.
        if (validate is null || string.IsNullOrWhiteSpace(_text))
        {
            _checks.Forget();
            return;
        }

        // The callback re-renders through InvokeAsync because the result may arrive off the render
        // context.
        _checks.Ask(string.Empty, _text, pause, Time, validate, () => InvokeAsync(StateHasChanged));
    }

    /// <remarks>
    /// A confirmação passa pelo SDK em vez de gravar o que a janela
    /// guardou: a confiança de que vale é a do SDK, e gravar junto o
    /// que ele não avalia é gravar sem ela. Gravar o que o SDK aprova
    /// grava o texto exato da janela. O consumidor não resolve esquema
    /// na borda: a leitura tipada do SDK é o contrato.
    /// </remarks>
    private async Task OkAsync()
    {
        // Whitespace-only text saves null, the same as removing the schema.
        if (string.IsNullOrWhiteSpace(_text))
        {
            await OnSave.InvokeAsync(null);
            return;
        }

        // The text is captured before the await so the value saved is exactly the one the SDK
        // read, even if the user types meanwhile.
        string candidate = _text;
        JsonBodyReading reading = await Dispatcher.QueryAsync(
            new ReadJsonBody(candidate), CancellationToken.None);
        // Text that is not JSON is not saved; the dialog stays open and shows the banner instead.
        if (reading.Error is not null)
        {
            _refused = true;
            return;
        }

        await OnSave.InvokeAsync(candidate);
    }

    private Task RemoveAsync() => OnSave.InvokeAsync(null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Title ?? Text["BodySchemaDialog_Title"].Value);
        builder.AddComponentParameter(2, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor("renromex.json-schema")));
        builder.AddComponentParameter(3, "Width", "var(--space-dialog-settings-width)");
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildContent));
        builder.AddAttribute(25, "FooterStart", new RenderFragment(BuildFooterStart));
        builder.AddAttribute(30, "Buttons", new RenderFragment(BuildButtons));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "body-schema");
        // The banner is rendered above the editor only after a refused confirm.
        if (_refused)
        {
            builder.OpenComponent<Banner>(9);
            builder.AddComponentParameter(10, "data-message", "BodySchemaDialog_NotJson");
            builder.AddComponentParameter(11, "Kind", BannerKind.Error);
            builder.AddComponentParameter(12, "Inline", true);
            builder.AddComponentParameter(13, "Text", Text["BodySchemaDialog_NotJson"].Value);
            builder.CloseComponent();
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "body-schema-editor");
        builder.OpenComponent<CodeEditorPane>(17);
        builder.AddComponentParameter(18, "Value", _text);
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
        builder.AddComponentParameter(20, "Language", CodeLanguage.Json);
        builder.AddComponentParameter(21, "Label", Text["BodySchemaDialog_Editor"].Value);
        builder.AddComponentParameter(22, "Foldable", true);
        builder.AddComponentParameter(23, "JsonAssists", true);
        builder.AddComponentParameter(24, "Problems", Problems);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFooterStart(RenderTreeBuilder builder)
    {
        // Remove only appears when the dialog opened on an existing schema; on create there is
        // nothing to remove, so only cancel is offered.
        if (Schema is not null)
        {
            builder.OpenComponent<Button>(26);
            builder.AddComponentParameter(27, "data-action", "remove");
            builder.AddComponentParameter(28, "Label", Text["BodySchemaDialog_Remove"].Value);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, RemoveAsync));
            builder.CloseComponent();
        }
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(31);
        builder.AddComponentParameter(32, "data-action", "cancel");
        builder.AddComponentParameter(33, "Label", Text["BodySchemaDialog_Cancel"].Value);
        builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        builder.CloseComponent();
        builder.AddMarkupContent(35, "\r\n        ");
        builder.OpenComponent<Button>(36);
        builder.AddComponentParameter(37, "data-action", "ok");
        builder.AddComponentParameter(38, "Label", Text["BodySchemaDialog_Ok"].Value);
        builder.AddComponentParameter(39, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, OkAsync));
        builder.CloseComponent();
    }
}
