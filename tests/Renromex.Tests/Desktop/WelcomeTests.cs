/*
 * Drives the Welcome screen of a started desktop app through bUnit and checks both what it draws
 * and what the app keeps. Each test starts an app with DesktopApp.StartAsync and seeds collections
 * through its dispatcher. It then renders the screen with Screens.Of, clicks or types, and waits
 * up to Patience for the markup to change. Tests about persistence pass a folder of their own and
 * dispose the first app. They then start another app on the same folder, directly or through
 * SavedAfterARestartAsync, so their last assertions rest on what reached the disk. RenderTheList,
 * Names and ChooseAsync hold the shared selectors for rows, names and row menus.
 */
using Bunit;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Sessions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Screens.Collection;
using SylaZa.Ui.Screens.Welcome;

namespace Renromex.Tests.Desktop;

public sealed class WelcomeTests
{
    /// <summary>
    /// Timeout for every WaitForAssertion and WaitForElement here. The screen changes after
    /// asynchronous dispatcher work, so bUnit repeats each check until it passes or this time runs
    /// out.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task The_search_box_narrows_the_list_to_the_names_holding_it_and_says_when_none_does()
    {
        await using var app = await DesktopApp.StartAsync();
        // Created in this order. The final empty search expects the rows back in exactly this
        // order.
        foreach (string name in new[] { "Shop", "Billing", "Café orders" })
        {
            await app.Dispatcher.CreateCollectionAsync(name, default);
        }
        await using var screens = Screens.Of(app);
        var welcome = RenderTheList(screens);

        // The typed value has surrounding spaces and no accent, yet only "Café orders" is
        // expected. This checks that the search trims its text and matches regardless of case and
        // accent.
        await Screens.RetryAsync(() => welcome.Find("input.welcome-frame-search").InputAsync(new() { Value = " CAFE " }));
        welcome.WaitForAssertion(() => Assert.Equal(["Café orders"], Names(welcome)), Patience);

        await Screens.RetryAsync(() => welcome.Find("input.welcome-frame-search").InputAsync(new() { Value = "zzz" }));
        // A term that no name holds replaces the rows with the no-result state, and its text
        // quotes the term.
        welcome.WaitForAssertion(() => Assert.Contains("No collection matches \"zzz\".", welcome.Find("[data-state=no-result]").TextContent), Patience);

        // Clearing the box brings every row back in creation order.
        await Screens.RetryAsync(() => welcome.Find("input.welcome-frame-search").InputAsync(new() { Value = "" }));
        welcome.WaitForAssertion(() => Assert.Equal(["Shop", "Billing", "Café orders"], Names(welcome)), Patience);
    }

    [Fact]
    public async Task A_new_collection_is_refused_without_a_name_then_saved_listed_and_opened()
    {
        // A folder of the test's own, so a later app can be started on the same saved data.
        string folder = DesktopApp.NewFolder();
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            await using var screens = Screens.Of(app);
            var welcome = screens.Render<WelcomeScreen>();
            // The empty state shows that nothing is listed before the name dialog is opened.
            welcome.WaitForElement("[data-state=empty]", Patience);

            // The bar's button opens the name dialog. Submitting at once, with the field empty, is
            // the refused case.
            await Screens.RetryAsync(() => welcome.Find(".welcome-frame-bar button.button").ClickAsync(new()));
            await Screens.RetryAsync(() => welcome.Find("button[data-action=submit]").ClickAsync(new()));

            var name = welcome.Find("input[data-field=name]");
            // The refusal appears both as a key on the field and as text in the dialog. The
            // dispatcher still lists nothing, so nothing was saved.
            Assert.Equal("CollectionNameDialog_NameRequired", name.GetAttribute("data-refusal"));
            Assert.Contains("Enter a name.", welcome.Find(".collection-name-dialog").TextContent);
            Assert.Empty((await app.Dispatcher.ListCollectionsAsync(default)).Collections);

            // The element found after the refusal is typed into directly, since the dialog stays
            // open after a refusal.
            await name.InputAsync(new() { Value = "Shop" });
            await Screens.RetryAsync(() => welcome.Find("button[data-action=submit]").ClickAsync(new()));

            // A valid name adds the row, points the navigation manager at the new collection's
            // route and closes the dialog.
            welcome.WaitForAssertion(() => Assert.Equal("Shop", welcome.Find("li[role=option] .project-list-name").TextContent), Patience);
            Guid shop = Assert.Single((await app.Dispatcher.ListCollectionsAsync(default)).Collections).Id;
            Assert.EndsWith($"/collections/{shop}", screens.Services.GetRequiredService<NavigationManager>().Uri);
            Assert.Empty(welcome.FindAll("[role=dialog]"));
        }

