/*
 * Starts the desktop app twice on one folder: the first run creates the collection "Shop" through
 * the dispatcher and is disposed, and the second serves pages over HTTP at its address. The
 * Welcome page listing "Shop" and the collection's page naming its id show that the second start
 * read back what the first run saved.
 */
using Renromex.Tests.Support;
using SylaZa.Application.Collections;

namespace Renromex.Tests.Desktop;

public sealed class DesktopStartTests
{
    [Fact]
    public async Task The_app_started_through_MauiProgram_answers_with_the_Welcome_screen_and_a_collection_s_screen()
    {
        string folder = DesktopApp.NewFolder();
        Guid shop;
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            shop = (await first.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        }

        await using var app = await DesktopApp.StartAsync(folder);
        using var http = new HttpClient { BaseAddress = app.Address };

        string welcome = await http.GetStringAsync("/");
        Assert.Contains("<title>Renromex</title>", welcome);
        Assert.Contains("Shop", welcome);
        string screen = await http.GetStringAsync($"/collections/{shop}");
        // Prerendering opens no collection (the interactive render does): the answer is the screen that will.
        Assert.Contains("class=\"collection-screen\"", screen);
        Assert.Contains(shop.ToString(), screen);
    }
}
