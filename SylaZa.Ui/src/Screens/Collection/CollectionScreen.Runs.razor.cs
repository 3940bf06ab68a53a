using SylaZa.Application.Requests;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Collections;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Runs;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using SylaZa.Ui.Components.Feedback;
using Microsoft.Extensions.Logging;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>The collection's screen: its requests as one tree, and whatever is open or unsaved
/// about them.</summary>
public sealed partial class CollectionScreen : ComponentBase, IAsyncDisposable
{
    private async Task<IReadOnlyList<TreeItem>> ItemsOfAsync(Guid? folder)
    {
        // Opening a folder asks its branch, not the whole collection's summary: the summary ships
        // every folder of a collection whole, so a screen that opens branch by branch would pay for
        // opening one branch on each of them. A branch carries the same requests and folders one
        // level below the folder, and nothing above it.
        var items = folder is { } branch ? (await Dispatcher.QueryAsync(new GetTreeBranch(Id, branch) { Whole = true })).Items : (await Dispatcher.QueryAsync(new GetCollectionTree(Id) { Whole = true })).Items;

        return items;
    }

    /// <summary>Starts the run that has been reported on, at the planned dispatch count, so its
    /// header reads what it sent against what it was about to at the close of every span.</summary>
    private async Task StartTheRunAsync(string name, RunCollection command, int planned)
    {
        // A run already going is not started twice, and once the collection has been left no new
        // run starts: _runLeft is disposed by then and its token could not be taken.
        if (_run is { Running: true } || _runLeft.IsCancellationRequested)
        {
            return;
        }

        // The previous attempt is forgotten before the new one is shown.
        _runStop?.Dispose();
        // Each attempt gets its own stop source, so stopping this attempt cancels only its
        // command; the stop source of the attempt before is disposed first.
        _runStop = new CancellationTokenSource();
        if (_run?.Command.RunId is { } previous)
        {
            await Dispatcher.SendAsync(new ForgetRunShown(previous));
        }

        // The attempt's own key, so its report keeps every span even when another attempt of this
        // collection runs at the same time (the collection discards no attempt either).
        var runId = Guid.NewGuid();
        // The same new key goes into the command and into the run, so the spans the stream
        // reports, the run tree queried by RunId and the export all name this one attempt.
        var run = new CollectionRun { Name = name, Command = command with { Stop = _runStop.Token, RunId = runId }, RunId = runId, Started = Clock.GetUtcNow(), Planned = planned };
        _run = run;
        // The close guard is set before the run is drawn, so a close asked from the first frame
        // already sees a run going.
        GuardTheRun();
        if (_frame is not null)
        {
            await _frame.OpenAsync("run");
        }

        DrawTheRun();
        // Not awaited: the run is followed in the background while starting returns, and
        // FollowAsync catches the leave's cancellation itself.
        FollowAsync(run);
    }

    /// <summary>Keeps the run at the end: its exchanges already reached the history and are not
    /// taken back, so what the caller reports is kept marked stopped.</summary>
    private async Task FollowAsync(CollectionRun run)
    {
        try
        {
            // The stream ends on _runLeft, not on the run's own stop: stopping the run cancels the
            // command's Stop token, and the stream then ends however the dispatcher ends it.
            await foreach (var progress in Dispatcher.Stream(run.Command, _runLeft.Token))
            {
                run.Add(progress);

                // The run is drawn once it has spent the pause since the last draw — drawing at
                // every report queued a render for each of them.
                DrawTheRunSpaced(run);
            }
        }
        catch (OperationCanceledException) when (_runLeft.IsCancellationRequested)
        {
            // The collection was left, which stops the run; whatever it saw is not shown.
        }
        finally
        {
            // The run is ended in every case, even when the stream throws, so Running turns false
            // and the export and a later start are not held back forever.
            run.End(Clock.GetUtcNow());
            _runGuard?.Dispose();
            _runGuard = null;

            // A close the user kept waiting on the run ends then.
            _quittingDuringRun?.TrySetResult(!_runLeft.IsCancellationRequested);
            _quittingDuringRun = null;
        }

        // A collection left under the run keeps what it will not show, the next one reading it like
        // the rest of the history.
        if (!_runLeft.IsCancellationRequested)
        {
            // The last progress is drawn at once, not spaced, so the final counts are never held
            // back behind a pending timer.
            await DrawTheRunNowAsync(run);
        }
    }

