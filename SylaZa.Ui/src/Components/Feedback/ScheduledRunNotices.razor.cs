using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Runs;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// Follows every background run's finish and tells one the reader can close or open, on
/// whichever window is current whichever view is showing.
/// </summary>
public sealed partial class ScheduledRunNotices : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _gone = new();

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private WindowNotificationCentre Notifications { get; set; } = null!;

    [Inject]
    private ScheduledReportLinks Links { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ScheduledRunNotices> Text { get; set; } = null!;

    [Inject]
    private ILogger<ScheduledRunNotices> Log { get; set; } = null!;

    /// <summary>
    /// The key a run on the schedule is told under — one per schedule, so two schedules'
    /// finishes never shadow one another.
    /// </summary>
    /// <param name="schedule">
    /// The schedule a run was created on.
    /// </param>
    public static string KeyOf(Guid schedule) => $"scheduled-run-{schedule:N}";

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // The follow is not awaited; it runs until the component is disposed, and each note is
        // marshalled onto the renderer through InvokeAsync.
        Dispatcher.FollowAsync(
            new WatchScheduledRunsEnded(),
            ended => ended is not null
                ? InvokeAsync(() => Tell(ended))
                : Task.CompletedTask,
            Log,
            _ => Task.CompletedTask,
            _gone.Token);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Cancelling before disposing stops the follow, so no note is told to a disposed
        // component.
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>
    /// Shows one finish as a note named after the schedule and carrying the report link —
    /// never one that is not notable.
    /// </summary>
    private void Tell(ScheduledRunEnded ended)
    {
        if (!ended.Notable)
        {
            return;
        }

        // The service is captured in a local so the click callback does not reach back into this
        // component, which may be gone by the time the link is clicked.
        var links = Links;
        // A null receiver is passed because the click only opens a report and leaves this
        // component with nothing to re-render.
        var open = new EventCallback(null, new Func<Task>(() => links.OpenAsync(ended)));

        var title = TitleKeyOf(ended);
        // The key is per schedule, so a later finish on the same schedule replaces its earlier
        // note instead of stacking.
        Notifications.Show(
            new NotificationItem
            {
                Key = KeyOf(ended.ScheduleId),
                Message = title,
                Kind = ended.Run.Succeeded ? NotificationKind.Info : NotificationKind.Warning,
                Title = Text[title, ended.Name, ended.Run.NotPassed, ended.Run.Requests],
                Links =
                [
                    new Jalronor.Sdk.Ui.Components.Feedback.NotificationLink
                    {
                        Label = Text["ScheduledRunNotices_ViewReport"],
                        OnClick = open,
                    },
                ],
            });
    }

    private static string TitleKeyOf(ScheduledRunEnded ended)
    {
        var run = ended.Run;
        if (run is not null && run.Succeeded)
        {
            return "ScheduledRunNotices_Recovered";
        }

        // A failed run with no requests not passed reads as incomplete rather than failed.
        if (run is not null && run.NotPassed == 0)
        {
            return "ScheduledRunNotices_Incomplete";
        }

        // A single request takes the singular message; any other count, or no run at all, takes
        // the plural one.
        return run?.Requests == 1
            ? "ScheduledRunNotices_FailedOne"
            : "ScheduledRunNotices_Failed";
    }
}
