/*
 * End-to-end tests of the request editor, each rendering the collection screen with bUnit over a
 * desktop app, acting as a user would and checking both what the screen shows and what the app or
 * a local server recorded. Every test first makes a collection with one request through the app's
 * dispatcher, then opens it from the tree with OpenTheFirstRequest, and only then types, clicks or
 * sends through the helpers below. Actions go through Do, which finds and acts on the renderer's
 * dispatcher and retries until Patience runs out, while checks use WaitForAssertion with the same
 * bound. The local servers used here record what they heard, so a test can check what went out as
 * well as what came back.
 */
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Environments;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Screens.Collection;

namespace Renromex.Tests.Desktop;

/// <summary>A request edited, saved and sent in a collection's editor area, and its answer read in the response panel.</summary>
public sealed class RequestEditorTests
{
    /// <summary>
    /// The one bound for every WaitForAssertion and for the retry loop in Do; waits end as soon as
    /// they pass, so a larger value only lengthens runs that fail.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task A_request_opened_from_the_tree_comes_back_in_its_tab_after_a_restart()
    {
        // Both starts are given this folder, so the second app reads back what the first one kept.
        string folder = DesktopApp.NewFolder();
        Guid shop;
        // The using block disposes the first app before the second starts on the same folder.
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            shop = await CollectionWithAsync(first, "Echo");
            await using var screens = Screens.Of(first);
            var screen = OpenTheFirstRequest(screens, shop);
            // Waiting for the tab title first makes sure the opened request is in the session
            // before the screen is disposed.
            screen.WaitForAssertion(() => Assert.Equal("Echo", screen.Find(".editor-tab-title").TextContent), Patience);
            // The session is kept once the change settles: leaving the screen keeps it at once.
            await screen.InvokeAsync(() => screen.Instance.DisposeAsync().AsTask());
        }