    /// <summary>Draws the run now when the last draw is a pause behind, otherwise once that pause has
    /// been spent: at most one draw per pause whatever the rate of the reports, so the noise between
    /// the draws — each a render over the whole outcome log — is what the pause saves.</summary>
    private void DrawTheRunSpaced(CollectionRun run)
    {
        lock (_runDrawing)
        {
            // A draw is already planned: reports that arrive before it only change the run, and
            // the planned draw picks them up.
            if (_runDrawLater is not null)
            {
                return;
            }

            // With no earlier draw the pause counts as spent, so the first report is drawn at
            // once.
            var since = _runDrawnAt is { } at ? Clock.GetElapsedTime(at) : RunDrawInterval;
            if (since < RunDrawInterval)
            {
                // The timer fires once, after what is left of the pause. For example, with a 250
                // ms interval and 100 ms since the last draw, it fires in 150 ms. It goes through
                // InvokeAsync because timer callbacks arrive off the renderer's thread.
                _runDrawLater = Clock.CreateTimer(_ => InvokeAsync(() => DrawTheRunNowAsync(run)), null, RunDrawInterval - since, Timeout.InfiniteTimeSpan);
                return;
            }
        }

        // Drawn outside the lock: DrawTheRunNowAsync takes the same lock itself, and the awaits
        // after it must not run while the lock is held.
        DrawTheRunNowAsync(run);
    }

    /// <summary>Draws the run at its last progress now, folding what spans had come in by the report
    /// already shown.</summary>
    private async Task DrawTheRunNowAsync(CollectionRun run)
    {
        lock (_runDrawing)
        {
            // Any pending timer is cleared and the draw time is stamped here, so the next spaced
            // report measures its pause from this draw.
            _runDrawLater?.Dispose();
            _runDrawLater = null;
            _runDrawnAt = Clock.GetTimestamp();
        }

        if (_runLeft.IsCancellationRequested)
        {
            return;
        }

        // The attempt goes first: when this is the attempt's first report, its row is what the
        // history's projection picks for the collection's rows, and the tree is loaded after it.
        HistoryChanged();
        try
        {
            // The query is cancelled by leaving the collection, so a screen that was left is never
            // laid out from a late answer.
            run.Lay(await Dispatcher.QueryAsync(new GetRunTree(run.RunId), _runLeft.Token));
        }
        catch (OperationCanceledException) when (_runLeft.IsCancellationRequested)
        {
            return;
        }

        DrawTheRun();
    }

    private void StopTheRun()
    {
        if (_run is { Running: true } run)
        {
            run.Stop();
            // The run is marked stopped before its token is cancelled, so what it reports from
            // then on is kept as stopped.
            _runStop?.Cancel();
        }
    }

    private void GuardTheRun()
    {
        _runGuard?.Dispose();

        // The check says nothing itself: it asks the screen, which confirms if the user quits while
        // the collection runs, and the user's choice is its answer.
        _runGuard = Windows.Window.AddCloseGuard(async (ending, _) =>
        {
            // Once the screen is closed the guard never blocks the window.
            if (_closed.IsCancellationRequested)
            {
                return true;
            }

            var answer = Task.FromResult(true);
            // The dialog state must change on the renderer's thread. The answer task is taken
            // there and awaited outside it, so the guard waits for the user's choice without
            // holding the renderer.
            await InvokeAsync(() =>
            {
                answer = AllowsClosingDuringTheRunAsync(ending);
                StateHasChanged();
            });
            return await answer;
        });

        // The guard of the collection being edited is set again after the run's guard.
        _closeGuard?.Dispose();
        GuardTheClosing();
    }

