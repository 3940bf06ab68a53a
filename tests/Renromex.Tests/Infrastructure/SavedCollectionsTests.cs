/*
 * Builds a collection with a folder and a saved request in one app, then starts a second app on
 * the same folder. The second app checks that the name, the nesting and the request's method and
 * URL were kept. It then removes the collection and checks that the collection is no longer listed
 * and its content file is deleted.
 */
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;

namespace Renromex.Tests.Infrastructure;

public sealed class SavedCollectionsTests
{
    [Fact]
    public async Task A_collection_made_through_the_dispatcher_is_kept_across_starts_and_its_removal_forgets_its_content()
    {
        string folder = DesktopApp.NewFolder();
        Guid collection;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            collection = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
            var orders = await app.Dispatcher.SendAsync(new CreateFolder(collection, null, "Orders"));
            // Passing orders.CreatedId places the request inside the folder rather than at the
            // root.
            var list = await app.Dispatcher.SendAsync(new CreateRequest(collection, orders.CreatedId, "List orders"));
            var saved = await app.Dispatcher.SendAsync(new SaveRequest(collection, list.CreatedId!.Value,
                new RequestDraft { Method = RequestMethod.Post, Url = "https://shop.test/orders" }));
            // Changed is expected because the draft gives the new request a POST method and a URL.
            Assert.True(saved.Changed);
        }

        await using (var app = await DesktopApp.StartAsync(folder))
        {
            Assert.Equal("Shop", Assert.Single((await app.Dispatcher.ListCollectionsAsync(default)).Collections).Name);
            var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(collection) { Whole = true });
            var orders = Assert.Single(tree.Items);
            Assert.Equal("Orders", orders.Name);
            var list = Assert.Single(orders.Children);
            Assert.Equal(("List orders", "POST", "https://shop.test/orders"), (list.Name, list.Method.Name, list.Url));
            // The content is stored as collections/<id>.json under the app folder.
            string content = Path.Combine(folder, "collections", collection + ".json");
            Assert.True(File.Exists(content));

            // Removal reports Changed, then the list is empty and the content file is gone.
            Assert.True((await app.Dispatcher.RemoveCollectionAsync(collection, default)).Changed);

            Assert.Empty((await app.Dispatcher.ListCollectionsAsync(default)).Collections);
            Assert.False(File.Exists(content));
        }
    }
}
