using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// Keeps a linked collection honest against the document it came from: the link, then <see cref="SpecificationSyncDialog"/> while it is
/// kept.
/// </summary>
public sealed class SpecificationSync : ComponentBase
{
    /// <summary>
    /// These keys tie the menu lines to the branch taken in ChooseAsync, so both must change
    /// together.
    /// </summary>
    private const string FromFileLine = "file";
    private const string FromAddressLine = "address";

    private Stage _stage;

    /// <summary>The collection staying in sync with its API document.</summary>
    [Parameter][EditorRequired] public required Guid CollectionId { get; set; }

    /// <summary>
    /// <see langword="true"/> while there is no link yet to check - the pick comes first and the dialog opens on an answer. Left alone, the
    /// dialog itself opens a collection already linked, because that is what its own command is for.
    /// </summary>
    [Parameter] public bool Linking { get; set; }

    /// <summary>Raised when the sync dialog applies changes to the collection.</summary>
    [Parameter] public EventCallback<SpecificationSyncAnswer> OnApplied { get; set; }

    /// <summary>Raised when the whole flow is over and should be closed.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Where the menu opens; by default at the top left.</summary>
    [Parameter] public PopupOrigin Origin { get; set; } = PopupOrigin.At(X: 0, Y: 0);

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [CascadingParameter] private DesktopHostKind Host { get; set; }
    [Inject] private WindowNotificationCentre Notifications { get; set; } = null!;
    [Inject] private IStringLocalizer<SpecificationSync> Text { get; set; } = null!;

    // On the web host the file line stays listed but is marked unavailable.
    private IReadOnlyList<PopupCell> LinkLines =>
    [
        new PopupLine { Key = FromFileLine, Label = Text["SpecificationSync_FromFile"], Unavailable = Host == DesktopHostKind.Demo ? Text["SpecificationSync_FileUnavailableInTheDemo"].Value : null },
        new PopupLine { Key = FromAddressLine, Label = Text["SpecificationSync_FromAddress"] },
    ];

    /// <summary>
    /// The starting stage is read once, so a later change to Linking does not restart or skip the
    /// pick.
    /// </summary>
    protected override void OnInitialized() => _stage = Linking ? Stage.Choosing : Stage.Syncing;

    /// <summary>
    /// Each branch uses its own fixed sequence numbers, so the renderer can tell the menu, the
    /// address dialog and the sync dialog apart across stage changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_stage == Stage.Choosing)
        {
            builder.OpenComponent<Popup>(0);
            builder.AddComponentParameter(1, "Cells", LinkLines);
            builder.AddComponentParameter(2, "Label", (string)Text["SpecificationSync_Link"]);
            builder.AddComponentParameter(3, "Origin", Origin);
            builder.AddComponentParameter(4, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseAsync));
            builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, LeaveTheMenuAsync));
            builder.CloseComponent();
            return;
        }

        if (_stage == Stage.FromAddress)
        {
            builder.OpenComponent<ImportFromAddressDialog>(6);
            builder.AddComponentParameter(7, "Title", (string)Text["SpecificationSync_LinkFromAddress"]);
            builder.AddComponentParameter(8, "OnRead", EventCallback.Factory.Create<ImportedCollection>(this, LinkAsync));
            builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseComponent();
            return;
        }

        // FromFile draws nothing here; the host file picker and the notifications stand in for it.
        if (_stage == Stage.Syncing)
        {
            builder.OpenComponent<SpecificationSyncDialog>(10);
            builder.AddComponentParameter(11, "CollectionId", CollectionId);
            builder.AddComponentParameter(12, "OnApplied", EventCallback.Factory.Create<SpecificationSyncAnswer>(this, OnApplied));
            builder.AddComponentParameter(13, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseComponent();
        }
    }

    private async Task ChooseAsync(string line)
    {
        // Either way the menu steps aside for the dialog it called, and that one owns what happens next.
        if (line == FromAddressLine) { _stage = Stage.FromAddress; return; }

        // The stage moves off Choosing before the picker is awaited. The menu stops rendering at
        // once, because FromFile has no branch in BuildRenderTree. The menu's own close then
        // leaves the flow open, since LeaveTheMenuAsync acts only while Choosing.
        _stage = Stage.FromFile;

        var path = await Dispatcher.QueryAsync(new PickFileToOpen([new FileKind(Text["SpecificationSync_OpenApiKind"].Value, [".json", ".yaml", ".yml"]), FileKind.Any]));
        // A cancelled pick ends the whole flow rather than going back to the menu.
        if (path is null) { await CloseAsync(); return; }

        var read = await Dispatcher.QueryAsync(new ReadCollectionFile(path));
        if (read.Collection is not { } imported)
        {
            // Only an unreadable file names the file in the notice. Any other read failure is
            // reported as not being an API description.
            Refuse(read.Outcome == CollectionReadingOutcome.Unreadable ? Text["SpecificationSync_Unreadable", Path.GetFileName(path)] : Text["SpecificationSync_NotASpecification"]);
            await CloseAsync();
            return;
        }

        await LinkAsync(imported);
    }

    private async Task LinkAsync(ImportedCollection read)
    {
        var answer = await Dispatcher.SendAsync(new LinkSpecification(CollectionId, read));
        if (!answer.Kept)
        {
            // Only a NotASpecification refusal gets its own text. Every other refusal falls back
            // to the generic not-linked message.
            Refuse(answer.Refusal == SpecificationSyncRefusal.NotASpecification ? Text["SpecificationSync_NotASpecification"] : Text["SpecificationSync_NotLinked"]);
            await CloseAsync();
            return;
        }

        // The sync dialog opens only once the link is kept. This method is also the address
        // dialog's OnRead, so both sources end here.
        _stage = Stage.Syncing;
    }

    private void Refuse(string why) => Notifications.Show(new NotificationItem { Key = "", Kind = NotificationKind.Error, Title = Text["SpecificationSync_NotLinked"], Text = why });

    // Leaving the menu closes the flow only while the menu is what is showing; later stages close through their own dialogs.
    private Task LeaveTheMenuAsync() => _stage is not Stage.Choosing ? Task.CompletedTask : CloseAsync();

    /// <summary>
    /// Every ending, whether cancelled, refused or finished, goes through this one callback.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();

    // Pick a source, read a file or an address, then sync.
    private enum Stage { Choosing, FromFile, FromAddress, Syncing }
}