    /// <summary>Confirms closing the window while the collection runs: the user chooses between
    /// leaving the run going and stopping it, and only choosing to stop lets the window close. A
    /// close under way does not ask twice.</summary>
    private Task<bool> AllowsClosingDuringTheRunAsync(DesktopEnding ending)
    {
        if (_closed.IsCancellationRequested)
        {
            return Task.FromResult(false);
        }

        if (_run is not { Running: true })
        {
            return Task.FromResult(true);
        }

        // A question that is still open is answered false before a new one replaces it, so a
        // caller waiting on it is never left hanging.
        _quittingDuringRun?.TrySetResult(false);
        // Continuations run asynchronously, so the close that was waiting does not resume inside
        // TrySetResult while this screen's state is still being set.
        _quittingDuringRun = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // A window closed while other windows are open names the session it holds; otherwise the
        // application is quitting.
        _runClosesTheWindowOf = ending == DesktopEnding.WindowClosing && Windows.OthersAreOpen ? Session.Open?.Name : null;

        return _quittingDuringRun.Task;
    }

    internal string QuitDuringRunTitle => _runClosesTheWindowOf is { } name
        ? Text["Collection_Run_CloseWindowTitle", name]
        : Text["Collection_Run_QuitTitle"];

    internal string QuitDuringRunTitleKey => _runClosesTheWindowOf is null
        ? "Collection_Run_QuitTitle"
        : "Collection_Run_CloseWindowTitle";

    internal string QuitDuringRunConfirm => _runClosesTheWindowOf is null
        ? Text["Collection_Run_QuitConfirm"]
        : Text["Collection_Run_CloseWindowConfirm"];

    internal void StopTheRunAndClose()
    {
        // The pending question is cleared first, so the run's end in FollowAsync finds nothing to
        // answer and the user's choice is the only answer given.
        var quitting = _quittingDuringRun;
        _quittingDuringRun = null;
        StopTheRun();
        // True lets the window close, and that comes only once the run has been told to stop.
        quitting?.TrySetResult(true);
    }

    internal void KeepTheRun()
    {
        var quitting = _quittingDuringRun;
        _quittingDuringRun = null;
        quitting?.TrySetResult(false);
    }

    private async Task ExportTheRunAsync(RunReportFormat format)
    {
        CollectionRun? run = _run;
        // Only a finished run is exported, because the report of a running attempt still grows.
        if (run is null or { Running: true })
        {
            return;
        }

        // The file written is the report of the last attempt, as JSON or as JUnit XML.
        var (kind, contentType) = format != RunReportFormat.JUnit
            ? (new FileKind(Text["Collection_Run_JsonKind"], [".json"]), "application/json")
            : (new FileKind(Text["Collection_Run_JUnitKind"], [".xml"]), "application/xml");

        await FileSaving.SaveAsync(SuggestedFileName.From(Text["Collection_Run_FileName", run.Name], contentType), kind,
            (stream, cancellationToken) => Dispatcher.QueryAsync(new ExportRunReport() { Started = run.Started, Ended = run.Ended, Interrupted = run.Interrupted, RunId = run.Command.RunId, Format = format, Destination = stream }, cancellationToken), CancellationToken.None);
    }

    private void LeaveTheRun()
    {
        _runGuard?.Dispose();
        _runGuard = null;
        // A close that was waiting is answered false before the run is dropped.
        KeepTheRun();
        _runLeft.Cancel();
        // _runLeft is disposed here, which is why StartTheRunAsync refuses to start once it has
        // been cancelled.
        _runLeft.Dispose();
        _runStop?.Dispose();
        lock (_runDrawing)
        {
            _runDrawLater?.Dispose();
            _runDrawLater = null;
        }
    }

    [Inject] private ScheduledReportRequests ReportRequests { get; set; } = null!;

    [Inject] private ScheduledReportLinks ReportLinks { get; set; } = null!;

    /// <summary>The line of the tree's contextual menu that schedules the collection's runs.</summary>
    private PopupLine ScheduleMenuLine => new() { Key = ScheduleLine, Label = Text["Collection_Schedule"], Icon = "general/history" };

    /// <summary>Last run, or its schedules.</summary>
    private IReadOnlyList<Jalronor.Sdk.Ui.Components.Tabs.HeaderTabItem> RunTabs => [
        new() { Key = "run", Label = Text["Collection_Run_LastTab"] },
        new() { Key = ScheduledTab, Label = Text["Collection_Run_ScheduledTab"] }];

