/*
 * Runs collections end to end against a local HTTP server and checks what the server heard, in
 * order. Each test builds a two-request collection through the dispatcher, then runs it with a
 * data file, either by draining a streamed run command or by driving the collection screen's menu
 * and run dialog in bUnit. The tests compare the run tree, the exported JSON report, the rendered
 * report rows and the requests. Other tests cover prompts about unsaved edits, closing the window
 * mid-run, a schedule that falls due under a fake clock, removing schedules with their collection,
 * previewing data files and schedule limits. A hosting startup puts the fake clock into the app's
 * services before the app registers its own.
 */
using System.Text.Json;
using Bunit;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Screens.Collection;

[assembly: HostingStartup(typeof(Renromex.Tests.Desktop.RunsTests.ClockOfTheTest))]

namespace Renromex.Tests.Desktop;

public sealed class RunsTests
{
    /// <summary>
    /// A header row and two data rows, so a run over it has two iterations. The first row's code
    /// 200 passes the status request's test, and the second row's code 500 fails it.
    /// </summary>
    private const string Data = "code,user\n200,ann\n500,bob\n";

    [Fact]
    public async Task A_run_with_a_CSV_data_file_lays_each_iterations_steps_with_their_outcomes_and_exports_its_report()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        // The caller picks the run id so the tree and the report can be queried by it once the run
        // is over.
        var runId = Guid.NewGuid();
        // Taken before the run starts and handed to the export as its start time.
        var started = DateTimeOffset.UtcNow;

        // The streamed items are ignored; reading the stream to its end makes the run finish
        // before the tree is queried. Iterations is 2, one for each data row.
        await foreach (var _ in app.Dispatcher.Stream(new RunCollection { CollectionId = two, DataFile = Write(app, "data.csv", Data), Iterations = 2, RunId = runId }))
        {
        }

        // Each top-level row is an iteration, and its children are the steps, labelled by request
        // name with their outcome icon. The second iteration takes the failing icon of its status
        // step.
        var tree = await app.Dispatcher.QueryAsync(new GetRunTree(runId));
        Assert.Equal(
            ["Iteration 1: status greenCheckmark, echo greenCheckmark", "Iteration 2: status status/error, echo greenCheckmark"],
            tree.Rows.Items.Select(iteration => $"{iteration.Label}: " + string.Join(", ", iteration.Children!.Select(step => $"{step.Label} {step.Icon}"))));
        // The {{code}} and {{user}} placeholders are filled from the row of each iteration, in row
        // order.
        Assert.Equal(["GET /status/200", "GET /echo/ann", "GET /status/500", "GET /echo/bob"], server.Heard);

