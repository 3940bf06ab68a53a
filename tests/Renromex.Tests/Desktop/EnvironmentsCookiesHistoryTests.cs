/*
 * Tests the environments, global variables, cookies and send history of a collection. Each test
 * starts a DesktopApp and sets up state through its Dispatcher. It then renders CollectionScreen,
 * or DesktopWindowRoot, with bUnit over the app's services and drives the drawn markup with clicks
 * and inputs. Outcomes are checked back through the dispatcher or the files in the app's folder,
 * so the tests prove what was saved and not only what was drawn. Most finds and clicks run inside
 * WaitForAssertion with the shared Patience timeout, because the screen redraws asynchronously and
 * an element found before a redraw can be gone after it. Sends go to LocalServer or to the nested
 * CookieServer, and what those servers heard shows what the app put on the wire.
 */
using System.Collections.Concurrent;
using AngleSharp.Dom;
using Bunit;
using Jalronor.Sdk.Desktop.Maui.Components;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Cookies;
using SylaZa.Application.Environments;
using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Cookies;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Screens.Collection;

namespace Renromex.Tests.Desktop;

/// <summary>The environments and global variables, the cookies and the send history, as a person works them on a
/// collection's screen.</summary>
public sealed class EnvironmentsCookiesHistoryTests
{
    /// <summary>
    /// One timeout shared by every wait in this class: fifteen seconds for a redraw, a file write
    /// or a refusal to show, and also the bound after which WrittenAsync stops polling.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

    // ── Environments ────────────────────────────────────────────────────────

    [Fact]
    public async Task An_environment_added_in_the_dialog_with_a_secret_variable_is_saved_by_OK_its_secret_masked()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        await using var screens = Screens.Of(app);
        var screen = OpenTheEnvironments(screens, shop);

        // Add puts a new environment in the list, and the name input and the variable rows typed
        // into next belong to it.
        On(screen, ".environments-toolbar [data-action=add]", element => element.Click());
        On(screen, ".environments input[data-field=name]", element => element.Input("Local"));
        TypeAVariable(screen, 0, "base", "http://127.0.0.1:1");
        TypeAVariable(screen, 1, "token", "s3cr3t");
        // Checking Secret on row 1 must turn its value input into a password field, and the test
        // waits for that redraw before pressing OK.
        On(screen, ".environments-variables tr[data-row='1'] input[aria-label=Secret]", element => element.Change(true));
        screen.WaitForAssertion(() => Assert.Equal("password", ValueInput(screen, 1).GetAttribute("type")), Patience);
        Press(screen, "OK");