    /// <summary>The schedules' unseen runs in words, absent once they have been seen.</summary>
    private string? UnseenLabel => _unseen switch
    {
        0 => null,
        1 => Text["Collection_Run_UnseenOne"].Value,
        var count => Text["Collection_Run_Unseen", count].Value,
    };

    private void FollowTheSchedules()
    {
        ReportRequests.Asked += ReportAsked;
        // Report links are run on the renderer's thread, and the screen is redrawn after the
        // report is opened.
        _reportLinks = ReportLinks.Follow(ended => InvokeAsync(async () => { await OpenTheReportAsync(ended); StateHasChanged(); }));
    }

    private void LeaveTheSchedules()
    {
        _schedulesFollowed?.Cancel();
        _schedulesFollowed?.Dispose();
        _schedulesFollowed = null;
        ReportRequests.Asked -= ReportAsked;
        _reportLinks?.Dispose();
    }

    private async Task ReadTheSchedulesAsync()
    {
        // The watch is made again only when the collection changes, so going back to the same Id
        // keeps the watch it already has.
        if (_schedulesOf != Id)
        {
            _schedulesFollowed?.Cancel();
            _schedulesFollowed?.Dispose();
            _schedulesOf = Id;
            var followed = _schedulesFollowed = new CancellationTokenSource();

            // The first answer is what is read just below, so it lets go of nothing; every later
            // change is taken by the screen.
            var first = true;
            // The watch is bound to its own token source, which the next collection or
            // LeaveTheSchedules cancels.
            var count = Watches.Follow(Dispatcher, new WatchRunSchedules(Id), change =>
            {
                if (first)
                {
                    first = false;
                    return Task.CompletedTask;
                }

                return InvokeAsync(() => TakeTheSchedules(change));
            }, Log, _ => Task.CompletedTask, followed.Token);

            try
            {
                // The count comes from the first answer the watch reads, and the callback skips
                // that same answer so it is not taken twice.
                _unseen = (await count.LastAsync(followed.Token)).Unseen;
            }
            catch (OperationCanceledException) when (followed.IsCancellationRequested)
            {
                // Left this collection; whatever the watch read is not kept.
            }
            catch (Exception) when (!followed.IsCancellationRequested)
            {
                // The schedules are not on their own, the grid says whatever has to be said
                // about the connection, and the watch starts again when the collection is reopened.
            }
        }

        // A report asked for this collection before its screen opened is shown now.
        if (ReportRequests.Take(Id) is { } report)
        {
            await ShowTheReportAsync(report);
        }
    }

    private void TakeTheSchedules(RunSchedulesChanged change)
    {
        // The version always goes up by one, so the components watching the schedules see a change
        // even when the same schedule changes twice.
        _schedulesChanged.Update(before => new SylaZa.Ui.Components.Runs.ScheduleChange(before.Version + 1, change.ScheduleId));
        // The screen is only redrawn when the unseen count actually changes.
        if (change.Unseen != _unseen)
        {
            _unseen = change.Unseen;
            StateHasChanged();
        }
    }

    /// <summary>A report being asked for this collection: it is taken and shown.</summary>
    private void ReportAsked(Guid collection)
    {
        // Requests for other collections are left in place for their own screens to take.
        if (collection != Id)
        {
            return;
        }

        InvokeAsync(async () =>
        {
            // The request is taken on the renderer's thread; Take removes it, so a report asked
            // twice is shown once.
            if (ReportRequests.Take(Id) is { } report)
            {
                await ShowTheReportAsync(report);
                StateHasChanged();
            }
        });
    }

    /// <summary>The scheduling pill the menu opens with: the environments of the collection, so the
    /// schedule can be told which one to use, and the schedule being edited, if any.</summary>
    internal RunScheduling SchedulingOf(ScheduleAsked asked)
    {
        // When there are no environments yet, the list is empty.
        return new RunScheduling { Environments = [.. (_environments?.Environments ?? Array.Empty<Contracts.Environments.EnvironmentDraft>()).Select(environment => new ScheduleEnvironment(environment.Id, environment.Name))], Edited = asked.Edited };
    }