        // Read by a fresh app on the same folder after the first was disposed, so the name must
        // have been written to disk.
        Assert.Equal("Shop", Assert.Single(await SavedAfterARestartAsync(folder)).Name);
    }

    [Fact]
    public async Task Renaming_a_collection_from_its_menu_shows_and_keeps_the_new_name()
    {
        string folder = DesktopApp.NewFolder();
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            await app.Dispatcher.CreateCollectionAsync("Shop", default);
            await using var screens = Screens.Of(app);
            var welcome = RenderTheList(screens);

            await ChooseAsync(welcome, "rename");
            var name = welcome.Find("input[data-field=name]");
            // The rename dialog opens filled with the current name.
            Assert.Equal("Shop", name.GetAttribute("value"));
            await name.InputAsync(new() { Value = "Store" });
            await Screens.RetryAsync(() => welcome.Find("button[data-action=submit]").ClickAsync(new()));

            // Once the new name shows, both the dialog and the row menu are expected to be closed.
            welcome.WaitForAssertion(() => Assert.Equal("Store", welcome.Find("li[role=option] .project-list-name").TextContent), Patience);
            Assert.Empty(welcome.FindAll("[role=dialog]"));
            Assert.Empty(welcome.FindAll("[role=menu]"));
        }

        // The new name survives a restart on the same folder.
        Assert.Equal("Store", Assert.Single(await SavedAfterARestartAsync(folder)).Name);
    }

    [Fact]
    public async Task Renaming_a_collection_removed_meanwhile_says_it_is_gone_and_lists_what_is_left()
    {
        await using var app = await DesktopApp.StartAsync();
        // The id is kept so this collection can be removed behind the screen's back while its
        // rename dialog is open.
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        await app.Dispatcher.CreateCollectionAsync("Other", default);
        await using var screens = Screens.Of(app);
        var welcome = RenderTheList(screens);
        await ChooseAsync(welcome, "rename");

        // Another window removes it while the name is typed.
        await app.Dispatcher.RemoveCollectionAsync(shop, default);
        // Typing and submitting happen after the removal, so the submit targets a collection that
        // no longer exists.
        await Screens.RetryAsync(() => welcome.Find("input[data-field=name]").InputAsync(new() { Value = "Store" }));
        await Screens.RetryAsync(() => welcome.Find("button[data-action=submit]").ClickAsync(new()));

        // The stale rename ends in the gone state with the dialog closed. The list is reloaded to
        // the one collection left, and the search box stays usable.
        welcome.WaitForElement("[data-state=gone]", Patience);
        Assert.Empty(welcome.FindAll("[role=dialog]"));
        Assert.Equal(["Other"], Names(welcome));
        Assert.False(welcome.Find("input.welcome-frame-search").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Recolouring_a_collection_from_its_menu_draws_and_keeps_the_chosen_colour()
    {
        string folder = DesktopApp.NewFolder();
        IdentityColor chosen;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            await app.Dispatcher.CreateCollectionAsync("Shop", default);
            // A collection with no chosen colour is drawn in one worked out from its id, which may be Ocean.
            chosen = Assert.Single((await app.Dispatcher.ListCollectionsAsync(default)).Collections).Color == IdentityColor.Ocean ? IdentityColor.Sky : IdentityColor.Ocean;
            await using var screens = Screens.Of(app);
            var welcome = RenderTheList(screens);
            // The row's leading span carries the colour in its style. Its value before the change
            // is kept to see that the row is redrawn.
            string before = welcome.Find("li[role=option] > span").GetAttribute("style")!;

            await ChooseAsync(welcome, "color");
            await Screens.RetryAsync(() => welcome.Find($"[data-key='color:{chosen}']").ClickAsync(new()));

            welcome.WaitForAssertion(() => Assert.NotEqual(before, welcome.Find("li[role=option] > span").GetAttribute("style")), Patience);
            Assert.Empty(welcome.FindAll("[role=menu]"));
            // Reopening the menu shows the chosen swatch marked as checked.
            await ChooseAsync(welcome, "color");
            Assert.Equal("true", welcome.Find($"[data-key='color:{chosen}']").GetAttribute("aria-checked"));
        }

        // ChosenColor is compared after the restart rather than Color, since Color has a value
        // even when none was chosen.
        Assert.Equal(chosen, Assert.Single(await SavedAfterARestartAsync(folder)).ChosenColor);
    }

    [Fact]
    public async Task Duplicating_a_collection_lists_its_copy_selected_with_the_original_s_requests()
    {
        string folder = DesktopApp.NewFolder();
        Guid shop;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
            // One request at the collection's root (null parent), so the copy's count and saved
            // tree can be checked.
            await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "List orders"));
            await using var screens = Screens.Of(app);
            var welcome = RenderTheList(screens);

            await ChooseAsync(welcome, "duplicate");

            // The copy is a second row and the selected one, named with a " (copy)" suffix, and
            // its detail counts the one request it took over.
            welcome.WaitForAssertion(() =>
            {
                Assert.Equal(2, welcome.FindAll("li[role=option]").Count);
                var copy = welcome.Find("li[role=option][aria-selected=true]");
                Assert.Equal("Shop (copy)", copy.QuerySelector(".project-list-name")!.TextContent);
                Assert.Equal("1 request", copy.QuerySelector(".project-list-detail")!.TextContent);
            }, Patience);
        }

        await using var again = await DesktopApp.StartAsync(folder);
        var saved = (await again.Dispatcher.ListCollectionsAsync(default)).Collections;
        // The copy is listed after the original, so its id is read from saved[1]. Its whole tree
        // holds the request made in the original.
        Assert.Equal(["Shop", "Shop (copy)"], saved.Select(collection => collection.Name));
        var tree = await again.Dispatcher.QueryAsync(new GetCollectionTree(saved[1].Id) { Whole = true });
        Assert.Equal("List orders", Assert.Single(tree.Items).Name);
    }

    [Fact]
    public async Task Removing_a_collection_asks_first_then_forgets_it_with_its_content_and_session()
    {
        string folder = DesktopApp.NewFolder();
        string content, sessions;
        Guid shop;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
            await app.Dispatcher.CreateCollectionAsync("Other", default);
            await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "List orders"));
            // Where Shop's content and the editor sessions are expected on disk, under the test's
            // own folder.
            content = Path.Combine(folder, "collections", $"{shop}.json");
            sessions = Path.Combine(folder, "editor-sessions.json");
            // An editor session scoped to Shop, so the removal can be seen to drop Shop's id from
            // editor-sessions.json.
            await app.Dispatcher.SendAsync(new SaveEditorSession<RenromexSession>(RenromexSession.ScopeOf(shop),
                new RenromexSession { Editor = EditorSession<RenromexTab>.Fresh }));
            await using var screens = Screens.Of(app);
            var welcome = RenderTheList(screens);
            // The content file is waited for rather than checked once, because it may appear only
            // after the screen has rendered.
            welcome.WaitForAssertion(() => Assert.True(File.Exists(content)), Patience);
            Assert.Contains(shop.ToString(), File.ReadAllText(sessions));

            await ChooseAsync(welcome, "remove");
            Assert.Contains("Remove Shop?", welcome.Find("[role=alertdialog]").TextContent);
            // Cancel closes the confirmation, and both collections are still listed.
            await Screens.RetryAsync(() => welcome.Find("[role=alertdialog] button[data-action=cancel]").ClickAsync(new()));
            Assert.Empty(welcome.FindAll("[role=alertdialog]"));
            Assert.Equal(2, (await app.Dispatcher.ListCollectionsAsync(default)).Collections.Count);

            await ChooseAsync(welcome, "remove");
            await Screens.RetryAsync(() => welcome.Find("[role=alertdialog] button[data-action=remove]").ClickAsync(new()));

            welcome.WaitForAssertion(() => Assert.Equal("Other", welcome.Find("li[role=option] .project-list-name").TextContent), Patience);
            Assert.Single(welcome.FindAll("li[role=option]"));
            Assert.Empty(welcome.FindAll("[role=alertdialog]"));
            // After the confirmed removal, the content file is gone and the sessions file no
            // longer holds Shop's id.
            Assert.False(File.Exists(content));
            Assert.DoesNotContain(shop.ToString(), File.ReadAllText(sessions));
        }

        Assert.Equal("Other", Assert.Single(await SavedAfterARestartAsync(folder)).Name);
        // Checked again after the restart, to show that the file does not come back.
        Assert.False(File.Exists(content));
    }

    [Fact]
    public async Task A_collection_that_never_kept_content_is_removed_without_a_failure()
    {
        await using var app = await DesktopApp.StartAsync();
        // No request is added, so this collection has no content kept when it is removed.
        await app.Dispatcher.CreateCollectionAsync("Shop", default);
        await using var screens = Screens.Of(app);
        var welcome = RenderTheList(screens);

        await ChooseAsync(welcome, "remove");
        await Screens.RetryAsync(() => welcome.Find("[role=alertdialog] button[data-action=remove]").ClickAsync(new()));

        // The removal ends in the empty state, with the confirmation closed and nothing listed.
        welcome.WaitForElement("[data-state=empty]", Patience);
        Assert.Empty(welcome.FindAll("[role=alertdialog]"));
        Assert.Empty((await app.Dispatcher.ListCollectionsAsync(default)).Collections);
    }

    [Fact]
    public async Task The_collection_open_when_the_app_ended_opens_again_at_the_next_start()
    {
        string folder = DesktopApp.NewFolder();
        Guid shop;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
            await using var screens = Screens.Of(app);
            var welcome = RenderTheList(screens);

            // Double-clicking a row opens the collection by navigating to its route.
            await Screens.RetryAsync(() => welcome.Find("li[role=option]").DoubleClickAsync(new()));

            var navigation = screens.Services.GetRequiredService<NavigationManager>();
            Assert.EndsWith($"/collections/{shop}", navigation.Uri);
            // The route's screen, as the router would show it.
            var opened = screens.Render<CollectionScreen>(parameters => parameters.Add(screen => screen.Id, shop));
            // Waits until settings.json holds the collection's id, so the open collection is saved
            // before this app is disposed.
            opened.WaitForAssertion(() => Assert.Contains(shop.ToString(), File.ReadAllText(Path.Combine(folder, "settings.json"))), Patience);
        }

        await using (var app = await DesktopApp.StartAsync(folder))
        {
            // As a browser shows the page: prerendered first, which reopens nothing, then rendered interactively.
            using var http = new HttpClient { BaseAddress = app.Address };
            // The served HTML of the root page is the Welcome frame.
            Assert.Contains("class=\"welcome-frame\"", await http.GetStringAsync("/"));
            await using var screens = Screens.Of(app);
            var navigation = screens.Services.GetRequiredService<NavigationManager>();

            var welcome = screens.Render<WelcomeScreen>();

            // On the second start the Welcome screen navigates by itself to the collection last
            // open, and shows no rows.
            welcome.WaitForAssertion(() => Assert.EndsWith($"/collections/{shop}", navigation.Uri), Patience);
            Assert.Empty(welcome.FindAll("li[role=option]"));

            // Only the start reopens: a second Welcome screen of the same run stays and lists the collection.
            navigation.NavigateTo("/");
            var again = screens.Render<WelcomeScreen>();
            again.WaitForElement("li[role=option]", Patience);
            // The second screen stays on the root address and does not navigate again.
            Assert.EndsWith("/", navigation.Uri);
        }
    }

    /// <summary>The Welcome screen, once it lists the saved collections.</summary>
    private static IRenderedComponent<WelcomeScreen> RenderTheList(BunitContext screens)
    {
        var welcome = screens.Render<WelcomeScreen>();
        // Waiting for a row means the collections have loaded, so callers can Find rows directly.
        welcome.WaitForElement("li[role=option]", Patience);
        return welcome;
    }

    /// <summary>
    /// The row names in screen order, compared against arrays by Assert.Equal.
    /// </summary>
    private static IEnumerable<string> Names(IRenderedComponent<WelcomeScreen> welcome) =>
        welcome.FindAll("li[role=option] .project-list-name").Select(name => name.TextContent);

    /// <summary>Opens the first row's menu from its "more" button and chooses a line.</summary>
    private static async Task ChooseAsync(IRenderedComponent<WelcomeScreen> welcome, string line)
    {
        // Find returns the first match, so only the first row's menu is reached. Each caller
        // either lists one collection or means the first.
        await Screens.RetryAsync(() => welcome.Find("li[role=option] button[aria-label=More]").ClickAsync(new()));
        // The menu line is found by its data-key, such as rename, color, duplicate or remove, once
        // the menu has rendered.
        await Screens.RetryAsync(() => welcome.WaitForElement($"[role=menu] [data-key='{line}']", Patience).ClickAsync(new()));
    }

    /// <summary>
    /// Callers dispose their own app on the folder before calling, so the returned list comes from
    /// what that app saved.
    /// </summary>
    private static async Task<IReadOnlyList<CollectionSummary>> SavedAfterARestartAsync(string folder)
    {
        await using var app = await DesktopApp.StartAsync(folder);
        return (await app.Dispatcher.ListCollectionsAsync(default)).Collections;
    }
}