        // The dialog closing, with no .environments left in the markup, marks that OK went
        // through; only then is the store queried.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".environments")), Patience);
        // WithSecrets = true asks for the secret values too, so "s3cr3t" can be compared; the
        // tuple list checks the order, names, values and secret flags at once.
        var saved = await app.Dispatcher.QueryAsync(new ListEnvironments(shop) { WithSecrets = true });
        var local = Assert.Single(saved.Environments);
        Assert.Equal("Local", local.Name);
        Assert.Equal([("base", "http://127.0.0.1:1", false), ("token", "s3cr3t", true)], local.Variables.Select(v => (v.Name, v.Value, v.Secret)));
    }

    [Fact]
    public async Task An_environment_duplicated_then_renamed_and_another_removed_are_saved_as_the_dialog_shows_them()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        await SaveEnvironmentsAsync(app, shop, ("Local", "http://127.0.0.1:1"));
        await using var screens = Screens.Of(app);
        var screen = OpenTheEnvironments(screens, shop);

        // Duplicate adds "Local copy" after "Local", and the name typed next renames that copy to
        // "Staging".
        On(screen, ".environments-toolbar [data-action=duplicate]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Equal(["Local", "Local copy"], EnvironmentsListed(screen)), Patience);
        On(screen, ".environments input[data-field=name]", element => element.Input("Staging"));
        // Clicking the "Local" item switches the selection back, and the name input showing
        // "Local" confirms the switch before Remove, so Remove takes "Local" and not the copy.
        screen.WaitForAssertion(() => screen.FindAll(".environments-item").First(item => item.TextContent.Trim() == "Local").Click(), Patience);
        screen.WaitForAssertion(() => Assert.Equal("Local", screen.Find(".environments input[data-field=name]").GetAttribute("value")), Patience);
        On(screen, ".environments-toolbar [data-action=remove]", element => element.Click());
        // Removing asks first in an alertdialog; only its confirm answer takes the item out of the
        // list.
        On(screen, "[role=alertdialog] [data-action=confirm]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Equal(["Staging"], EnvironmentsListed(screen)), Patience);
        Press(screen, "OK");

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".environments")), Patience);
        // The copy keeps the variable it was duplicated from, so Staging's single value is the one
        // Local was saved with.
        var staging = Assert.Single((await app.Dispatcher.QueryAsync(new ListEnvironments(shop))).Environments);
        Assert.Equal("Staging", staging.Name);
        Assert.Equal("http://127.0.0.1:1", Assert.Single(staging.Variables).Value);
    }

    [Fact]
    public async Task The_global_variables_edited_in_the_dialog_are_saved_by_OK()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        await using var screens = Screens.Of(app);
        var screen = OpenTheEnvironments(screens, shop);

        // The globals entry has a variable table with the same .environments-variables markup, so
        // TypeAVariable works on it once row 0 is drawn.
        On(screen, ".environments-globals", element => element.Click());
        screen.WaitForElement(".environments-variables tr[data-row='0']");
        TypeAVariable(screen, 0, "greeting", "hello");
        Press(screen, "OK");

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".environments")), Patience);
        // GetGlobalVariables takes no collection id, so these values are not tied to "Shop".
        var globals = await app.Dispatcher.QueryAsync(new GetGlobalVariables());
        Assert.Equal([("greeting", "hello")], globals.Variables.Select(v => (v.Name, v.Value)));
    }

    [Fact]
    public async Task Cancelling_the_dialog_with_changes_asks_first_and_dont_save_discards_them()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        await using var screens = Screens.Of(app);
        var screen = OpenTheEnvironments(screens, shop);
        On(screen, ".environments-toolbar [data-action=add]", element => element.Click());
        On(screen, ".environments input[data-field=name]", element => element.Input("Local"));

        // The first Cancel with an unsaved name asks through .unsaved-changes-alert, and its
        // cancel answer only closes the alert, leaving the dialog and the new "Local" in place.
        Press(screen, "Cancel");
        On(screen, ".unsaved-changes-alert [data-action=cancel]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".unsaved-changes-alert")), Patience);
        Assert.Equal(["Local"], EnvironmentsListed(screen));
        // The second Cancel asks again; discard closes the dialog without saving, so the store
        // still holds no environments.
        Press(screen, "Cancel");
        On(screen, ".unsaved-changes-alert [data-action=discard]", element => element.Click());

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".environments")), Patience);
        Assert.Empty((await app.Dispatcher.QueryAsync(new ListEnvironments(shop))).Environments);
    }

    [Fact]
    public async Task The_environment_chosen_in_the_toolbar_gives_its_values_to_a_send()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "{{base}}/echo/chosen");
        // Both environments define "base", so the active one decides where {{base}}/echo/chosen
        // goes, and only "Local" points at the test server.
        await SaveEnvironmentsAsync(app, shop, ("Nowhere", "http://127.0.0.1:9"), ("Local", server.Address));
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        // The chooser's button opens a menu of radio items, one per environment; afterwards the
        // button's text shows the chosen name.
        On(screen, ".header-choice > button", element => element.Click());
        screen.WaitForAssertion(() => screen.FindAll(".header-choice [role=menuitemradio]").First(line => line.TextContent.Trim() == "Local").Click(), Patience);
        screen.WaitForAssertion(() => Assert.Contains("Local", screen.Find(".header-choice > button").TextContent), Patience);
        On(screen, "button[data-action=send]", element => element.Click());

        // The server hearing GET /echo/chosen proves {{base}} was replaced with Local's address,
        // and the query after it shows the choice was also stored as the active environment.
        screen.WaitForAssertion(() => Assert.Contains("GET /echo/chosen", server.Heard), Patience);
        var environments = await app.Dispatcher.QueryAsync(new ListEnvironments(shop));
        Assert.Equal("Local", environments.Active?.Name);
    }

    [Fact]
    public async Task A_Postman_environment_file_is_imported_and_an_environment_exported_to_a_file()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        // The app folder may not exist yet, and the import file is written into it before the
        // dialog is opened.
        Directory.CreateDirectory(app.Folder);
        string imported = Path.Combine(app.Folder, "production.postman_environment.json");
        string exported = Path.Combine(app.Folder, "exported.json");
        // An environment file with two variables, the second typed secret; the export below must
        // carry the name and the plain value but not the secret one.
        await File.WriteAllTextAsync(imported, """
            { "name": "Production", "_postman_variable_scope": "environment",
              "values": [ { "key": "base", "value": "https://api.example.com", "enabled": true },
                          { "key": "apiKey", "value": "k-1", "type": "secret", "enabled": true } ] }
            """);
        // Renders DesktopWindowRoot at the collection's route instead of CollectionScreen alone;
        // the file picking and saving forms used below are found in that window's markup.
        await using var screens = WindowsOf(app);
        screens.Services.GetRequiredService<NavigationManager>().NavigateTo($"collections/{shop}");
        var window = screens.Render<DesktopWindowRoot>();
        ManageTheEnvironments(window);

        // Transfer opens a popup whose import line leads to a path form, and submitting that form
        // with the file's path imports the environment into the list.
        On(window, ".environments-toolbar [data-action=transfer]", element => element.Click());
        On(window, ".popup-line[data-key=import]", element => element.Click());
        On(window, "#file-picking-path", element => element.Input(imported));
        On(window, "form.file-picking", element => element.Submit());
        window.WaitForAssertion(() => Assert.Equal(["Production"], EnvironmentsListed(window)), Patience);
        On(window, ".environments-toolbar [data-action=transfer]", element => element.Click());
        On(window, ".popup-line[data-key=export]", element => element.Click());
        // Before the save form appears, export asks in an alertdialog, and the test takes its
        // alternative answer.
        On(window, "[role=alertdialog] [data-action=alternative]", element => element.Click());
        On(window, "#file-saving-path", element => element.Input(exported));
        On(window, "form.file-saving", element => element.Submit());

        window.WaitForAssertion(() => Assert.True(File.Exists(exported)), Patience);
        string? file = null;
        // Retries up to 50 failed reads, 100 ms apart; an IOException on the next attempt is not
        // caught and fails the test, while a read that succeeds ends the loop by setting file.
        for (var attempt = 0; file is null; attempt++)
        {
            // The file shows before the saving has let go of it.
            try { file = await File.ReadAllTextAsync(exported); }
            catch (IOException) when (attempt < 50) { await Task.Delay(100); }
        }
        Assert.Contains("\"Production\"", file);
        Assert.Contains("https://api.example.com", file);
        // k-1 is the secret variable's value, so it must not appear in the exported file.
        Assert.DoesNotContain("k-1", file);
    }

    [Fact]
    public async Task An_empty_or_repeated_environment_name_is_refused_and_OK_saves_nothing()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        await SaveEnvironmentsAsync(app, shop, ("Local", "http://127.0.0.1:1"));
        await using var screens = Screens.Of(app);
        var screen = OpenTheEnvironments(screens, shop);
        On(screen, ".environments-toolbar [data-action=add]", element => element.Click());
        // A new environment starts named "New environment", so the refusals below come only from
        // what is typed over it.
        screen.WaitForAssertion(() => Assert.Equal("New environment", screen.Find(".environments input[data-field=name]").GetAttribute("value")), Patience);

        // A name of one space counts as empty: the name input's data-refusal carries
        // EnvironmentsDialog_NameRequired, and a name already in use gives
        // EnvironmentsDialog_NameTaken along with its shown message.
        On(screen, ".environments input[data-field=name]", element => element.Input(" "));
        screen.WaitForAssertion(() => Assert.Equal("EnvironmentsDialog_NameRequired", NameRefusal(screen)), Patience);
        On(screen, ".environments input[data-field=name]", element => element.Input("Local"));
        screen.WaitForAssertion(() => Assert.Equal("EnvironmentsDialog_NameTaken", NameRefusal(screen)), Patience);
        Assert.Contains("An environment named \"Local\" already exists.", screen.Find(".environments-form").TextContent);
        // Counts the focus calls made through JS interop before OK, so an increase afterwards is
        // taken as the refused OK moving the focus.
        int focused = FocusesAsked(screens);
        Press(screen, "OK");

        // A refused OK puts the focus on the name it refuses, and the dialog stays.
        screen.WaitForAssertion(() => Assert.True(FocusesAsked(screens) > focused), Patience);
        Assert.NotEmpty(screen.FindAll(".environments"));
        // Still only the one saved "Local": the refused OK saved neither the new environment nor
        // any change.
        Assert.Single((await app.Dispatcher.QueryAsync(new ListEnvironments(shop))).Environments);
    }

    [Fact]
    public async Task A_secret_value_is_kept_out_of_the_collection_file_and_still_given_to_the_send()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        // In an interpolated string {{{{ and }}}} give the literal {{ and }}, so the saved URL
        // ends in /echo/{{token}}.
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/echo/{{{{token}}}}");
        // The environment is saved and selected through the dispatcher rather than the dialog, so
        // the test looks only at where the secret value is stored and used.
        var local = new EnvironmentDraft
        {
            Id = Guid.CreateVersion7(),
            Name = "Local",
            Variables = [new VariableDraft { Name = "token", Value = "s3cr3t", Secret = true }],
        };
        await app.Dispatcher.SendAsync(new SaveEnvironments(shop, [local]));
        await app.Dispatcher.SendAsync(new SelectEnvironment(shop, local.Id));

        // Waits for the collection file to mention the variable name "token", which shows the
        // environments were written; the file must then hold the name but not the secret value.
        string file = await WrittenAsync(Path.Combine(app.Folder, "collections", $"{shop}.json"), "\"token\"");
        Assert.Contains("\"token\"", file);
        Assert.DoesNotContain("s3cr3t", file);
        // The server hearing /echo/s3cr3t shows the send still got the value, although the
        // collection file lacks it.
        await SendTheRequestAsync(app, shop);
        Assert.Contains("GET /echo/s3cr3t", server.Heard);
    }

    // ── Cookies ─────────────────────────────────────────────────────────────

    [Fact]
    public async Task The_cookies_a_server_set_are_listed_by_their_domain()
    {
        await using var server = await CookieServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        // The query names the cookies CookieServer sets on /set: sid=abc and theme=dark.
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/set?sid=abc&theme=dark");
        // The send happens before the screen is drawn, so the dialog opened below shows cookies
        // that were already stored.
        await SendTheRequestAsync(app, shop);
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        On(screen, "button[data-action=cookies]", element => element.Click());

        // The tree lists one domain row followed by its cookies' names; CookieTreeRows strips the
        // expander arrow from the domain row's text.
        screen.WaitForAssertion(() => Assert.Equal(["127.0.0.1", "sid", "theme"], CookieTreeRows(screen)), Patience);
    }

    [Fact]
    public async Task A_cookie_added_checked_edited_and_another_removed_in_the_dialog_are_saved_by_OK()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, "http://127.0.0.1:9/");
        // Starts from one stored cookie, "old", with cookies enabled, set through the dispatcher.
        await app.Dispatcher.SendAsync(new SaveCookies(shop, new CollectionCookies
        {
            Enabled = true,
            Cookies = [new CookieEntry { Name = "old", Value = "1", Domain = "127.0.0.1" }],
        }));
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        On(screen, "button[data-action=cookies]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Equal(["127.0.0.1", "old"], CookieTreeRows(screen)), Patience);

        On(screen, ".cookies [data-action=add]", element => element.Click());
        // OK with an empty name and a malformed domain keeps the edit form open and shows a
        // message for each of those fields.
        On(screen, ".cookie-edit input[data-field=domain]", element => element.Input("not a domain!"));
        Press(screen, ".cookie-edit", "OK");
        screen.WaitForAssertion(() => Assert.Contains("Enter a valid cookie name.", screen.Find(".cookie-edit").TextContent), Patience);
        Assert.Contains("Enter a valid domain.", screen.Find(".cookie-edit").TextContent);
        On(screen, ".cookie-edit input[data-field=name]", element => element.Input("theme"));
        On(screen, ".cookie-edit input[data-field=value]", element => element.Input("dark"));
        On(screen, ".cookie-edit input[data-field=domain]", element => element.Input("127.0.0.1"));
        On(screen, ".cookie-edit input[data-field=path]", element => element.Input("/echo"));
        Press(screen, ".cookie-edit", "OK");
        screen.WaitForAssertion(() => Assert.Equal(["127.0.0.1", "old", "theme"], CookieTreeRows(screen)), Patience);
        // Double-clicking a cookie reopens the edit form in its editing state, with the stored
        // value in the value input.
        screen.WaitForAssertion(() => CookieInTheTree(screen, "theme").DoubleClick(), Patience);
        Assert.Equal("dark", screen.WaitForElement(".cookie-edit[data-state=editing] input[data-field=value]", Patience).GetAttribute("value"));
        On(screen, ".cookie-edit input[data-field=value]", element => element.Input("light"));
        Press(screen, ".cookie-edit", "OK");
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".cookie-edit")), Patience);
        // Selecting a cookie is what enables Remove, so the test waits for aria-disabled to go
        // before clicking it.
        screen.WaitForAssertion(() => CookieInTheTree(screen, "old").Click(), Patience);
        screen.WaitForAssertion(() => Assert.Null(screen.Find(".cookies [data-action=remove]").GetAttribute("aria-disabled")), Patience);
        On(screen, ".cookies [data-action=remove]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Equal(["127.0.0.1", "theme"], CookieTreeRows(screen)), Patience);
        // Nothing reaches the store before the dialog's own OK; the query after it shows only the
        // edited "theme", with its path.
        Press(screen, "OK");

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".cookies")), Patience);
        var kept = await app.Dispatcher.QueryAsync(new GetCookies(shop));
        Assert.Equal([("theme", "light", "127.0.0.1", "/echo")], kept.Cookies.Select(c => (c.Name, c.Value, c.Domain, c.Path)));
    }

    [Fact]
    public async Task A_cookie_goes_only_with_sends_to_its_domain_and_under_its_path()
    {
        await using var server = await CookieServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/echo/a/one");
        await app.Dispatcher.SendAsync(new SaveCookies(shop, new CollectionCookies
        {
            Enabled = true,
            Cookies =
            [
                new CookieEntry { Name = "under", Value = "1", Domain = "127.0.0.1", Path = "/echo/a" },
                new CookieEntry { Name = "elsewhere", Value = "2", Domain = "example.com" },
                new CookieEntry { Name = "everywhere", Value = "3", Domain = "127.0.0.1" },
            ],
        }));

        await SendTheRequestAsync(app, shop);
        // The second send goes to /echo/b, outside /echo/a, from the same collection and request.
        await SendAsync(app, shop, $"{server.Address}/echo/b");

        Assert.Equal(["everywhere=3", "under=1"], CookiesOf(server.CookiesSentTo["/echo/a/one"]));
        Assert.Equal(["everywhere=3"], CookiesOf(server.CookiesSentTo["/echo/b"]));
    }

    // ── History ─────────────────────────────────────────────────────────────

    [Fact]
    public async Task Each_send_is_listed_under_its_day_and_an_entry_opens_on_what_was_answered()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/echo/one");
        await SendTheRequestAsync(app, shop);
        await using var screens = Screens.Of(app);
        var screen = OpenTheHistory(screens, shop);

        // HistoryRows joins each row's method, status and label, so "GET200/echo/one" is GET, 200
        // and the path, listed under a "Today" day row.
        screen.WaitForAssertion(() => Assert.Equal(["Today", "GET200/echo/one"], HistoryRows(screen)), Patience);
        // Row 1 is the entry; row 0 is the day heading.
        screen.WaitForAssertion(() => screen.FindAll(".history-list [role=treeitem]")[1].DoubleClick(), Patience);

        // The entry opens on the stored response: the body holds the JSON the server answered
        // with, including the path, and the summary's title starts with the status line.
        screen.WaitForAssertion(() => Assert.Contains("\"path\": \"/echo/one\"", screen.Find("textarea[aria-label='Response body']").GetAttribute("value")), Patience);
        Assert.StartsWith("200 OK\nReceived ", screen.Find(".response-summary").GetAttribute("title"));
    }

    [Fact]
    public async Task An_entry_restored_from_the_history_becomes_a_request_of_the_collection_and_opens()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/echo/one");
        await SendTheRequestAsync(app, shop);
        await using var screens = Screens.Of(app);
        var screen = OpenTheHistory(screens, shop);
        // Two rows: the day heading and the one send.
        screen.WaitForAssertion(() => Assert.Equal(2, HistoryRows(screen).Count), Patience);

        // Restore is reached through the entry's context menu.
        screen.WaitForAssertion(() => screen.FindAll(".history-list [role=treeitem]")[1].ContextMenu(), Patience);
        On(screen, ".popup-line[data-key=restore]", element => element.Click());

        // The restored request opens with the URL that was sent, and the collection now holds two
        // requests: "Echo" and the restored one.
        screen.WaitForAssertion(() => Assert.Equal($"{server.Address}/echo/one", screen.Find(".request-line-url input").GetAttribute("value")), Patience);
        Assert.Equal(2, (await RequestsOfAsync(app, shop)).Count);
    }

    [Fact]
    public async Task An_entry_is_forgotten_and_the_whole_history_cleared_once_the_person_confirms()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithARequestAsync(app, $"{server.Address}/echo/one");
        await SendTheRequestAsync(app, shop);
        await SendAsync(app, shop, $"{server.Address}/echo/two");
        await SendAsync(app, shop, $"{server.Address}/echo/three");
        await using var screens = Screens.Of(app);
        var screen = OpenTheHistory(screens, shop);
        // Four rows: the day heading and three sends.
        screen.WaitForAssertion(() => Assert.Equal(4, HistoryRows(screen).Count), Patience);

        screen.WaitForAssertion(() => screen.FindAll(".history-list [role=treeitem]").First(row => row.TextContent.Contains("/echo/two")).ContextMenu(), Patience);
        On(screen, ".popup-line[data-key=forget]", element => element.Click());
        // After /echo/two is forgotten, the rest are listed newest first: three, then one.
        screen.WaitForAssertion(() => Assert.Equal(["Today", "GET200/echo/three", "GET200/echo/one"], HistoryRows(screen)), Patience);
        On(screen, "[data-action=clear-history]", element => element.Click());
        // Clearing asks first, and cancelling the alert keeps all three rows.
        On(screen, ".clear-history-alert [data-action=cancel]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".clear-history-alert")), Patience);
        Assert.Equal(3, HistoryRows(screen).Count);
        On(screen, "[data-action=clear-history]", element => element.Click());
        On(screen, ".clear-history-alert [data-action=confirm]", element => element.Click());

        // Confirming empties both the list, which then shows its empty state, and the stored
        // history.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".history-list-empty[data-state=empty]")), Patience);
        Assert.Empty((await app.Dispatcher.QueryAsync(new GetSendHistory(shop))).Entries);
    }

    [Fact]
    public async Task A_history_that_could_not_be_read_is_set_aside_and_its_banner_dismissed()
    {
        string folder = DesktopApp.NewFolder();
        Guid shop;
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            shop = await CollectionWithARequestAsync(first, "http://127.0.0.1:9/");
        }
        // Writes unparsable text into the collection's history file while no app is running, so
        // the next start has to read it.
        Directory.CreateDirectory(Path.Combine(folder, "history", "sends"));
        await File.WriteAllTextAsync(Path.Combine(folder, "history", "sends", $"{shop}.json"), "not json {");

        await using var app = await DesktopApp.StartAsync(folder);
        await using var screens = Screens.Of(app);
        var screen = OpenTheHistory(screens, shop);
        // The unreadable history is reported with a set-aside banner; closing the banner leaves
        // SetAside null in the stored history.
        screen.WaitForElement(".history-list-banner[data-state=set-aside]", Patience);
        On(screen, ".history-list-banner [data-action=close]", element => element.Click());

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".history-list-banner")), Patience);
        Assert.Null((await app.Dispatcher.QueryAsync(new GetSendHistory(shop))).SetAside);
    }

    [Fact]
    public async Task The_history_is_kept_across_a_restart()
    {
        await using var server = await LocalServer.StartAsync();
        string folder = DesktopApp.NewFolder();
        Guid shop;
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            shop = await CollectionWithARequestAsync(first, $"{server.Address}/echo/kept");
            await SendTheRequestAsync(first, shop);
        }

        // Only the folder carries over: the second app is a fresh start on it, and its history
        // still lists the send made by the first.
        await using var app = await DesktopApp.StartAsync(folder);
        await using var screens = Screens.Of(app);
        var screen = OpenTheHistory(screens, shop);

        screen.WaitForAssertion(() => Assert.Equal(["Today", "GET200/echo/kept"], HistoryRows(screen)), Patience);
    }

    // ── Helpers ─────────────────────────────────────────────────────────────

    /// <summary>A collection "Shop" holding one request, "Echo", saved with <paramref name="url"/>.</summary>
    private static async Task<Guid> CollectionWithARequestAsync(DesktopApp app, string url)
    {
        // The ! and .Value make a missing CreatedId fail the test at once.
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        // The request is created and then saved with GET and the URL, as two separate commands.
        Guid echo = (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "Echo"))).CreatedId!.Value;
        await app.Dispatcher.SendAsync(new SaveRequest(shop, echo, new RequestDraft { Method = RequestMethod.Get, Url = url }));
        return shop;
    }

    /// <summary>
    /// Ids of the request items in the collection's tree, in the order the tree lists them; callers
    /// use index 0 as the first request.
    /// </summary>
    private static async Task<IReadOnlyList<Guid>> RequestsOfAsync(DesktopApp app, Guid shop) =>
        [.. (await app.Dispatcher.QueryAsync(new GetCollectionTree(shop))).Items
            .Where(item => item.Kind == TreeItemKind.Request).Select(item => item.Id)];

    /// <summary>Sends the collection's first request as the screen does.</summary>
    private static async Task SendTheRequestAsync(DesktopApp app, Guid shop)
    {
        // Reads the saved method and URL back and sends them as a new draft, with the collection
        // and request ids set so the send is tied to them.
        Guid echo = (await RequestsOfAsync(app, shop))[0];
        var saved = (await app.Dispatcher.QueryAsync(new GetRequest(shop, echo))).Request;
        await app.Dispatcher.SendAsync(new SendRequest(new RequestDraft { Method = saved.Method, Url = saved.Url }) { CollectionId = shop, RequestId = echo });
    }

    /// <summary>Sends <paramref name="url"/> from the collection's first request as the screen does.</summary>
    private static async Task SendAsync(DesktopApp app, Guid shop, string url) =>
        await app.Dispatcher.SendAsync(new SendRequest(new RequestDraft { Method = RequestMethod.Get, Url = url }) { CollectionId = shop, RequestId = (await RequestsOfAsync(app, shop))[0] });

    /// <summary>
    /// Each environment gets a fresh id and one variable, "base", holding its address; all of them
    /// are saved in one command, in the order given.
    /// </summary>
    private static async Task SaveEnvironmentsAsync(DesktopApp app, Guid shop, params (string Name, string Base)[] environments) =>
        await app.Dispatcher.SendAsync(new SaveEnvironments(shop,
        [
            .. environments.Select(environment => new EnvironmentDraft
            {
                Id = Guid.CreateVersion7(),
                Name = environment.Name,
                Variables = [new VariableDraft { Name = "base", Value = environment.Base }],
            }),
        ]));

    /// <summary>Renders as <see cref="Screens.Of"/> does, with the window's file saving handed to bUnit first: the
    /// kit's app frame finds it through an injected IServiceProvider, which bUnit answers without the app's
    /// services behind it.</summary>
    private static BunitContext WindowsOf(DesktopApp app)
    {
        var context = new BunitContext();
        context.Services.AddSingleton(app.Services.GetRequiredService<DesktopFileSaving>());
        // Loose JS interop lets calls the test has not set up return defaults, the renderer info
        // declares an interactive "Server" render, and the fallback provider hands every other
        // service lookup to the running app.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Renderer.SetRendererInfo(new RendererInfo("Server", true));
        context.Services.AddFallbackServiceProvider(app.Services);
        return context;
    }

    private static IRenderedComponent<CollectionScreen> ScreenOf(BunitContext screens, Guid shop)
    {
        // Returns only once the collection tool window button is drawn, so callers start from a
        // screen past its first drawing.
        var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, shop));
        screen.WaitForElement("button[data-tool-window=collection]", Patience);
        return screen;
    }

    /// <summary>The environments dialog, opened from the toolbar's environment chooser.</summary>
    private static IRenderedComponent<CollectionScreen> OpenTheEnvironments(BunitContext screens, Guid shop)
    {
        var screen = ScreenOf(screens, shop);
        ManageTheEnvironments(screen);
        return screen;
    }

    /// <summary>Chooses "Manage environments" in the toolbar's environment chooser.</summary>
    private static void ManageTheEnvironments<T>(IRenderedComponent<T> screen) where T : IComponent
    {
        // Retried as one assertion until Patience runs out: the chooser's button is clicked only
        // while no menu item is drawn, so a retry does not click it again over an open menu, and
        // then the first menu item is clicked.
        screen.WaitForAssertion(() =>
        {
            if (screen.FindAll(".header-choice [role=menuitem]").Count == 0)
            {
                Screens.Retry(() => screen.Find(".header-choice > button").Click());
            }

            Screens.Retry(() => screen.Find(".header-choice [role=menuitem]").Click());
        }, Patience);
        screen.WaitForElement(".environments", Patience);
    }

    private static IRenderedComponent<CollectionScreen> OpenTheFirstRequest(BunitContext screens, Guid shop)
    {
        var screen = ScreenOf(screens, shop);
        // The collection tool window may already be open (aria-pressed "true"), so it is clicked
        // only when it is not; then the first tree item is double-clicked.
        if (screen.Find("button[data-tool-window=collection]").GetAttribute("aria-pressed") != "true")
        {
            On(screen, "button[data-tool-window=collection]", element => element.Click());
        }

        On(screen, "[role=treeitem]", element => element.DoubleClick());
        screen.WaitForElement("button[data-action=send]", Patience);
        return screen;
    }

    private static IRenderedComponent<CollectionScreen> OpenTheHistory(BunitContext screens, Guid shop)
    {
        var screen = ScreenOf(screens, shop);
        // Opens the history tool window on the same screen.
        On(screen, "button[data-tool-window=history]", element => element.Click());
        screen.WaitForElement(".history-list", Patience);
        return screen;
    }

    /// <summary>Does <paramref name="act"/> on what <paramref name="selector"/> finds once it is drawn, again when a
    /// drawing in between took the element found away.</summary>
    private static void On<T>(IRenderedComponent<T> screen, string selector, Action<IElement> act) where T : IComponent =>
        screen.WaitForAssertion(() => act(screen.Find(selector)), Patience);

    /// <summary>
    /// Fills the name and then the value of one row; each input is found afresh, so a redraw after
    /// the name does not leave the value input stale.
    /// </summary>
    private static void TypeAVariable(IRenderedComponent<CollectionScreen> screen, int row, string name, string value)
    {
        On(screen, $".environments-variables tr[data-row='{row}'] input.key-value-table-name", element => element.Input(name));
        On(screen, $".environments-variables tr[data-row='{row}'] input[aria-label=Value]", element => element.Input(value));
    }

    private static IElement ValueInput(IRenderedComponent<CollectionScreen> screen, int row) =>
        screen.Find($".environments-variables tr[data-row='{row}'] input[aria-label=Value]");

    /// <summary>
    /// Typed on IRenderedComponent&lt;IComponent&gt;, so it is called both with CollectionScreen
    /// and with DesktopWindowRoot renders.
    /// </summary>
    private static IReadOnlyList<string> EnvironmentsListed(IRenderedComponent<IComponent> screen) =>
        [.. screen.FindAll(".environments-item").Select(item => item.TextContent.Trim())];

    /// <summary>
    /// Counts every focus call in bUnit's record of JS interop invocations; callers compare the
    /// count before and after an action.
    /// </summary>
    private static int FocusesAsked(BunitContext screens) =>
        screens.JSInterop.Invocations.Count(invocation => invocation.Identifier == "Blazor._internal.domWrapper.focus");

    /// <summary>
    /// The name input's data-refusal attribute, or null when the attribute is absent.
    /// </summary>
    private static string? NameRefusal(IRenderedComponent<CollectionScreen> screen) =>
        screen.Find(".environments input[data-field=name]").GetAttribute("data-refusal");

    private static IReadOnlyList<string> CookieTreeRows(IRenderedComponent<CollectionScreen> screen) =>
        [.. screen.FindAll(".cookies-side [role=treeitem]").Select(row => row.TextContent.Replace("▾", string.Empty).Trim())];

    /// <summary>
    /// The first row whose trimmed text equals the name exactly; it throws while none is drawn,
    /// which WaitForAssertion callers retry.
    /// </summary>
    private static IElement CookieInTheTree(IRenderedComponent<CollectionScreen> screen, string name) =>
        screen.FindAll(".cookies-side [role=treeitem]").First(row => row.TextContent.Trim() == name);

    /// <summary>
    /// Rows without a method or status, such as the day heading, contribute only their label.
    /// </summary>
    private static IReadOnlyList<string> HistoryRows(IRenderedComponent<CollectionScreen> screen) =>
        [.. screen.FindAll(".history-list [role=treeitem]").Select(row =>
            string.Concat(row.QuerySelectorAll(".request-method, .history-list-status, .tree-label").Select(part => part.TextContent.Trim())))];

    /// <summary>The file once it holds <paramref name="text"/>: the app writes its files a moment after a change.</summary>
    private static async Task<string> WrittenAsync(string path, string text)
    {
        // Polls every 100 ms; once Patience has passed it returns whatever the file holds, even
        // empty, and leaves the failing to the caller's asserts. For example, text found on the
        // third read returns after about 200 ms of waiting.
        for (var waited = TimeSpan.Zero; ; waited += TimeSpan.FromMilliseconds(100))
        {
            string file = File.Exists(path) ? await File.ReadAllTextAsync(path) : string.Empty;
            if (file.Contains(text, StringComparison.Ordinal) || waited > Patience)
            {
                return file;
            }

            await Task.Delay(100);
        }
    }

    /// <summary>
    /// For example, "under=1; everywhere=3" gives ["everywhere=3", "under=1"], and an empty header
    /// gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> CookiesOf(string header) =>
        [.. header.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Order(StringComparer.Ordinal)];

    /// <summary>
    /// Clicks the first button anywhere on the screen whose trimmed text equals the label, such as
    /// the dialog's OK or Cancel.
    /// </summary>
    private static void Press(IRenderedComponent<CollectionScreen> screen, string label) =>
        screen.WaitForAssertion(() => screen.FindAll("button").First(button => button.TextContent.Trim() == label).Click(), Patience);

    /// <summary>Clicks the button labelled <paramref name="label"/> inside the last of <paramref name="within"/>.</summary>
    private static void Press(IRenderedComponent<CollectionScreen> screen, string within, string label) =>
        screen.WaitForAssertion(() => screen.FindAll(within).Last().QuerySelectorAll("button")
            .First(button => button.TextContent.Trim() == label).Click(), Patience);

    /// <summary>A server on 127.0.0.1 that sets the cookies its query names on <c>/set</c> and keeps the Cookie
    /// header of every request it hears, by path.</summary>
    private sealed class CookieServer : IAsyncDisposable
    {
        /// <summary>
        /// Kept so that DisposeAsync can stop and dispose the host.
        /// </summary>
        private readonly WebApplication _app;

        private CookieServer(WebApplication app) => _app = app;

        /// <summary>
        /// Set once StartAsync knows the bound port, with no trailing slash, so paths can be
        /// appended to it.
        /// </summary>
        public string Address { get; private set; } = string.Empty;

        /// <summary>
        /// Holds the last Cookie header per request path: a later request to the same path replaces
        /// it, and a request with no cookies stores an empty string.
        /// </summary>
        public ConcurrentDictionary<string, string> CookiesSentTo { get; } = new();

        public static async Task<CookieServer> StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the system choose a free port, which is read back after start.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            var server = new CookieServer(app);
            app.Run(context =>
            {
                // Recorded for every path before any cookie is set, so a /set request records the
                // cookies sent to it and not the ones it sets.
                server.CookiesSentTo[context.Request.Path.Value ?? "/"] = context.Request.Headers.Cookie.ToString();
                if (context.Request.Path.StartsWithSegments("/set"))
                {
                    // Each query pair becomes a cookie with that name and value; ToString joins a
                    // repeated key's values with commas.
                    foreach (var (name, value) in context.Request.Query)
                    {
                        context.Response.Cookies.Append(name, value.ToString());
                    }
                }

                // Every request is answered with an empty response, which carries the default 200
                // status.
                return Task.CompletedTask;
            });
            await app.StartAsync();
            // Reads the first address the server bound and trims its trailing slash.
            server.Address = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
            return server;
        }

        public async ValueTask DisposeAsync()
        {
            // Stops the host before disposing it.
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
