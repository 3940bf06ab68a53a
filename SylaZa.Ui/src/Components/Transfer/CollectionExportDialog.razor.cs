using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// Esporta una collezione in un file <c>.json</c> (solo la collezione) o in un archivio <c>.zip</c>
/// (la collezione + i suoi ambienti). <b>Presentatore puro</b>: l&apos;esportazione viene scritta nel
/// flusso del salvataggio file nativo via <see cref="DesktopFileSaving"/>; l&apos;applicazione non sa
/// che esiste un salvataggio su disco. I segreti reali si esportano solo se chiesti; se
/// l&apos;applicazione rifiuta, il dialogo trasforma il rifiuto in un messaggio chiaro invece di
/// un&apos;eccezione.
/// </summary>
public sealed partial class CollectionExportDialog : ComponentBase
{
    /// <summary>Un nome stabile per il gruppo dei due formati.</summary>
    private readonly string _formatGroup = $"collection-export-format-{Guid.NewGuid():N}";

    /// <summary>L&apos;<c>id</c> dell&apos;etichetta del gruppo dei formati (<c>aria-labelledby</c>).</summary>
    private readonly string _formatLabelId = $"collection-export-format-label-{Guid.NewGuid():N}";

    /// <summary>
    /// The default value of the enum is the first format selected when the dialog opens; Kind gives
    /// .zip only for CollectionAndEnvironments and .json for every other value.
    /// </summary>
    private CollectionExportFormat _format;
    /// <summary>
    /// Secret values stay out of the export unless the user ticks the checkbox.
    /// </summary>
    private bool _withSecrets;
    private bool _exporting;

    /// <summary>Il <c>Guid</c> della collezione da esportare.</summary>
    [Parameter, EditorRequired]
    public Guid CollectionId { get; set; }

    /// <summary>Il nome <emphasis>attuale</emphasis> della collezione, per nominare il file suggerito.</summary>
    [Parameter, EditorRequired]
    public string Name { get; set; } = string.Empty;

    /// <summary>Chiusura senza esportare.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>La cartella di scoperta: l&apos;aiuto di questo dialogo si apre da qui.</summary>
    [Inject]
    private HelpTopics Topics { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private DesktopFileSaving Saving { get; set; } = null!;

    [Inject]
    private IStringLocalizer<CollectionExportDialog> Text { get; set; } = null!;

    /// <summary>
    /// Il tipo di file da salvare, che segue il formato scelto: <c>.json</c> per la collezione sola,
    /// <c>.zip</c> per l&apos;archivio con gli ambienti.
    /// </summary>
    private FileKind Kind => _format != CollectionExportFormat.CollectionAndEnvironments
        ? new FileKind(Text["CollectionExportDialog_CollectionKind"], [".json"])
        : new FileKind(Text["CollectionExportDialog_ZipKind"], [".zip"]);

    /// <summary>
    /// Esporta e scrive il file in un solo flusso di salvataggio. Un rifiuto dell&apos;applicazione
    /// (collezione sparita o segreti non leggibili) diventa un messaggio chiaro e il dialogo resta
    /// aperto; solo un salvataggio riuscito lo chiude.
    /// </summary>
    private async Task ExportAsync()
    {
        // Submit and the Export button both call this method, so a second call while one export is
        // in progress returns without starting another save.
        if (_exporting)
        {
            return;
        }

        _exporting = true;
        string? saved;
        try
        {
            // The format and secrets choice are copied before the save starts, so the export
            // writes what was selected when Export was pressed, whatever the fields hold when the
            // callback runs.
            var format = _format;
            var withSecrets = _withSecrets;
            saved = await Saving.SaveAsync(
                CollectionExportFiles.NameOf(Name, format),
                Kind,
                async (stream, cancellationToken) =>
                {
                    var export = new ExportCollection(CollectionId, stream)
                    {
                        Format = format,
                        WithSecretValues = withSecrets
                    };
                    var answer = await Dispatcher.QueryAsync(export, cancellationToken);

                    // A refusal is thrown as FileSavingRefusedException so the save flow can show
                    // the text as a message, and the dialog stays open.
                    if (answer.Refusal is { } refusal)
                    {
                        throw new FileSavingRefusedException(refusal == CollectionExportRefusal.NotFound
                            ? Text["CollectionExportDialog_Gone"]
                            : Text["CollectionExportDialog_SecretsUnread"]);
                    }
                },
                CancellationToken.None);
        }
        finally
        {
            // The flag is reset in finally so the radios, checkbox and Cancel come back even if
            // the save throws.
            _exporting = false;
        }

        // A null result means the save did not complete, so the dialog stays open and only a
        // completed save closes it.
        if (saved is not null)
        {
            await OnClose.InvokeAsync();
        }
    }

    /// <summary>L&apos;annullamento: durante l&apos;esportazione non fa nulla.</summary>
    private Task CancelAsync() => _exporting ? Task.CompletedTask : OnClose.InvokeAsync();
}
