/*
 * Renders the collection screen with bUnit over a started desktop app and drives its collection
 * tree as a user would. The tests cover opening folders, searching, making, renaming, removing,
 * moving, copying and pasting items, favourites, curl import and export, scope settings and
 * switching collections. Each test seeds data through the app's dispatcher, opens the screen with
 * Open and acts through On, Choose, Name and Keys. It then waits for the rendered tree to change
 * and, where it matters, queries the dispatcher again to check what was stored. On waits for its
 * element, then looks it up again and acts inside the renderer's InvokeAsync. Row takes the last
 * row with a label, so a favourite's row above the tree is passed over.
 */
using AngleSharp.Dom;
using Bunit;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Screens.Collection;

namespace Renromex.Tests.Desktop;

/// <summary>The "collection" tool window of a collection's screen: its tree, and the collection's and folders' settings.</summary>
public sealed class CollectionTreeScreenTests
{
    /// <summary>
    /// The upper bound for every wait on the render; a step that takes longer fails the test.
    /// </summary>
    private static readonly TimeSpan Long = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Shows_the_tree_and_opens_and_shuts_a_folder()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        await RequestAsync(app, shop, orders, "List orders");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // A new folder starts shut, so its request is not listed until the folder is opened.
        screen.WaitForAssertion(() => Assert.Equal(["Orders", "Health"], Labels(screen)), Long);
        // The chevron inside the Orders row toggles the folder; the second click below shuts it
        // again.
        On(screen, () => Row(screen, "Orders").QuerySelector(".tree-chevron")!, chevron => chevron.Click());
        screen.WaitForAssertion(() => Assert.Equal(["Orders", "List orders", "Health"], Labels(screen)), Long);
        On(screen, () => Row(screen, "Orders").QuerySelector(".tree-chevron")!, chevron => chevron.Click());
        screen.WaitForAssertion(() => Assert.Equal(["Orders", "Health"], Labels(screen)), Long);
    }

    [Fact]
    public async Task Searching_the_tree_shows_what_matches_inside_its_folder_and_says_when_nothing_does()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        await RequestAsync(app, shop, orders, "List orders");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // Typing into the search box filters the rows: "list" keeps List orders and the folder
        // that holds it, and drops Health.
        On(screen, ".collection-search input", element => element.Input("list"));
        screen.WaitForAssertion(() => Assert.Equal(["Orders", "List orders"], Labels(screen)), Long);
        On(screen, ".collection-search input", element => element.Input("nothing like it"));
        // With no match, the tree keeps a single row marked data-placeholder="true" in place of
        // any results.
        screen.WaitForAssertion(() => Assert.Equal("true", Assert.Single(screen.FindAll("[role=treeitem]")).GetAttribute("data-placeholder")), Long);
    }

    [Fact]
    public async Task Makes_a_request_at_the_top_and_a_folder_with_a_request_in_it_and_opens_the_request()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // An empty tree offers its own control for a first request; the selector accepts it as a
        // link or as a button.
        On(screen, ".collection-tree-empty .link, .collection-tree-empty button", element => element.Click());
        Name(screen, "Health");
        // Submitting the name both makes the request and opens it in an editor tab.
        screen.WaitForAssertion(() => Assert.Contains("Health", screen.Find(".editor-tabs").TextContent), Long);
        On(screen, "[data-action=new]", element => element.Click());
        On(screen, "[role=menuitem][data-key=new-folder]", element => element.Click());
        // The new menu's popup has to be gone before the name dialog is used.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".popup")), Long);
        Name(screen, "Orders");
        screen.WaitForAssertion(() => Assert.Contains("Orders", Labels(screen)), Long);
        // Choose opens the folder's own context menu and goes through new to new-request, so the
        // request is made inside Orders.
        Choose(screen, "Orders", "new", "new-request");
        Name(screen, "List orders");

        // The folder shows open with its new child, and the stored tree confirms List orders is
        // Orders' only child.
        screen.WaitForAssertion(() => Assert.Equal(["Health", "Orders", "List orders"], Labels(screen)), Long);
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true });
        Assert.Equal("List orders", Assert.Single(tree.Items.Single(item => item.Name == "Orders").Children).Name);
    }

    [Fact]
    public async Task A_name_left_blank_or_too_long_is_said_wrong_and_nothing_is_made()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        On(screen, "[data-action=new]", element => element.Click());
        On(screen, "[role=menuitem][data-key=new-folder]", element => element.Click());
        // A name of spaces only counts as blank.
        On(screen, "form.name-dialog input", element => element.Input("   "));
        screen.WaitForAssertion(() => Assert.Equal("Enter a name.", screen.Find(".name-dialog-refusal").TextContent.Trim()), Long);
        // 101 characters is one over the limit that the refusal message names.
        On(screen, "form.name-dialog input", element => element.Input(new string('x', 101)));
        screen.WaitForAssertion(() => Assert.Contains("100", screen.Find(".name-dialog-refusal").TextContent), Long);
        // While the name is refused, the submit button stays disabled.
        Assert.True(screen.Find("form.name-dialog [data-action=submit]").HasAttribute("disabled"));
        On(screen, "form.name-dialog [data-action=cancel]", element => element.Click());

        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll("form.name-dialog")), Long);
        // The stored tree still has only Health at the top, so no folder was made.
        Assert.Single((await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true })).Items);
    }

    [Fact]
    public async Task Renames_a_request_from_its_menu_and_its_tab_follows()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);
        // Double-clicking a row opens the request in an editor tab, whose title the rename must
        // then update.
        On(screen, () => Row(screen, "Health"), row => row.DoubleClick());
        screen.WaitForAssertion(() => Assert.Contains("Health", screen.Find(".editor-tabs").TextContent), Long);

        Choose(screen, "Health", "rename");
        // The rename dialog opens filled with the current name.
        screen.WaitForAssertion(() => Assert.Equal("Health", screen.Find("form.name-dialog input").GetAttribute("value")), Long);
        Name(screen, "Ping");

        screen.WaitForAssertion(() => Assert.Equal(["Ping"], Labels(screen)), Long);
        screen.WaitForAssertion(() => Assert.Contains("Ping", screen.Find(".editor-tabs").TextContent), Long);
    }

    [Fact]
    public async Task Removes_a_folder_only_once_asked_and_kept_when_declined()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        await RequestAsync(app, shop, orders, "List orders");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        Choose(screen, "Orders", "remove");
        // Nothing is removed until the alert is confirmed; its data-message attribute holds the
        // message key it shows, checked here as it stands.
        screen.WaitForAssertion(() => Assert.Equal("Collection_RemoveFolderOfOne_Title", screen.Find(".remove-alert").GetAttribute("data-message")), Long);
        On(screen, ".remove-alert [data-action=cancel]", element => element.Click());
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".remove-alert")), Long);
        // Declining leaves both rows in place.
        Assert.Equal(["Orders", "Health"], Labels(screen));
        Choose(screen, "Orders", "remove");
        On(screen, ".remove-alert [data-action=confirm]", element => element.Click());

        screen.WaitForAssertion(() => Assert.Equal(["Health"], Labels(screen)), Long);
        // Once Orders is gone, Health is the only top-level item left in the stored tree.
        Assert.Single((await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true })).Items);
    }

    [Fact]
    public async Task Moves_a_request_into_a_folder_by_dragging_it_there()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        Guid health = await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // A drag is simulated as three events: drag start on the moved row, then enter and drop on
        // the target folder.
        On(screen, () => Row(screen, "Health"), row => row.DragStart());
        On(screen, () => Row(screen, "Orders"), row => row.DragEnter());
        On(screen, () => Row(screen, "Orders"), row => row.Drop());

        // aria-level 2 shows Health is now inside Orders, listed under the folder, so the label
        // order stays Orders, Health.
        screen.WaitForAssertion(() => Assert.Equal(2, Level(Row(screen, "Health"))), Long);
        Assert.Equal(["Orders", "Health"], Labels(screen));
        // Places, indexed by the request's id, gives its ancestors; only Orders is above it.
        Assert.Equal([orders], (await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true })).Places[health].Ancestors);
    }

    [Fact]
    public async Task A_folder_is_moved_neither_into_itself_by_dragging_nor_by_cutting_and_pasting()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        Guid archive = await FolderAsync(app, shop, orders, "Archive");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);
        // Orders is opened so its child Archive has a row to drop onto and paste into.
        On(screen, () => Row(screen, "Orders").QuerySelector(".tree-chevron")!, chevron => chevron.Click());
        screen.WaitForAssertion(() => Assert.Equal(["Orders", "Archive"], Labels(screen)), Long);

        On(screen, () => Row(screen, "Orders"), row => row.DragStart());
        // Only a drop is fired on Archive, a folder inside the dragged one.
        On(screen, () => Row(screen, "Archive"), row => row.Drop());
        Choose(screen, "Orders", "cut");
        Choose(screen, "Archive", "paste");

        // The refusal shows as a window notification, and the stored tree below proves neither
        // attempt moved anything.
        screen.WaitForAssertion(() => Assert.Contains("A folder cannot be moved into itself.", screen.Find(".window-notifications").TextContent), Long);
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true });
        Assert.Empty(tree.Places[orders].Ancestors);
        Assert.Equal([orders], tree.Places[archive].Ancestors);
    }

    [Fact]
    public async Task Cutting_a_request_and_pasting_it_with_the_keys_into_a_folder_moves_it_there()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        Guid health = await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // Clicking selects the row that the key commands act on.
        On(screen, () => Row(screen, "Health"), row => row.Click());
        // Ctrl+X marks Health as cut, shown by data-muted="true", without moving it yet.
        Keys(screen, "x");
        screen.WaitForAssertion(() => Assert.Equal("true", Row(screen, "Health").GetAttribute("data-muted")), Long);
        On(screen, () => Row(screen, "Orders"), row => row.Click());
        // Ctrl+V with Orders selected pastes the cut request into it.
        Keys(screen, "v");

        screen.WaitForAssertion(() => Assert.Equal(2, Level(Row(screen, "Health"))), Long);
        // After the paste the row is no longer muted.
        Assert.Null(Row(screen, "Health").GetAttribute("data-muted"));
        Assert.Equal([orders], (await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true })).Places[health].Ancestors);
    }

    [Fact]
    public async Task Duplicating_a_request_twice_names_the_copies_apart()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        // The menu's duplicate makes Health copy. Ctrl+D on the original then makes Health copy 2
        // rather than a second Health copy.
        Choose(screen, "Health", "duplicate");
        screen.WaitForAssertion(() => Assert.Contains("Health copy", Labels(screen)), Long);
        On(screen, () => Row(screen, "Health"), row => row.Click());
        Keys(screen, "d");

        // Order() sorts the labels, so only the names are checked, not where the copies landed.
        screen.WaitForAssertion(() => Assert.Equal(["Health", "Health copy", "Health copy 2"], Labels(screen).Order()), Long);
    }

    [Fact]
    public async Task Copies_a_request_and_pastes_it_into_another_collection()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid stock = await CollectionAsync(app, "Stock");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);
        Choose(screen, "Health", "copy");
        // The first screen is disposed before the other collection's screen is rendered in the
        // same context, and the copied request is still there to paste.
        screen.Dispose();

        var other = Open(screens, stock);
        // Right-clicking the empty tree opens a context menu that offers paste.
        On(other, ".collection-tree-empty", element => element.ContextMenu());
        On(other, "[role=menuitem][data-key=paste]", element => element.Click());

        other.WaitForAssertion(() => Assert.Equal(["Health"], Labels(other)), Long);
        // Copying leaves the original in Shop.
        Assert.Single((await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true })).Items);
    }

    [Fact]
    public async Task A_request_added_to_the_favourites_stays_there_while_its_folder_is_shut_and_the_window_reopens_and_leaves_them_when_taken_out()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        await RequestAsync(app, shop, orders, "List orders");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);
        // Orders is opened so List orders has a row whose menu can be used.
        On(screen, () => Row(screen, "Orders").QuerySelector(".tree-chevron")!, chevron => chevron.Click());
        screen.WaitForAssertion(() => Assert.Contains("List orders", Labels(screen)), Long);

        Choose(screen, "List orders", "favorite");
        // Favourites get a group at the top: its heading, then one row per favourite, then the
        // tree itself, where List orders still appears inside Orders.
        screen.WaitForAssertion(() => Assert.Equal(["Favorites", "List orders", "Orders", "List orders"], Labels(screen)), Long);
        On(screen, "[data-action=collapse-all]", element => element.Click());
        // Collapse all shuts Orders, but the favourite row stays.
        screen.WaitForAssertion(() => Assert.Equal(["Favorites", "List orders", "Orders"], Labels(screen)), Long);
        // Disposing the components and rendering again shows that the favourites and the shut
        // folder are restored as they were.
        await screens.DisposeComponentsAsync();
        screen = Open(screens, shop);
        screen.WaitForAssertion(() => Assert.Equal(["Favorites", "List orders", "Orders"], Labels(screen)), Long);
        // With Orders shut, the only List orders row left is the favourite's, so Row finds that
        // one.
        Choose(screen, "List orders", "unfavorite");

        // Taking out the last favourite removes the whole group.
        screen.WaitForAssertion(() => Assert.Equal(["Orders"], Labels(screen)), Long);
    }

    [Fact]
    public async Task Copies_a_request_as_a_curl_command()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid health = await RequestAsync(app, shop, null, "Health");
        // Saving a POST with an address gives the request the content the curl command is built
        // from.
        await app.Dispatcher.SendAsync(new SaveRequest(shop, health, new RequestDraft { Method = RequestMethod.Post, Url = "https://shop.test/health" }));
        // The copy goes through the page's script runtime, as it does in a window.
        await using var screens = new BunitContext();
        // Loose mode lets unplanned JavaScript calls through and records them, so the clipboard
        // call can be found among the invocations.
        screens.JSInterop.Mode = JSRuntimeMode.Loose;
        // WindowCopying is built by hand from this context's JS runtime and the app's notification
        // centre, so the copy goes through the recorded interop.
        screens.Services.AddScoped(services => new WindowCopying(services.GetRequiredService<Microsoft.JSInterop.IJSRuntime>(), app.Services.GetRequiredService<WindowNotificationCentre>()));
        // The renderer reports interactive Server rendering.
        screens.Renderer.SetRendererInfo(new RendererInfo("Server", true));
        // Any service not registered in this context is taken from the app's own services.
        screens.Services.AddFallbackServiceProvider(app.Services);
        var screen = Open(screens, shop);

        // The row is found by /health, the label it shows once an address is saved; copy-as opens
        // a submenu that holds copy-as-curl.
        Choose(screen, "/health", "copy-as", "copy-as-curl");

        // The command gives the method with -X and the address in single quotes.
        screen.WaitForAssertion(() => Assert.Contains(screens.JSInterop.Invocations,
            invocation => invocation.Identifier == "navigator.clipboard.writeText" && Equals(invocation.Arguments[0], "curl -X POST 'https://shop.test/health'")), Long);
    }

    [Fact]
    public async Task Imports_a_curl_command_into_a_folder_saying_which_options_it_ignores()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid orders = await FolderAsync(app, shop, null, "Orders");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        Choose(screen, "Orders", "new", "new-curl");
        // --retry is an option the import ignores, and the panel names it before anything is made.
        On(screen, ".curl-import textarea", element => element.Input("curl -X POST 'https://shop.test/orders' -H 'X-Team: core' --retry 3"));
        screen.WaitForAssertion(() => Assert.Contains("--retry", screen.Find(".curl-import").TextContent), Long);
        On(screen, "[data-action=create]", element => element.Click());

        screen.WaitForAssertion(() => Assert.Contains("/orders", Labels(screen)), Long);
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true });
        // Orders is the only top-level item, and the imported request is its only child.
        Guid made = Assert.Single(Assert.Single(tree.Items).Children).Id;
        var request = (await app.Dispatcher.QueryAsync(new GetRequest(shop, made))).Request!;
        // The method, the address and the single header come from -X, the quoted address and -H.
        Assert.Equal(("POST", "https://shop.test/orders", "X-Team"), (request.Method.Name, request.Url, Assert.Single(request.Headers).Name));
        Assert.Equal([orders], tree.Places[made].Ancestors);

        // In $'...' quoting, the octal escapes are read as UTF-8 bytes, giving café as asserted.
        // --json @order.json becomes a binary body read from order.json. The C# literal doubles
        // each backslash so the command itself holds single ones.
        var read = (await app.Dispatcher.QueryAsync(new ReadCurlCommand("curl $'https://shop.test/caf\\303\\251' --json @order.json"))).Draft!;
        Assert.Equal(("https://shop.test/café", BodyType.Binary, "order.json"), (read.Url, read.Body.Type, read.Body.BinaryPath));
    }

    [Fact]
    public async Task Keeps_the_collections_headers_and_a_request_shows_them_as_inherited_and_struck_once_it_sets_its_own()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await RequestAsync(app, shop, null, "Health");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        On(screen, "[data-action=collection-settings]", element => element.Click());
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".scope-settings")), Long);
        On(screen, () => screen.FindAll(".scope-settings [role=tab]").Single(tab => tab.TextContent.Contains("Headers")), tab => tab.Click());
        // Typing a name into the empty new row adds a header row, which then has data-row='0' and
        // takes the value.
        On(screen, ".scope-settings tr.key-value-table-new input.key-value-table-name", element => element.Input("X-Team"));
        On(screen, ".scope-settings tr[data-row='0'] input[aria-label=Value]", element => element.Input("core"));
        // Ctrl+S, as the window's script hands it to the screen.
        await screen.Instance.ShortcutAsync("s");
        // The save is done once no editor tab is marked modified, and the query confirms that core
        // was stored.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".editor-tab[data-modified=True]")), Long);
        Assert.Equal("core", Assert.Single((await app.Dispatcher.QueryAsync(new GetScopeSettings(shop, null))).Settings!.Headers).Value);

        On(screen, () => Row(screen, "Health"), row => row.DoubleClick());
        // Opens the request's headers section.
        Section(screen, "headers");
        // The collection's header shows in the request as a fixed row, with no style while nothing
        // overrides it.
        screen.WaitForAssertion(() => Assert.Contains("X-Team", Shown(screen).QuerySelector("tr.key-value-table-fixed")!.TextContent), Long);
        Assert.Null(Shown(screen).QuerySelector("tr.key-value-table-fixed")!.GetAttribute("style"));
        // The request's own header differs from the inherited one only in case.
        On(screen, () => Shown(screen).QuerySelector("tr.key-value-table-new input.key-value-table-name")!, name => name.Input("x-team"));

        // That alone strikes the inherited row through, so header names are matched without regard
        // to case.
        screen.WaitForAssertion(() => Assert.Contains("line-through", Shown(screen).QuerySelector("tr.key-value-table-fixed")!.GetAttribute("style")), Long);
    }

    [Fact]
    public async Task A_folders_variable_with_a_space_in_its_name_is_said_wrong()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        await FolderAsync(app, shop, null, "Orders");
        await using var screens = Screens.Of(app);
        var screen = Open(screens, shop);

        Choose(screen, "Orders", "settings");
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".scope-settings tr.key-value-table-new")), Long);
        // A name containing a space is refused in the table's error cell.
        On(screen, ".scope-settings tr.key-value-table-new input.key-value-table-name", element => element.Input("base url"));

        screen.WaitForAssertion(() => Assert.Contains("no spaces", screen.Find(".scope-settings .key-value-table-error").TextContent), Long);
    }

    [Fact]
    public async Task Switches_to_another_collection_from_the_toolbar_and_closes_the_collection()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await CollectionAsync(app, "Shop");
        Guid stock = await CollectionAsync(app, "Stock");
        await using var screens = Screens.Of(app);
        var navigation = screens.Services.GetRequiredService<NavigationManager>();
        var screen = Open(screens, shop);

        screen.WaitForAssertion(() => Assert.Contains("Shop", screen.Find(".project-switcher").TextContent), Long);
        On(screen, ".project-switcher > button", element => element.Click());
        // The popup lists each collection under its id in data-project.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll($".projects-popup [data-project='{stock}']")), Long);
        On(screen, $".projects-popup [data-project='{stock}']", element => element.Click());
        // Choosing Stock navigates to its route, but that does not render the screen again, so the
        // test re-renders it with Stock's id.
        screen.WaitForAssertion(() => Assert.EndsWith($"/collections/{stock}", navigation.Uri), Long);
        screen.Render(parameters => parameters.Add(shown => shown.Id, stock));
        screen.WaitForAssertion(() => Assert.Contains("Stock", screen.Find(".project-switcher").TextContent), Long);
        On(screen, ".project-switcher > button", element => element.Click());
        On(screen, ".projects-popup [data-action=close-current]", element => element.Click());

        // Closing the current collection navigates back to the base address.
        screen.WaitForAssertion(() => Assert.Equal(navigation.BaseUri, navigation.Uri), Long);
    }

    /// <summary>
    /// Each seeding helper returns the CreatedId the dispatcher reports; a null parent or folder
    /// puts the item at the top of the collection, as the tree labels show.
    /// </summary>
    private static async Task<Guid> CollectionAsync(DesktopApp app, string name) =>
        (await app.Dispatcher.CreateCollectionAsync(name, default)).CreatedId!.Value;

    private static async Task<Guid> FolderAsync(DesktopApp app, Guid collection, Guid? parent, string name) =>
        (await app.Dispatcher.SendAsync(new CreateFolder(collection, parent, name))).CreatedId!.Value;

    private static async Task<Guid> RequestAsync(DesktopApp app, Guid collection, Guid? folder, string name) =>
        (await app.Dispatcher.SendAsync(new CreateRequest(collection, folder, name))).CreatedId!.Value;

    /// <summary>The collection's screen with its tree shown and read.</summary>
    private static IRenderedComponent<CollectionScreen> Open(BunitContext screens, Guid id)
    {
        // Renders the screen for the given collection id.
        var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, id));
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("button[data-tool-window=collection]")), Long);
        // The collection tool window button is clicked only if aria-pressed is not "true", so a
        // window already shown is left as it is.
        if (screen.Find("button[data-tool-window=collection]").GetAttribute("aria-pressed") != "true")
        {
            On(screen, "button[data-tool-window=collection]", element => element.Click());
        }

        // Either the tree or the empty-tree placeholder counts as shown.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[role=tree], .collection-tree-empty")), Long);
        // Until the window has opened the collection (its kept session taken in), a splash covers it.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".splash-hold")), Long);
        return screen;
    }

    /// <summary>
    /// Row labels in rendered order, trimmed, including the favourites group when present.
    /// </summary>
    private static IReadOnlyList<string> Labels(IRenderedComponent<CollectionScreen> screen) =>
        [.. screen.FindAll("[role=treeitem] .tree-label").Select(label => label.TextContent.Trim())];

    /// <summary>The last row so labelled: the tree's own, below any favourite.</summary>
    private static IElement Row(IRenderedComponent<CollectionScreen> screen, string label) =>
        screen.FindAll("[role=treeitem]").Last(row => row.QuerySelector(".tree-label")!.TextContent.Trim() == label);

    /// <summary>
    /// aria-level is 1 for top-level rows and 2 inside a folder, which the move tests rely on.
    /// </summary>
    private static int Level(IElement row) => int.Parse(row.GetAttribute("aria-level")!);

    /// <summary>Opens a row's menu and chooses its lines in turn (a line with lines of its own opens them).</summary>
    private static void Choose(IRenderedComponent<CollectionScreen> screen, string label, params string[] lines)
    {
        // Each line is waited for before it is clicked, so a submenu opened by the previous line
        // has time to render.
        On(screen, () => Row(screen, label), row => row.ContextMenu());
        foreach (string line in lines)
        {
            On(screen, $"[role=menuitem][data-key={line}]", item => item.Click());
        }
    }

    private static void Name(IRenderedComponent<CollectionScreen> screen, string name)
    {
        // The name is confirmed by submitting the form rather than clicking a button.
        On(screen, "form.name-dialog input", element => element.Input(name));
        On(screen, "form.name-dialog", element => element.Submit());
    }

    /// <summary>The command key with a letter, pressed in the tree.</summary>
    private static void Keys(IRenderedComponent<CollectionScreen> screen, string key) =>
        On(screen, ".collection-tree-keys", keys => keys.KeyDown(new KeyboardEventArgs { Key = key, CtrlKey = true }));

    /// <summary>
    /// The editor panel on show; hidden tab panels are skipped.
    /// </summary>
    private static IElement Shown(IRenderedComponent<CollectionScreen> screen) =>
        screen.Find(".editor-panels > [role=tabpanel]:not([hidden])");

    /// <summary>Shows a section of the request open, by its key.</summary>
    private static void Section(IRenderedComponent<CollectionScreen> screen, string name) =>
        On(screen, () => Shown(screen).QuerySelector($"[role=tab][id^=request-sections][id$=-{name}]")!, tab => tab.Click());

    /// <summary>Acts on an element once it is there, on the renderer's own turn, so no redraw comes between.</summary>
    private static void On(IRenderedComponent<CollectionScreen> screen, string selector, Action<IElement> act)
    {
        // Waits until the selector matches, then hands over to the overload that finds the element
        // again.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(selector)), Long);
        On(screen, () => screen.Find(selector), act);
    }

    private static void On(IRenderedComponent<CollectionScreen> screen, Func<IElement> find, Action<IElement> act)
    {
        // The element is found again inside InvokeAsync, so act gets the one in the current render
        // rather than one a redraw may have replaced; blocking on the task keeps every helper
        // synchronous.
        screen.WaitForAssertion(() => Assert.NotNull(find()), Long);
        screen.InvokeAsync(() => act(find())).GetAwaiter().GetResult();
    }
}
