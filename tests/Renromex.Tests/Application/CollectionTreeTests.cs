/*
 * Drives the collection tree through the app's dispatcher and checks both the refusals it gives
 * and what it leaves behind. Each test starts its own app and builds the collections, folders and
 * requests it needs by command. It then asserts on refusal codes, created identifiers and tree
 * queries. The save test also ends the app early so that it can read the collection file written
 * under the app's folder.
 */
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Requests;

namespace Renromex.Tests.Application;

public sealed class CollectionTreeTests
{
    [Fact]
    public async Task A_collection_name_is_refused_when_blank_or_taken_in_another_case_and_an_unknown_collection_is_not_removed()
    {
        await using var app = await DesktopApp.StartAsync();
        // Shop exists before the refusals below, so the lower-case "shop" collides with it. The
        // closing count of one shows that no refused command added or removed a collection.
        await app.Dispatcher.CreateCollectionAsync("Shop", default);

        Assert.Equal(CollectionRefusal.NameRequired, (await app.Dispatcher.CreateCollectionAsync("  ", default)).Refusal);
        Assert.Equal(CollectionRefusal.NameTaken, (await app.Dispatcher.CreateCollectionAsync("shop", default)).Refusal);
        Assert.Equal(CollectionRefusal.NotFound, (await app.Dispatcher.RemoveCollectionAsync(Guid.NewGuid(), default)).Refusal);
        Assert.Single((await app.Dispatcher.ListCollectionsAsync(default)).Collections);
    }