        using var exported = new MemoryStream();
        // The report is written into the memory stream; ToArray then reads all of its bytes,
        // whatever the stream's position.
        await app.Dispatcher.QueryAsync(new ExportRunReport { Started = started, Ended = DateTimeOffset.UtcNow, RunId = runId, Format = RunReportFormat.Json, Destination = exported });
        using var report = JsonDocument.Parse(exported.ToArray());
        // The report counts iterations from 0, while the tree labels them from 1. Each step
        // carries its data row under "data".
        Assert.Equal(
            ["0 status passed ann", "0 echo passed ann", "1 status failed bob", "1 echo passed bob"],
            report.RootElement.GetProperty("steps").EnumerateArray().Select(step =>
                $"{step.GetProperty("iteration")} {step.GetProperty("name").GetString()} {step.GetProperty("outcome").GetString()} {step.GetProperty("data").GetProperty("user").GetString()}"));
    }

    [Fact]
    public async Task The_run_dialog_runs_the_data_file_stopping_at_the_first_failure_and_the_run_window_shows_the_report_and_runs_it_again()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        string data = Write(app, "data.csv", Data);
        await using var screens = Screens.Of(app);
        var screen = Open(screens, two);

        // Ticking stop-on-failure makes the run halt after the failing status step of the second
        // iteration. That step's echo request is never sent, which gives 3 of 4 steps.
        RunFromTheMenu(screen, data, dialog => Do(dialog, ".run-dialog-stop input[type=checkbox]", box => box.Change(true)));

        screen.WaitForAssertion(() => Assert.Contains("3 of 4 steps · 2 passed · 1 failed", screen.Markup), TimeSpan.FromSeconds(10));
        // The report tree's items come in document order: the first iteration with both of its
        // steps, then the second iteration with only the step that ran.
        screen.WaitForAssertion(() => Assert.Equal(
            ["Iteration 1 greenCheckmark", "status greenCheckmark", "echo greenCheckmark", "Iteration 2 status/error", "status status/error"],
            screen.FindAll(".run-report [role=treeitem]").Select(row =>
                $"{row.QuerySelector(".tree-label")!.TextContent.Trim()} {row.QuerySelector(".tree-icon")!.GetAttribute("data-icon")}")), TimeSpan.FromSeconds(5));
        Assert.Equal(["GET /status/200", "GET /echo/ann", "GET /status/500"], server.Heard);

        // Running again repeats the same settings, so it sends three more requests and halts at
        // the same failure: 3 + 3 = 6.
        Do(screen, "[data-action=run-again]", button => button.Click());
        screen.WaitForAssertion(() => Assert.Equal(6, server.Heard.Count), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_run_asks_about_unsaved_changes_and_runs_what_is_saved_or_saves_them_first()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        // One data row, so each run sends exactly two requests.
        string data = Write(app, "data.csv", "code,user\n200,ann\n");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, two);
        // Double-clicking echo opens it for editing. The address typed next adds a query and stays
        // unsaved.
        screen.WaitForAssertion(() => screen.FindAll(".collection-tree-keys [role=treeitem]").Single(row => row.TextContent.Contains("echo")).DoubleClick());
        // In an interpolated string, four braces on each side yield the literal {{user}}
        // placeholder.
        Do(screen, "input[aria-label=Address]", address => address.Input($"{server.Address}/echo/{{{{user}}}}?edited=1"));

        // Run the saved version, then save and run.
        foreach (string answer in new[] { "confirm", "alternative" })
        {
            // The count taken before each run lets the wait look for exactly two more requests.
            int heard = server.Heard.Count;
            RunFromTheMenu(screen, data);
            // "confirm" runs what is saved, and "alternative" saves the edit first, as the
            // recorded paths below show.
            Do(screen, ".confirmation-alert [data-action=" + answer + "]", button => button.Click());
            screen.WaitForAssertion(() => Assert.Equal(heard + 2, server.Heard.Count), TimeSpan.FromSeconds(10));
        }

        // The edited query shows up only on the second run, after the save.
        Assert.Equal(["GET /status/200", "GET /echo/ann", "GET /status/200", "GET /echo/ann?edited=1"], server.Heard);
    }

    [Fact]
    public async Task Closing_the_window_while_the_collection_runs_asks_and_stopping_the_run_lets_it_close()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        await using var screens = Screens.Of(app);
        var screen = Open(screens, two);
        // A 10-second delay holds back the second request, so the window can be closed while the
        // run is still going.
        RunFromTheMenu(screen, Write(app, "data.csv", "code,user\n200,ann\n"), dialog => Do(dialog, ".run-dialog input[aria-label='Delay (ms)']", delay => delay.Input("10000")));
        screen.WaitForAssertion(() => Assert.Single(server.Heard), TimeSpan.FromSeconds(10));

        // The close request is started but not awaited. It waits on the alert about quitting
        // during a run.
        var closing = app.Services.GetRequiredService<IDesktopWindow>().RequestCloseAsync(CancellationToken.None);

        Do(screen, ".quit-during-run-alert [data-action=confirm]", button => button.Click());
        // WaitAsync throws a TimeoutException if closing takes over 10 seconds. True means the
        // window was allowed to close.
        Assert.True(await closing.WaitAsync(TimeSpan.FromSeconds(10)));
        // The stopped run is shown as interrupted, and the held-back second request was never
        // sent.
        screen.WaitForAssertion(() => Assert.Contains("(interrupted)", screen.Markup), TimeSpan.FromSeconds(10));
        Assert.Single(server.Heard);
    }

    [Fact]
    public async Task A_schedule_falls_due_runs_through_the_scheduler_keeps_its_report_and_tells_its_end_in_a_notice_that_opens_it()
    {
        await using var server = await LocalServer.StartAsync();
        // The fake clock stands still until the test advances it, so the schedule's due time can
        // be predicted exactly.
        var clock = new FakeTimeProvider(new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero));
        // Starts the app through the hosting startup below, so its services use this clock.
        await using var app = await ClockOfTheTest.StartAsync(clock);
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        string data = Write(app, "data.csv", Data);
        await using var screens = Screens.Of(app);
        var screen = Open(screens, two);

        Do(screen, ".collection-tree-keys [role=tree]", tree => tree.ContextMenu());
        Do(screen, "[role=menuitem][data-key=schedule]", line => line.Click());
        Do(screen, "[role=dialog] select[data-field=interval]", interval => interval.Change(nameof(RunScheduleInterval.FiveMinutes)));
        Do(screen, ".run-dialog input[aria-label='Data file']", file => file.Input(data));
        // The preview reads the file before submit; its two rows become two iterations.
        screen.WaitForAssertion(() => Assert.Contains("2 rows", screen.Find(".run-dialog-data-preview").TextContent));
        Do(screen, "[role=dialog] [data-action=submit]", button => button.Click());
        screen.WaitForAssertion(() => Assert.Contains("5 minutes", screen.Find(".scheduled-runs table").TextContent));
        var schedule = Assert.Single(await app.Dispatcher.QueryAsync(new ListRunSchedules(two)));
        // The first run falls due one interval, five minutes, after the clock's current time.
        // Nothing is sent on creation.
        Assert.Equal((RunScheduleInterval.FiveMinutes, clock.GetUtcNow().AddMinutes(5)), (schedule.Interval, schedule.Next));
        Assert.Empty(server.Heard);

        // Moving the fake clock past the due time makes the scheduler start the run with no real
        // waiting.
        clock.Advance(TimeSpan.FromMinutes(5));

        // Two rows times two requests gives 4 requests. Only the status request of the 500 row
        // fails.
        screen.WaitForAssertion(() => Assert.Contains("Two: 1 of 4 requests failed", screen.Find(".window-notification").TextContent), TimeSpan.FromSeconds(10));
        var run = Assert.Single((await app.Dispatcher.QueryAsync(new ListScheduledRuns(two, schedule.Id, 0, 10))).Runs);
        // A scheduled run's report is looked up by collection, schedule and the run's start time.
        var report = await app.Dispatcher.QueryAsync(new ReadScheduledRunReport(two, schedule.Id, run.Started));
        Assert.Equal(
            [RunStepOutcome.Passed, RunStepOutcome.Passed, RunStepOutcome.Failed, RunStepOutcome.Passed],
            report.Steps.Select(step => step.Outcome));

        // The notice's link opens the report, whose level-1 tree items are the iterations.
        Do(screen, ".window-notification-link", link => link.Click());
        screen.WaitForAssertion(() => Assert.Equal(
            ["Iteration 1", "Iteration 2"],
            screen.FindAll(".scheduled-runs [role=treeitem][aria-level='1'] .tree-label").Select(label => label.TextContent.Trim())));
        // Opening the report brings the schedule's unseen count back to 0.
        Assert.Equal(0, (await app.Dispatcher.QueryAsync(new ListRunSchedules(two)))[0].Unseen);
    }

    [Fact]
    public async Task A_removed_collection_takes_its_schedules_and_their_reports_with_it()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid two = await TwoRequestsAsync(app.Dispatcher, server);
        // The schedule is made straight through the dispatcher, without the dialog.
        var made = await app.Dispatcher.SendAsync(new ScheduleRuns
        {
            Action = ScheduleRunsAction.Create, CollectionId = two, Name = "Two", DataFile = Write(app, "data.csv", Data), Iterations = 2,
        });
        Guid schedule = made.ScheduleId!.Value;
        // The run happens in the background, so its listing is polled until it appears.
        await app.Dispatcher.SendAsync(new RunScheduleNow(two, schedule));
        ScheduledRunSummary run = await EventuallyAsync(async () =>
            (await app.Dispatcher.QueryAsync(new ListScheduledRuns(two, schedule, 0, 1))).Runs.SingleOrDefault());
        // The report is shown to exist before removal, so the null at the end comes from removing
        // the collection.
        Assert.NotNull(await app.Dispatcher.QueryAsync(new ReadScheduledRunReport(two, schedule, run.Started)));

        await app.Dispatcher.RemoveCollectionAsync(two, default);

        Assert.Empty(await app.Dispatcher.QueryAsync(new ListRunSchedules(two)));
        Assert.Null(await app.Dispatcher.QueryAsync(new ReadScheduledRunReport(two, schedule, run.Started)));
    }

    /// <summary>
    /// Each case gives a file name, its content (null means the file is never written), the
    /// expected refusal reason and the expected row count. The JSON Lines case has a blank line
    /// that is not counted as a row. The array case is refused because a record is not an object,
    /// and the broken case ends in a cut-off record.
    /// </summary>
    [Theory]
    [InlineData("rows.csv", Data, null, 2)]
    [InlineData("rows.jsonl", "{\"code\":\"200\",\"user\":\"ann\"}\n\n{\"code\":\"500\",\"user\":\"bob\"}\n", null, 2)]
    [InlineData("missing.csv", null, IterationDataRefusalReason.NotFound, 0)]
    [InlineData("empty.csv", "", IterationDataRefusalReason.Empty, 0)]
    [InlineData("array.json", "[{\"code\":\"200\"}]", IterationDataRefusalReason.NotAnObject, 0)]
    [InlineData("broken.jsonl", "{\"code\":\"200\"}\n{\"code\":", IterationDataRefusalReason.InvalidRecord, 0)]
    public async Task Iteration_data_is_previewed_from_CSV_and_JSON_Lines_and_a_file_that_gives_no_rows_is_refused_with_why(
        string name, string? content, IterationDataRefusalReason? refusal, int count)
    {
        await using var app = await DesktopApp.StartAsync();
        // With no content, the path points at a file that was never written, which gives NotFound.
        string path = content is null ? Path.Combine(app.Folder, name) : Write(app, name, content);

        var preview = await app.Dispatcher.QueryAsync(new PreviewIterationData(path));

        // Comparing a tuple checks the reason and the count in one assertion. On refusal the count
        // is 0.
        Assert.Equal((refusal, count), (preview.Refusal?.Reason, preview.Count));
        if (refusal is null)
        {
            Assert.Equal(["code", "user"], preview.Columns);
            // Rows[1] is the second data row, with its values in column order; the CSV and JSON
            // Lines files give the same values.
            Assert.Equal(["500", "bob"], preview.Rows[1]);
        }
    }

    [Fact]
    public async Task A_schedule_is_refused_past_ten_a_collection_or_with_iterations_out_of_bounds_and_an_unknown_one_is_not_found()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        // Builds a create command that differs only in its iteration count.
        ScheduleRuns Create(int iterations) => new() { Action = ScheduleRunsAction.Create, CollectionId = shop, Name = "Shop", Iterations = iterations };

        // Iteration counts of 0 and 101 are refused; 1 is accepted below.
        Assert.Equal(RunScheduleRefusal.Iterations, (await app.Dispatcher.SendAsync(Create(0))).Refusal);
        Assert.Equal(RunScheduleRefusal.Iterations, (await app.Dispatcher.SendAsync(Create(101))).Refusal);
        // Ten schedules with one iteration each are accepted. The eleventh on the same collection
        // is refused as too many.
        for (int made = 0; made < 10; made++)
        {
            Assert.Null((await app.Dispatcher.SendAsync(Create(1))).Refusal);
        }

        Assert.Equal(RunScheduleRefusal.TooMany, (await app.Dispatcher.SendAsync(Create(1))).Refusal);
        // Pausing a schedule id that was never created reports NotFound.
        Assert.Equal(RunScheduleRefusal.NotFound,
            (await app.Dispatcher.SendAsync(new ScheduleRuns { Action = ScheduleRunsAction.Pause, CollectionId = shop, ScheduleId = Guid.NewGuid() })).Refusal);
    }

    /// <summary>A collection "Two" of two requests to the server: "status" answers {{code}} and tests for 200,
    /// "echo" echoes {{user}}.</summary>
    private static async Task<Guid> TwoRequestsAsync(IDispatcher dispatcher, LocalServer server)
    {
        Guid two = (await dispatcher.CreateCollectionAsync("Two", default)).CreatedId!.Value;
        // Four braces on each side yield the literal {{code}} placeholder, filled from the data
        // row at run time. The script's test passes only on status 200.
        await AddAsync("status", $"{server.Address}/status/{{{{code}}}}", "pm.test('ok', () => pm.response.to.have.status(200));");
        // The echo request has no test script; its steps pass in the runs above.
        await AddAsync("echo", $"{server.Address}/echo/{{{{user}}}}", string.Empty);
        return two;

        async Task AddAsync(string name, string url, string tests)
        {
            // A created request starts empty, and SaveRequest then stores its method, address and
            // script.
            Guid id = (await dispatcher.SendAsync(new CreateRequest(two, null, name))).CreatedId!.Value;
            await dispatcher.SendAsync(new SaveRequest(two, id, new RequestDraft { Method = RequestMethod.Get, Url = url, TestScript = tests }));
        }
    }

    /// <summary>The collection's screen, with its tree open as a user opens it.</summary>
    private static IRenderedComponent<CollectionScreen> Open(BunitContext screens, Guid collection)
    {
        var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, collection));
        // Waits for the collection tool window's button to be drawn, then clicks it. The screen is
        // ready once both requests show as tree items.
        screen.WaitForElement("[data-tool-window=collection]", TimeSpan.FromSeconds(10));
        Do(screen, "[data-tool-window=collection]", button => button.Click());
        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindAll(".collection-tree-keys [role=treeitem]").Count));
        return screen;
    }

    /// <summary>Runs the collection from its menu with the data file, as the dialog is set up beyond that.</summary>
    private static void RunFromTheMenu(IRenderedComponent<CollectionScreen> screen, string data, Action<IRenderedComponent<CollectionScreen>>? setUp = null)
    {
        // The run window takes the tree's place once a run has been shown.
        if (screen.FindAll(".collection-tree-keys [role=tree]").Count == 0)
        {
            // Clicking the collection tool window button brings the tree back, so the context menu
            // below has something to open on.
            Do(screen, "[data-tool-window=collection]", button => button.Click());
        }

        Do(screen, ".collection-tree-keys [role=tree]", tree => tree.ContextMenu());
        Do(screen, "[role=menuitem][data-key=run]", line => line.Click());
        // Typing the path makes the dialog read the file. The text and the enabled submit button
        // checked next show that it has.
        Do(screen, ".run-dialog input[aria-label='Data file']", file => file.Input(data));
        screen.WaitForAssertion(() => Assert.Contains("One iteration for each row", screen.Find(".run-dialog").TextContent));
        screen.WaitForAssertion(() => Assert.False(screen.Find("[role=dialog] [data-action=submit]").HasAttribute("disabled")));
        // Extra set-up runs on the filled-in dialog, just before submit.
        setUp?.Invoke(screen);
        Do(screen, "[role=dialog] [data-action=submit]", button => button.Click());
    }

    /// <summary>Does to an element what a user does, once it is drawn — again when it was drawn anew under the act,
    /// as the screen draws itself while it reads.</summary>
    private static void Do(IRenderedComponent<CollectionScreen> screen, string selector, Action<AngleSharp.Dom.IElement> act) =>
        screen.WaitForAssertion(() => act(screen.Find(selector)));

    /// <summary>
    /// Creates the app folder if needed, overwrites any file of the same name, and returns the full
    /// path.
    /// </summary>
    private static string Write(DesktopApp app, string name, string content)
    {
        Directory.CreateDirectory(app.Folder);
        string path = Path.Combine(app.Folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, about ten seconds plus the time of the reads. It
    /// returns the first non-null result and throws TimeoutException after that.
    /// </summary>
    private static async Task<T> EventuallyAsync<T>(Func<Task<T?>> read)
    {
        for (int tries = 0; tries < 100; tries++)
        {
            if (await read() is { } found)
            {
                return found;
            }

            await Task.Delay(100);
        }

        throw new TimeoutException("Nothing came.");
    }

    /// <summary>Registers the test's clock before <c>MauiProgram</c>'s own registrations, whose TryAdd then keep it:
    /// MauiProgram takes no registrations of a caller's, but the web host it runs on takes hosting startups. The
    /// startup stays named for the whole test run; an app started without a clock of this flow is left as it is.</summary>
    internal sealed class ClockOfTheTest : IHostingStartup
    {
        /// <summary>
        /// AsyncLocal keeps the clock visible only to code started from the flow that set it. Apps
        /// of other tests read null here and get no registration.
        /// </summary>
        private static readonly AsyncLocal<TimeProvider?> Clock = new();

        public static Task<DesktopApp> StartAsync(TimeProvider clock)
        {
            // Names this test assembly as a hosting startup assembly. The variable stays set for
            // the rest of the process.
            Environment.SetEnvironmentVariable("ASPNETCORE_HOSTINGSTARTUPASSEMBLIES", typeof(ClockOfTheTest).Assembly.GetName().Name);
            // Set before the app starts so that Configure, which runs during start-up, can see it.
            Clock.Value = clock;
            return DesktopApp.StartAsync();
        }

        public void Configure(IWebHostBuilder builder)
        {
            if (Clock.Value is { } clock)
            {
                // The service type is inferred as TimeProvider, so the app's TryAdd of its own
                // clock leaves this one in place.
                builder.ConfigureServices(services => services.AddSingleton(clock));
            }
        }
    }
}