        await using var app = await DesktopApp.StartAsync(folder);
        await using var again = Screens.Of(app);
        // Nothing is opened from the tree this time, so the tab and the request line can only come
        // from the kept session.
        var reopened = again.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, shop));

        reopened.WaitForAssertion(() => Assert.Equal("Echo", reopened.Find(".editor-tab-title").TextContent), Patience);
        reopened.WaitForAssertion(() => Assert.NotEmpty(reopened.FindAll(".request-line")), Patience);
    }

    [Fact]
    public async Task Closing_a_tab_with_unsaved_changes_asks_and_cancel_keeps_it_while_save_keeps_the_change()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        // The change must show as modified before closing, or the close would not ask at all.
        TypeTheAddress(screen, "http://127.0.0.1:9/changed");
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".editor-tab-modified")), Patience);
        Do(screen, ".editor-tab-close", close => close.Click());
        // Cancel keeps the tab open, which the request line still being shown proves.
        Press(screen, "Cancel");
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".request-line")), Patience);
        Do(screen, ".editor-tab-close", close => close.Click());
        // The second close asks again; Save closes the tab and writes the change.
        Press(screen, "Save");

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".request-line")), Patience);
        // Read back through the dispatcher rather than the screen, so this checks the stored
        // request; the tree row is still shown after the tab has closed, so its id can be read.
        var saved = await app.Dispatcher.QueryAsync(new GetRequest(shop, FirstRequestOf(screen)));
        Assert.Equal("http://127.0.0.1:9/changed", saved.Request!.Url);
    }

    [Fact]
    public async Task Closing_without_saving_drops_the_change()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        TypeTheAddress(screen, "http://127.0.0.1:9/dropped");
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".editor-tab-modified")), Patience);
        Do(screen, ".editor-tab-close", close => close.Click());
        Press(screen, "Don't save");

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".request-line")), Patience);
        var saved = await app.Dispatcher.QueryAsync(new GetRequest(shop, FirstRequestOf(screen)));
        // The new request was made without an address, so its stored Url is still empty after the
        // change is dropped.
        Assert.Equal(string.Empty, saved.Request!.Url);
    }

    [Fact]
    public async Task The_query_parameters_follow_the_address_and_the_address_follows_the_parameters()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        // The address holds a path variable and two query pairs: only the query names become rows,
        // in their order, while ":id" shows elsewhere in the section.
        TypeTheAddress(screen, "http://127.0.0.1:9/items/:id?size=2&color=red");
        screen.WaitForAssertion(() => Assert.Equal(["size", "color"], RowNames(screen)), Patience);
        screen.WaitForAssertion(() => Assert.Contains(":id", screen.Find(".request-editor-section").TextContent), Patience);
        // Editing the value of "size" rewrites that pair in the address in place, leaving ":id",
        // the order and "color=red" as they were.
        Do(screen, () => ValueInputOf(screen, "size").Input("5"));

        screen.WaitForAssertion(() => Assert.Equal("http://127.0.0.1:9/items/:id?size=5&color=red", AddressOf(screen)), Patience);
    }

    [Fact]
    public async Task A_JSON_body_is_formatted_and_checked_against_the_body_schema()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        Section(screen, "body");
        // The Json body kind is chosen before typing, so the text is read as JSON for formatting
        // and checking.
        Do(screen, "[data-value=Json]", button => button.Click());
        Do(screen, ".request-body-content textarea", body => body.Input("""{"item":"tea","count":2}"""));

        // The format action is enabled once aria-disabled is gone from it.
        screen.WaitForAssertion(() => Assert.Null(screen.Find("[data-action=format]").GetAttribute("aria-disabled")), Patience);
        Do(screen, "[data-action=format]", button => button.Click());
        // Formatting indents by two spaces; line endings are made "\n" so the comparison holds on
        // any platform.
        screen.WaitForAssertion(() => Assert.Equal("{\n  \"item\": \"tea\",\n  \"count\": 2\n}", BodyTextOf(screen).ReplaceLineEndings("\n")), Patience);
        Do(screen, "[data-action=schema]", button => button.Click());
        // The schema requires "item" and wants "count" to be an integer.
        Do(screen, ".dialog textarea", schema => schema.Input("""{"type":"object","properties":{"count":{"type":"integer"}},"required":["item"]}"""));
        Press(screen, "OK");
        Do(screen, ".request-body-content textarea", body => body.Input("""{"count":"two"}"""));

        // The new body has no "item" and a string for "count", so it breaks both rules: two
        // problems.
        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindAll(".request-body .code-editor-problems li").Count), Patience);
    }

    [Fact]
    public async Task A_method_or_header_name_that_cannot_be_sent_is_marked_with_why()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        // One method has a space in it and one is one character over
        // RequestLimits.MethodMaximumLength; each pairs with the refusal code expected on
        // data-refusal.
        foreach (var (method, refusal) in new[] { ("BAD METHOD", "RequestEditor_Method_Invalid"), (new string('A', RequestLimits.MethodMaximumLength + 1), "RequestEditor_Method_TooLong") })
        {
            // Change raises the change event rather than input, so the method is committed before
            // the refusal is checked.
            Do(screen, ".request-line-method input", field => field.Change(method));
            screen.WaitForAssertion(() => Assert.Equal(refusal, screen.Find(".request-line-method").GetAttribute("data-refusal")), Patience);
        }
        Section(screen, "headers");

        // The name is typed into the table's empty new row; the error is expected to quote the one
        // character outside ASCII.
        Do(screen, ".key-value-table-new .key-value-table-name", name => name.Input("Accépt"));

        screen.WaitForAssertion(() => Assert.Contains("\"é\"", screen.Find(".key-value-table-error").TextContent), Patience);
    }

    [Fact]
    public async Task A_header_name_the_sender_refuses_is_said_and_nothing_goes_out()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/refused");
        Section(screen, "headers");

        Do(screen, ".key-value-table-new .key-value-table-name", name => name.Input("Bad Name"));
        Do(screen, "[data-action=send]", send => send.Click());

        // The refusal comes as a window notification, not in the response panel.
        screen.WaitForAssertion(() => Assert.Contains("\"Bad Name\" is not a valid header name.", screen.Find(".window-notifications").TextContent), Patience);
        // The server heard nothing, so the refusal happened before any connection.
        Assert.Empty(server.Heard);
    }

    [Fact]
    public async Task A_request_saved_and_sent_shows_its_answer_which_comes_back_when_it_is_opened_again()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        TypeTheAddress(screen, $"{server.Address}/echo/items?size=2");
        // The "s" shortcut saves, which clears the modified mark on the tab.
        await screen.InvokeAsync(() => screen.Instance.ShortcutAsync("s"));
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".editor-tab-modified")), Patience);
        // Ctrl+Enter on the send shortcut pane sends the request without the send button.
        Do(screen, ".request-send-shortcut", pane => pane.KeyDown(new KeyboardEventArgs { Key = "Enter", CtrlKey = true }));

        screen.WaitForAssertion(() => Assert.Equal("200", screen.Find(".response-status").GetAttribute("data-status")), Patience);
        Assert.Contains("\"/echo/items\"", ResponseBodyOf(screen));
        // Exactly one request went out, with its query kept as typed.
        Assert.Equal(["GET /echo/items?size=2"], server.Heard);
        // The answer is also kept by the app, which is where the reopened tab gets it from.
        Assert.NotNull(await app.Dispatcher.QueryAsync(new GetKeptResponse(shop, FirstRequestOf(screen))));
        Do(screen, ".editor-tab-close", close => close.Click());
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".request-line")), Patience);
        // Reopening from the tree, with no new send, must show the kept 200 again.
        Do(screen, "[role=treeitem]", row => row.DoubleClick());
        screen.WaitForAssertion(() => Assert.Equal("200", screen.Find(".response-status").GetAttribute("data-status")), Patience);
    }

    [Fact]
    public async Task A_send_to_a_refused_connection_says_why()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);

        // The test relies on nothing listening on port 9 of the loopback address, so the
        // connection is refused.
        TypeTheAddress(screen, "http://127.0.0.1:9/nothing-listens");
        Do(screen, "[data-action=send]", send => send.Click());

        screen.WaitForAssertion(() => Assert.Contains("127.0.0.1:9 refused the connection", screen.Find(".request-editor-response").TextContent), Patience);
    }

    [Fact]
    public async Task Each_auth_kind_chosen_in_the_editor_goes_out_as_its_header_or_query()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/auth");
        Section(screen, "auth");

        // All four sends share the one auth section; SendWithAsync switches the kind and fills
        // only the fields it is given.
        var basic = await SendWithAsync(screen, "Basic", ("user", "ann"), ("password", "pw"));
        var bearer = await SendWithAsync(screen, "Bearer", ("token", "t-123"));
        var header = await SendWithAsync(screen, "ApiKey", ("key-name", "X-Key"), ("key-value", "k-1"));
        // Switching "Add to" to Query keeps the key name and value typed for the previous send, so
        // the fourth send passes no fields.
        Do(screen, ".request-auth select[aria-label='Add to']", where => where.Change("Query"));
        var query = await SendWithAsync(screen, "ApiKey");

        // Basic joins user and password with a colon and sends that in Base64, here "ann:pw".
        Assert.Equal("Basic YW5uOnB3", basic.GetProperty("headers").GetProperty("authorization").GetString());
        Assert.Equal("Bearer t-123", bearer.GetProperty("headers").GetProperty("authorization").GetString());
        // The echo reports header names in lower case but query names as sent, hence "x-key" here
        // and "X-Key" below.
        Assert.Equal("k-1", header.GetProperty("headers").GetProperty("x-key").GetString());
        Assert.Equal("k-1", query.GetProperty("query").GetProperty("X-Key").GetString());
    }

    [Fact]
    public async Task Digest_auth_answers_the_server_s_challenge_with_the_user_it_names()
    {
        await using var server = await DigestServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/guarded");
        Section(screen, "auth");

        // The user and password are filled in the same way as for Basic; only the kind differs.
        var answer = await SendWithAsync(screen, "Digest", ("user", "ann"), ("password", "pw"));

        Assert.StartsWith("Digest username=\"ann\"", answer.GetProperty("authorization").GetString());
        // The first request carries no credentials and gets the 401 challenge; the second answers
        // it, so two requests were heard.
        Assert.Equal([false, true], server.Answered);
    }

    /// <summary>"brief" gets a token good for 30 s, so the send renews it first.</summary>
    [Theory]
    [InlineData("app", "Bearer token-1", false)]
    [InlineData("brief", "Bearer token-2", true)]
    public async Task An_OAuth_token_got_by_client_credentials_in_the_editor_is_kept_and_sent_and_its_line_names_the_token_a_send_renewed(
        string client, string sent, bool renewed)
    {
        await using var server = await LocalServer.StartAsync();
        await using var provider = await OAuthFlowTests.IdentityProvider.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/auth");
        Section(screen, "auth");
        // The client id is the theory's case; the secret is the same for both.
        OAuthClient(screen, provider.Address + "/token", client, "s3cret");

        Do(screen, "[data-action=get-token]", button => button.Click());
        // The token state turns to "kept" once the provider has answered.
        screen.WaitForAssertion(() => Assert.Equal("kept", screen.Find(".request-auth-oauth-token").GetAttribute("data-state")), Patience);
        // The token line as it stood before the send, compared afterwards to tell whether the send
        // got a new token.
        string got = screen.Find(".request-auth-oauth-token").TextContent;
        var echoed = await SendWithAsync(screen, "OAuth2");

        Assert.Equal(sent, echoed.GetProperty("headers").GetProperty("authorization").GetString());
        // The line changes only when the send renewed the token, which is what the theory's third
        // value says.
        screen.WaitForAssertion(() => Assert.Equal(renewed, got != screen.Find(".request-auth-oauth-token").TextContent), Patience);
    }

    [Fact]
    public async Task An_OAuth_client_without_an_id_is_refused_before_asking_and_a_wrong_secret_shows_the_provider_s_error()
    {
        await using var provider = await OAuthFlowTests.IdentityProvider.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, "http://127.0.0.1:9/guarded");
        Section(screen, "auth");
        // A client id of only a space counts as not filled in; the secret is deliberately one the
        // provider does not know.
        OAuthClient(screen, provider.Address + "/token", " ", "wrong");

        Do(screen, "[data-action=get-token]", button => button.Click());
        screen.WaitForAssertion(() => Assert.Equal("Fill this in.", screen.Find(".request-auth .text-field-error").TextContent), Patience);
        // The provider was never asked, so the id is checked on the screen before any request goes
        // out.
        Assert.Equal(0, provider.Asked);
        Do(screen, ".request-auth [data-field=oauth-client-id]", field => field.Input("app"));
        // Typing an id clears the field's error without a new click.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".request-auth .text-field-error")), Patience);
        Do(screen, "[data-action=get-token]", button => button.Click());

        // With an id but the wrong secret, the provider's error code and text are shown as said.
        screen.WaitForAssertion(() => Assert.Contains("invalid_client: Unknown client.", screen.Find(".request-auth [data-said=oauth-refusal]").TextContent), Patience);
        // No token was kept after the refusal.
        Assert.Equal("none", screen.Find(".request-auth-oauth-token").GetAttribute("data-state"));
    }

    [Fact]
    public async Task An_assertion_that_fails_shows_what_was_received()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/checked");
        Section(screen, "assertions");

        // Typing an expected status of 201 into the assertion row turns it into a real assertion.
        Do(screen, ".assertion-expected input", expected => expected.Input("201"));
        // The table grows to two rows once the typed assertion is taken, and the send waits for
        // that.
        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindAll(".assertion-table tbody tr").Count), Patience);
        Do(screen, "[data-action=send]", send => send.Click());
        screen.WaitForAssertion(() => Assert.Equal("200", screen.Find(".response-status").GetAttribute("data-status")), Patience);
        Do(screen, ".request-editor-response [role=tab][id$=-assertions]", tab => tab.Click());

        // The echo answers 200, so the single assertion fails: 0 of 1 passed.
        screen.WaitForAssertion(() => Assert.Equal(("0", "1"), (
            screen.Find(".request-editor-response [role=tab][id$=-assertions]").GetAttribute("data-passed"),
            screen.Find(".request-editor-response [role=tab][id$=-assertions]").GetAttribute("data-total"))), Patience);
        // The assertions panel shows the status that was received, 200.
        Assert.Contains("200", screen.Find(".request-editor-response [role=tabpanel]").TextContent);
    }

    [Fact]
    public async Task An_extraction_saves_what_it_reads_into_the_active_environment()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        // The environment starts with no variables, so the single variable checked below can only
        // come from the extraction.
        var stage = new EnvironmentDraft { Id = Guid.NewGuid(), Name = "Stage", Variables = [] };
        await app.Dispatcher.SendAsync(new SaveEnvironments(shop, [stage]));
        // Saved and selected through the dispatcher before the screen is rendered, so it is the
        // active environment when the send runs.
        await app.Dispatcher.SendAsync(new SelectEnvironment(shop, stage.Id));
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/orders?size=7");
        Section(screen, "extractions");

        // The selector reads "size" from the query the echo reports back.
        Do(screen, ".extraction-selector input", selector => selector.Input("$.query.size"));
        Do(screen, ".extraction-table tbody tr:first-child .extraction-variable input", variable => variable.Input("size"));
        Do(screen, "[data-action=send]", send => send.Click());
        screen.WaitForAssertion(() => Assert.Equal("200", screen.Find(".response-status").GetAttribute("data-status")), Patience);

        var environments = await app.Dispatcher.QueryAsync(new ListEnvironments(shop));
        var variable = Assert.Single(Assert.Single(environments.Environments).Variables);
        // The value is stored as the text "7", taken from the address's "size=7".
        Assert.Equal(("size", "7"), (variable.Name, variable.Value));
    }

    [Fact]
    public async Task A_test_script_run_after_the_response_shows_its_results_and_its_console()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionWithAsync(app, "Echo");
        await using var screens = Screens.Of(app);
        var screen = OpenTheFirstRequest(screens, shop);
        TypeTheAddress(screen, $"{server.Address}/echo/scripted");
        Section(screen, "scripts");
        // The script goes into the after-response editor, which is shown once that segment is
        // chosen.
        Do(screen, ".request-scripts [data-value=after]", after => after.Click());
        // The script logs one line and runs two tests, of which only the first can pass against a
        // 200.
        Do(screen, ".request-scripts-editor[data-state=after] textarea", script => script.Input(
            "console.log('got', pm.response.code); pm.test('is 200', () => pm.response.to.have.status(200)); pm.test('is 404', () => pm.response.to.have.status(404));"));

        Do(screen, "[data-action=send]", send => send.Click());
        screen.WaitForAssertion(() => Assert.Equal("200", screen.Find(".response-status").GetAttribute("data-status")), Patience);
        var tests = screen.Find(".request-editor-response [role=tab][id$=-tests]");
        // The counts are read without a further wait, after the status is shown: 1 of 2 passed.
        Assert.Equal(("1", "2"), (tests.GetAttribute("data-passed"), tests.GetAttribute("data-total")));
        Do(screen, ".request-editor-response [role=tab][id$=-console]", console => console.Click());

        screen.WaitForAssertion(() => Assert.Contains("got 200", screen.Find(".request-editor-response").TextContent), Patience);
    }

    /// <summary>A new collection holding one request of that name.</summary>
    private static async Task<Guid> CollectionWithAsync(DesktopApp app, string request)
    {
        // The collection is always named "Shop"; CreatedId is taken as set, since creating it is
        // expected to succeed.
        Guid collection = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        // A null parent puts the request at the top of the collection's tree.
        await app.Dispatcher.SendAsync(new CreateRequest(collection, null, request));
        return collection;
    }

    /// <summary>The collection's screen with its first request opened from the tree, as a double click does.</summary>
    private static IRenderedComponent<CollectionScreen> OpenTheFirstRequest(BunitContext screens, Guid collection)
    {
        // Renders the screen straight away; the tool window stripe may take a moment to appear,
        // hence the wait.
        var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, collection));
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[data-tool-window=collection]")), Patience);
        // Clicks the stripe only when the collection window is not already open, since a click on
        // an open one would toggle it.
        if (screen.Find("[data-tool-window=collection]").GetAttribute("aria-pressed") != "true")
        {
            Do(screen, "[data-tool-window=collection]", stripe => stripe.Click());
        }

        // The tree rows appear once the window shows the collection.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[role=treeitem]")), Patience);
        // Only the first tree item is opened; the collection holds the one request made by
        // CollectionWithAsync.
        Do(screen, "[role=treeitem]", row => row.DoubleClick());
        // The request line shows once the editor has opened the request in a tab.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".request-line")), Patience);
        return screen;
    }

    /// <summary>
    /// The tree item's id ends with the request's GUID in its 36-character "D" form, so the last 36
    /// characters are parsed.
    /// </summary>
    private static Guid FirstRequestOf(IRenderedComponent<CollectionScreen> screen) =>
        Guid.Parse(screen.Find("[role=treeitem]").Id![^36..]);

    private static void TypeTheAddress(IRenderedComponent<CollectionScreen> screen, string address)
    {
        // Input raises the input event, as typing does.
        Do(screen, ".request-line-url input", field => field.Input(address));
        // Waits until the field shows the whole address, so later steps see it and not an older
        // value.
        screen.WaitForAssertion(() => Assert.Equal(address, AddressOf(screen)), Patience);
    }

    /// <summary>
    /// A field with no value attribute reads as empty.
    /// </summary>
    private static string AddressOf(IRenderedComponent<CollectionScreen> screen) =>
        screen.Find(".request-line-url input").GetAttribute("value") ?? string.Empty;

    /// <summary>Opens a section of the request editor: parameters, headers, body, auth, assertions, extractions, scripts.</summary>
    private static void Section(IRenderedComponent<CollectionScreen> screen, string section) =>
        Do(screen, $".request-editor-section-tabs [role=tab][id$=-{section}]", tab => tab.Click());

    /// <summary>
    /// First throws InvalidOperationException while no button has that trimmed text, which Do
    /// catches and retries until the button appears.
    /// </summary>
    private static void Press(IRenderedComponent<CollectionScreen> screen, string label) =>
        Do(screen, () => screen.FindAll("button").First(button => button.TextContent.Trim() == label).Click());

    /// <summary>Finds the element and acts on it as a user does, once it is there. The screen redraws on its own
    /// (answers arrive in the background), so the element is found and acted on in one go on the renderer's
    /// dispatcher, where no redraw comes between the two.</summary>
    private static void Do(IRenderedComponent<CollectionScreen> screen, string selector, Action<IElement> act) =>
        Do(screen, () => act(screen.Find(selector)));

    /// <summary>
    /// Blocks on the dispatcher call so the caller goes on only once the action has run.
    /// </summary>
    private static void Do(IRenderedComponent<CollectionScreen> screen, Action act)
    {
        // The deadline is counted from the first try, so one Do waits at most about Patience in
        // all.
        var until = DateTime.UtcNow + Patience;
        while (true)
        {
            try
            {
                // GetResult rethrows the action's own exception, unwrapped, so the filter below
                // sees ElementNotFoundException or InvalidOperationException directly.
                screen.InvokeAsync(act).GetAwaiter().GetResult();
                return;
            }
            catch (Exception missed) when (missed is ElementNotFoundException or InvalidOperationException && DateTime.UtcNow < until)
            {
                // Any other exception, or one of these two after the deadline, is not caught and
                // fails the test; until then a retry comes every 50 ms, so about 200 tries fit in
                // 10 s.
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// The empty new row is left out, so only rows that hold a name are listed, in table order.
    /// </summary>
    private static IReadOnlyList<string> RowNames(IRenderedComponent<CollectionScreen> screen) =>
        [.. screen.FindAll(".request-editor-section tbody tr:not(.key-value-table-new) .key-value-table-name")
            .Select(name => name.GetAttribute("value") ?? string.Empty)];

    /// <summary>
    /// The value input is the one in the row's third cell; First throws while no row has that name,
    /// so callers go through Do.
    /// </summary>
    private static IElement ValueInputOf(IRenderedComponent<CollectionScreen> screen, string name) =>
        screen.FindAll(".request-editor-section tbody tr")
            .First(row => row.QuerySelector(".key-value-table-name")?.GetAttribute("value") == name)
            .QuerySelector("td:nth-child(3) input")!;

    /// <summary>
    /// Falls back to the text content when the textarea carries no value attribute.
    /// </summary>
    private static string BodyTextOf(IRenderedComponent<CollectionScreen> screen) =>
        screen.Find(".request-body-content textarea").GetAttribute("value") ?? screen.Find(".request-body-content textarea").TextContent;

    private static string ResponseBodyOf(IRenderedComponent<CollectionScreen> screen)
    {
        // The response body's textarea; Find throws while no response is shown.
        var body = screen.Find(".request-editor-response textarea");
        return body.GetAttribute("value") ?? body.TextContent;
    }

    /// <summary>Chooses OAuth 2.0 by client credentials with the token endpoint, client id and secret.</summary>
    private static void OAuthClient(IRenderedComponent<CollectionScreen> screen, string endpoint, string id, string secret)
    {
        // The first select picks the auth kind; the grant select appears only once OAuth2 is
        // chosen.
        Do(screen, ".request-auth select", type => type.Change("OAuth2"));
        // The grant select is the second select in the auth section, so it is reached by index and
        // in its own Do, after the first change has been drawn.
        Do(screen, () => screen.FindAll(".request-auth select")[1].Change("ClientCredentials"));
        Do(screen, ".request-auth [data-field=oauth-token-endpoint]", field => field.Input(endpoint));
        Do(screen, ".request-auth [data-field=oauth-client-id]", field => field.Input(id));
        Do(screen, ".request-auth [data-field=oauth-client-secret]", field => field.Input(secret));
    }

    /// <summary>Chooses the auth kind, fills its fields, sends and reads back what the echo heard.</summary>
    private static async Task<JsonElement> SendWithAsync(IRenderedComponent<CollectionScreen> screen, string kind, params (string Field, string Value)[] fields)
    {
        // Each call sets the kind again, even when it is unchanged from the previous send.
        Do(screen, ".request-auth select", type => type.Change(kind));
        foreach (var (field, value) in fields)
        {
            // The selector covers both a wrapper carrying data-field with an input inside and an
            // input carrying data-field itself.
            Do(screen, $".request-auth [data-field={field}] input, .request-auth input[data-field={field}]", typed => typed.Input(value));
        }

        // Before the first send there is no response summary and so no body; the empty text then
        // stands for it.
        string before = screen.FindAll(".response-summary").Count == 0 ? string.Empty : ResponseBodyOf(screen);
        Do(screen, "[data-action=send]", send => send.Click());
        // A send counts as answered once the body differs from the one before it.
        screen.WaitForAssertion(() => Assert.NotEqual(before, ResponseBodyOf(screen)), Patience);
        await Task.CompletedTask;
        // Clone gives an element that does not depend on the parsed document.
        return JsonDocument.Parse(ResponseBodyOf(screen)).RootElement.Clone();
    }
}

/// <summary>A server on 127.0.0.1 that asks for Digest credentials and, once given them, answers with the header it was sent.</summary>
internal sealed class DigestServer : IAsyncDisposable
{
    /// <summary>
    /// The web host serving the one guarded route; it is stopped and disposed in DisposeAsync.
    /// </summary>
    private readonly Microsoft.AspNetCore.Builder.WebApplication _app;

    private DigestServer(Microsoft.AspNetCore.Builder.WebApplication app) => _app = app;

    /// <summary>
    /// Empty until StartAsync has read the bound address.
    /// </summary>
    public string Address { get; private set; } = string.Empty;

    /// <summary>For each request heard, whether it carried Digest credentials.</summary>
    public List<bool> Answered { get; } = [];

    public static async Task<DigestServer> StartAsync()
    {
        var builder = Microsoft.AspNetCore.Builder.WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        // Port 0 lets the system pick a free port, which is read back after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        var server = new DigestServer(app);
        // The handler captures the server, so it records into the same Answered list the test
        // reads.
        app.MapGet("/guarded", (Microsoft.AspNetCore.Http.HttpContext context) =>
        {
            string authorization = context.Request.Headers.Authorization.ToString();
            // Only an Authorization header starting with "Digest " counts as an answer to the
            // challenge.
            bool answered = authorization.StartsWith("Digest ", StringComparison.Ordinal);
            // Requests may be handled on different threads, so the list is locked while it grows.
            lock (server.Answered)
            {
                server.Answered.Add(answered);
            }

            if (answered)
            {
                // The echoed JSON carries the header under "authorization", which the test reads.
                return Microsoft.AspNetCore.Http.Results.Json(new { authorization });
            }

            // Without credentials the route sends the challenge, naming realm, nonce, qop and MD5
            // for the client to answer.
            context.Response.Headers.WWWAuthenticate = "Digest realm=\"shop\", nonce=\"n-1\", qop=\"auth\", algorithm=MD5";
            return Microsoft.AspNetCore.Http.Results.StatusCode(401);
        });
        await app.StartAsync();
        // The address is read after StartAsync, once the port is bound; the trailing slash is
        // trimmed so callers can append a path.
        server.Address = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.GetRequiredFeature<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        // The host is stopped before it is disposed.
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