    /// <summary>Asks the application to take a schedule of the collection's tree: a new one, or a
    /// change under its identity.</summary>
    internal async Task ScheduleAsync(ScheduleAsked asked, ScheduleOptions options)
    {
        // The scheduling pill is closed before the answer arrives, even when the schedule is
        // refused.
        _scheduling = null;
        var change = await Dispatcher.SendAsync(new ScheduleRuns()
        {
            Action = asked.Edited is null ? ScheduleRunsAction.Create : ScheduleRunsAction.Change,
            CollectionId = Id,
            ScheduleId = asked.Edited?.Id,
            FolderId = asked.Folder,
            Name = asked.Name,
            EnvironmentId = options.EnvironmentId,
            Interval = options.Interval,
            DailyAt = options.DailyAt,
            Unchecked = options.Run.Unchecked,
            Iterations = options.Run.Iterations,
            Delay = options.Run.Delay,
            StopOnFirstFailure = options.Run.StopOnFirstFailure,
            DataFile = options.Run.DataFile,
        });

        if (change.Refusal is { } refusal)
        {
            Notifications.Show(new()
            {
                Key = string.Empty,
                Kind = NotificationKind.Warning,
                Title = refusal == RunScheduleRefusal.TooMany ? Text["Collection_Schedule_TooMany", 10] : Text["Collection_Schedule_Refused"],
            });

            return;
        }

        await OpenTheScheduledTabAsync();
        StateHasChanged();
    }

    /// <summary>Moves the runs page between the collection's last attempt and its schedules: opening
    /// the schedules marks their runs seen.</summary>
    private async Task ChooseTheRunTabAsync(string key)
    {
        _runTab = key;
        if (key == ScheduledTab)
        {
            await SeeTheScheduledRunsAsync();
        }
    }

    private async Task SeeTheScheduledRunsAsync()
    {
        // The count is cleared before the send, so the label goes at once, without waiting for the
        // next watch change.
        _unseen = 0;
        await Dispatcher.SendAsync(new SeeScheduledRuns(Id));
    }

    /// <summary>Opens the run tab on the schedules page.</summary>
    private async Task OpenTheScheduledTabAsync()
    {
        await ChooseTheRunTabAsync(ScheduledTab);
        if (_frame is not null)
        {
            await _frame.OpenAsync("run");
        }
    }

    /// <summary>Keeps the scheduled run's report to show and opens the schedules page.</summary>
    private async Task ShowTheReportAsync(ScheduledReport report)
    {
        _reportAsked = report;
        await OpenTheScheduledTabAsync();
    }

    private Task OpenTheReportAsync(ScheduledRunEnded ended)
    {
        var report = new ScheduledReport(ended.ScheduleId, ended.Run.Started);
        if (ended.CollectionId == Id)
        {
            return ShowTheReportAsync(report);
        }

        // Another collection's schedule: over to it, the report waiting for its screen.
        ReportRequests.Ask(ended.CollectionId, report);
        // The report waits in ReportRequests and is read by ReadTheSchedulesAsync once the other
        // screen opens.
        Switch(ended.CollectionId.ToString());
        return Task.CompletedTask;
    }

    [Inject] private TimeProvider Clock { get; set; } = null!;

    private string Scope => RenromexSession.ScopeOf(Id);

    /// <summary>Starts keeping the session: it is written after an edit has lain unwritten for the
    /// save interval.</summary>
    private void StartKeepingTheSession() => _sessionSave = new SpacedSave(Clock, SaveInterval, InvokeAsync, KeepTheSessionAsync);

    /// <summary>Reads the kept session ahead of the tree's rows and the requests' open bodies — a
    /// store that cannot be read is a fresh workspace.</summary>
    private async Task ReadTheSessionAsync()
    {
        RenromexSession kept;
        try
        {
            kept = await Dispatcher.QueryAsync(new Jalronor.Sdk.Desktop.Sessions.GetEditorSession<RenromexSession>(Scope));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only read failures fall back to a fresh session; any other failure goes up.
            kept = RenromexSession.Fresh;
        }

        _kept = kept;
        _requestLabel = kept.RequestLabel;
    }

