using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Updates;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// The window-notification host: mount it once near the top of the page tree to show the shared announcements an
/// operation has raised - warnings and errors stay until closed and information announcements clear by themselves
/// (<see cref="WindowNotifications"/>) - together with the update offer. When <see cref="BeforeUpdating"/> is wired
/// the update takes this callback and awaits it before replacing the running program; unwired, the update applies
/// at once.
/// </summary>
public sealed partial class WindowNotificationStack : ComponentBase, IDisposable
{
    // The update announcement always holds this identifier, apart from the service's random ones.
    private static readonly Guid TheOffer = Guid.Empty;

    /// <summary>
    /// Called before the update replaces the running program: the callback performs its handover and then
    /// invokes its continuation parameter. Unwired, the replacement applies immediately.
    /// </summary>
    [Parameter] public EventCallback<Func<Task>> BeforeUpdating { get; set; }

    /// <summary>
    /// The service is shared by every window, so closing here removes the announcement everywhere.
    /// </summary>
    [Inject] private WindowNotifications Notifications { get; set; } = null!;
    [Inject] private UpdateCheck Check { get; set; } = null!;
    [Inject] private IStringLocalizer<WindowNotificationStack> Text { get; set; } = null!;
    [Inject] private DesktopHostKind Host { get; set; }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribing matters because the shared services outlive this component and would
        // otherwise keep redrawing it.
        Notifications.Changed -= Redraw;
        Check.Changed -= Redraw;
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        Notifications.Changed += Redraw;
        Check.Changed += Redraw;
        // Subscriptions come first so a change raised as soon as the check starts is not missed.
        Check.Start();
    }

    /// <summary>
    /// The offer is always appended last, after the service's announcements, and is rebuilt on
    /// every render from the current offer state.
    /// </summary>
    private IReadOnlyList<WindowNotification> Shown => Check.Offer is { } offer
        ? [.. Notifications.Shown, NotificationOf(offer)]
        : Notifications.Shown;

    private WindowNotification NotificationOf(UpdateOffer offer) => Host switch
    {
        // The demo host has no running program to replace, so the offer is shown with its command disabled.
        DesktopHostKind.Demo => new WindowNotification
        {
            Id = TheOffer,
            Kind = NotificationKind.Info,
            Title = Text["Update_Available", offer.Version],
            Text = Text["Update_UnavailableInTheDemo"],
            Action = new NotificationAction
            {
                Label = offer.Mode == DesktopUpdateMode.Download
                    ? Text["Update_Download"] : Text["Update_Restart"],
                Disabled = true,
            },
        },
        // Download mode offers a link that downloads the installer instead of the restart command.
        _ when offer.Mode == DesktopUpdateMode.Download => new WindowNotification
        {
            Id = TheOffer,
            Kind = NotificationKind.Info,
            Title = Text["Update_Available", offer.Version],
            Link = new NotificationLink
            {
                Label = Text["Update_Download"],
                OnClick = Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this,
                    () => Check.DownloadAsync(CancellationToken.None)),
            },
        },
        _ => new WindowNotification
        {
            Id = TheOffer,
            Kind = NotificationKind.Info,
            Title = Text["Update_Available", offer.Version],
            Action = new NotificationAction
            {
                Label = offer.Downloading
                    ? Text["Update_Downloading", offer.Progress]
                    : Text["Update_Restart"],
                Disabled = offer.Downloading,
                OnClick = Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, UpdateAsync),
            },
        },
    };

    /// <summary>
    /// The callback receives ApplyAsync as its continuation; if it never invokes it, the update is
    /// not applied.
    /// </summary>
    private Task UpdateAsync() => BeforeUpdating.HasDelegate
        ? BeforeUpdating.InvokeAsync(ApplyAsync)
        : ApplyAsync();

    private async Task ApplyAsync()
    {
        // A failed replacement is reported as an error announcement.
        if (!await Check.ApplyAsync(CancellationToken.None))
        {
            // Goes through the shared service, so the failure stays on screen until closed like
            // any error.
            Notifications.Show(NotificationKind.Error, Text["Update_Failed"]);
        }
    }

    private void Close(Guid id)
    {
        // The offer's identifier is the all-zero value, which Guid.NewGuid does not produce, so it
        // never matches a service announcement.
        if (id == TheOffer)
        {
            // Dismissing the offer goes to the update check rather than the notification service,
            // which never holds it.
            Check.Dismiss();
        }
        else
        {
            Notifications.Close(id);
        }
    }

    /// <summary>
    /// Events may arrive on timer or background threads; InvokeAsync marshals the redraw onto the
    /// renderer's context.
    /// </summary>
    private void Redraw() => InvokeAsync(StateHasChanged);

    private void Redraw(object? sender, EventArgs e) => Redraw();
}