    [Fact]
    public async Task Making_a_folder_or_request_is_refused_without_a_name_a_known_folder_or_a_saved_collection_and_past_the_deepest_level()
    {
        await using var app = await DesktopApp.StartAsync();
        // Later commands need the created identifier, so it is unwrapped at once; a null here
        // throws instead of letting the test go on.
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;

        Assert.Equal(RequestRefusal.NameRequired, (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, " "))).Refusal);
        // Here the collection exists but the random folder does not; on the next line it is the
        // collection itself that is unknown, and both are refused as NotFound.
        Assert.Equal(RequestRefusal.NotFound, (await app.Dispatcher.SendAsync(new CreateRequest(shop, Guid.NewGuid(), "List"))).Refusal);
        Assert.Equal(RequestRefusal.NotFound, (await app.Dispatcher.SendAsync(new CreateFolder(Guid.NewGuid(), null, "Orders"))).Refusal);
        Guid? parent = null;
        // Six nested folders are accepted, each made inside the one before, starting at the root
        // with a null parent. A seventh under the sixth is the first one refused as too deep.
        for (int depth = 1; depth <= 6; depth++)
        {
            parent = (await app.Dispatcher.SendAsync(new CreateFolder(shop, parent, $"Level {depth}"))).CreatedId;
        }

        Assert.Equal(RequestRefusal.TooDeep, (await app.Dispatcher.SendAsync(new CreateFolder(shop, parent, "Level 7"))).Refusal);
    }

    [Fact]
    public async Task Saving_a_request_keeps_its_secret_out_of_the_content_and_refuses_an_unknown_request_or_an_unwritable_header()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid list = (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "List"))).CreatedId!.Value;
        // The bearer token is the secret the test follows: it must come back from a query but
        // never appear in the collection file.
        var draft = new RequestDraft
        {
            Method = RequestMethod.Get,
            Url = "https://shop.test/orders",
            Auth = new AuthDraft { Type = AuthType.Bearer, Token = "s3cret-token" },
        };

        Assert.True((await app.Dispatcher.SendAsync(new SaveRequest(shop, list, draft))).Changed);
        Assert.Equal(RequestRefusal.NotFound, (await app.Dispatcher.SendAsync(new SaveRequest(shop, Guid.NewGuid(), draft))).Refusal);
        // The changed URL gives the save something to change, so the refusal is expected for the
        // header name: the é in it is not a character an HTTP header name may hold.
        var badHeader = draft with { Url = "https://shop.test/other", Headers = [new RequestRow { Name = "Café", Value = "x", Enabled = true }] };
        Assert.Equal(RequestRefusal.InvalidHeaderName, (await app.Dispatcher.SendAsync(new SaveRequest(shop, list, badHeader))).Refusal);

        // The refused save must not have touched the request: the URL is still the first one and
        // the token is still kept.
        var saved = (await app.Dispatcher.QueryAsync(new GetRequest(shop, list))).Request!;
        Assert.Equal(("https://shop.test/orders", "s3cret-token"), (saved.Url, saved.Auth.Token));
        // The content is written behind the change; the app's end waits for it (a second end does nothing).
        await app.DisposeAsync();
        // The file is named by the collection's GUID in its default text form, inside a
        // collections subfolder.
        string content = await File.ReadAllTextAsync(Path.Combine(app.Folder, "collections", shop + ".json"));
        Assert.Contains("https://shop.test/orders", content);
        Assert.DoesNotContain("s3cret-token", content);
    }

    [Fact]
    public async Task Pasting_a_cut_request_into_a_folder_moves_it_there_and_a_folder_is_not_pasted_into_itself()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid orders = (await app.Dispatcher.SendAsync(new CreateFolder(shop, null, "Orders"))).CreatedId!.Value;
        Guid list = (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "List"))).CreatedId!.Value;

        // The cut goes from Shop's root into its own Orders folder, so the request moves rather
        // than being copied. Places maps each pasted item to the parent it landed under.
        var moved = await app.Dispatcher.SendAsync(new PasteTreeItems(shop, [list], Cut: true, shop, orders));

        Assert.Equal(orders, moved.Places[list].Parent);
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true });
        // The root holds only Orders, and Orders holds only the moved request, so the request no
        // longer sits at the root.
        Assert.Equal(list, Assert.Single(Assert.Single(tree.Items).Children).Id);
        Assert.Equal(RequestRefusal.IntoItself, (await app.Dispatcher.SendAsync(new PasteTreeItems(shop, [orders], Cut: false, shop, orders))).Refusal);
        Assert.Equal(RequestRefusal.NotFound, (await app.Dispatcher.SendAsync(new PasteTreeItems(shop, [list], Cut: true, shop, Guid.NewGuid()))).Refusal);
    }

    [Fact]
    public async Task Pasting_into_another_collection_copies_the_items_with_their_secrets_and_a_cut_takes_them_from_their_own_but_not_from_an_unsaved_one()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid stock = (await app.Dispatcher.CreateCollectionAsync("Stock", default)).CreatedId!.Value;
        Guid list = (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "List"))).CreatedId!.Value;
        await app.Dispatcher.SendAsync(new SaveRequest(shop, list, new RequestDraft
        {
            Method = RequestMethod.Get,
            Url = "https://shop.test/orders",
            Auth = new AuthDraft { Type = AuthType.Bearer, Token = "s3cret-token" },
        }));

        // The target is another collection, so the item arrives there under a new identifier,
        // given back as CreatedId. Because the paste is a cut, it also leaves Shop.
        var pasted = await app.Dispatcher.SendAsync(new PasteTreeItems(shop, [list], Cut: true, stock, null));

        Guid copy = pasted.CreatedId!.Value;
        Assert.Equal("s3cret-token", (await app.Dispatcher.QueryAsync(new GetRequest(stock, copy))).Request!.Auth.Token);
        Assert.Empty((await app.Dispatcher.QueryAsync(new GetCollectionTree(shop))).Items);
        // The source is a random collection that was never saved, so even a copy is refused, as
        // StoreUnavailable.
        Assert.Equal(RequestRefusal.StoreUnavailable, (await app.Dispatcher.SendAsync(new PasteTreeItems(Guid.NewGuid(), [copy], Cut: false, stock, null))).Refusal);
    }
}