    /// <summary>Takes the kept session into the loaded tree: the expanded folders that still are
    /// folders, the selection when it still is a place, the tabs still asked, regrouped over what
    /// is already open.</summary>
    private async Task RestoreTheSessionAsync()
    {
        var kept = _kept ?? RenromexSession.Fresh;

        var restored = new List<Guid>(kept.Expanded.Count);
        foreach (var folder in kept.Expanded)
        {
            if (Find(folder) is { Kind: TreeItemKind.Folder })
            {
                restored.Add(folder);
            }
        }

        // The favourites are a screen decision like the open tree's expanded folders.
        RestoreTheFavorites(kept.Favorites, kept.FavoritesClosed);

        // A selection whose place no longer exists is dropped; Guid.Empty only stands in for no
        // selection when the tree is searched.
        _treeState.Restore(restored, Find(kept.Selected ?? Guid.Empty) is null ? null : kept.Selected);
        // The favourites restored are drawn from branches the tree may not have read.
        await KeepTheFavoritesThereAsync();
        LayOutTheTree();

        // The kept tabs reopen as one editor per request: a request kept in several tabs is read
        // once and shared.
        var read = new Dictionary<Guid, OpenRequest>();
        var groups = new List<EditorTabGroup<OpenRequest>>();
        var notReopened = 0;
        foreach (var group in kept.Editor.Groups)
        {
            var tabs = new List<OpenRequest>();
            foreach (var tab in group.Tabs)
            {
                // A request is read once, even when it failed, so a missing request kept in
                // several tabs counts once among those not reopened.
                if (!read.TryGetValue(tab.Id, out var opened))
                {
                    opened = await ReopenAsync(tab);
                    read[tab.Id] = opened;
                    // Only request tabs that could not be reopened are counted.
                    if (opened is null && tab.Kind == RenromexTabKind.Request)
                    {
                        notReopened++;
                    }
                }

                if (opened is not null)
                {
                    tabs.Add(opened);
                }
            }

            // A group is kept even when none of its tabs reopened.
            groups.Add(EditorTabGroup<OpenRequest>.Of(tabs, group.Selected));
        }

        _notReopened = notReopened;

        var focused = WithTheTabsOpenedMeanwhile(groups, kept.Editor.FocusedGroup);
        _workspace.FromSession(EditorSession<OpenRequest>.Of(groups, focused, kept.Editor.Orientation, kept.Editor.ToolWindowOpen));
    }

    /// <summary>Adds, as a tab of the group the user is in, every tab the editor holds beyond what
    /// the kept tabs reopened — an arm made while this lasted — and turns the user to where it is.
    /// Without this, settling the restore would keep only what it reopened: the screen's only
    /// merge would be the one after it, and an arm done meanwhile would stand unseen and unkept.</summary>
    private int WithTheTabsOpenedMeanwhile(List<EditorTabGroup<OpenRequest>> groups, int focusedGroup)
    {
        // One tab is one request: the copies the editor holds are its one instance under two keys.
        var opened = new HashSet<string>(StringComparer.Ordinal);
        foreach (var group in groups)
        {
            foreach (var tab in group.Tabs)
            {
                opened.Add(tab.Key);
            }
        }

        // The tabs opened meanwhile go to the group the user was in.
        var before = Math.Clamp(focusedGroup, 0, Math.Max(groups.Count - 1, 0));

        // The editor lists its groups in order and a group lists its tabs in order, both as the
        // user left them: walking them appends what the user's own.
        foreach (var group in _workspace.Groups)
        {
            foreach (var tab in group.Tabs)
            {
                // Add is false for a tab already in the restored groups, so only tabs opened
                // meanwhile are appended, each once.
                if (opened.Add(tab.Key))
                {
                    if (groups.Count == 0)
                    {
                        groups.Add(EditorTabGroup<OpenRequest>.Empty);
                    }

                    groups[before] = groups[before].Opened(tab);
                }
            }
        }

        return before;
    }
}
