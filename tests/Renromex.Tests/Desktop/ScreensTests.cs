/*
 * Two screen tests over a running app. One starts the app twice on the same folder and checks that
 * a collection saved in the first start is listed on the Welcome screen of the second. The other
 * renders each routed screen and checks that no string key is shown in place of its text.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Ui.Screens.Collection;
using SylaZa.Ui.Screens.Components;
using SylaZa.Ui.Screens.Welcome;

namespace Renromex.Tests.Desktop;

public sealed class ScreensTests
{
    [Fact]
    public async Task The_Welcome_screen_lists_a_collection_saved_before_the_start()
    {
        // Both starts share this folder; the first app is disposed at the end of its block, before
        // the second starts.
        string folder = DesktopApp.NewFolder();
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            await first.Dispatcher.CreateCollectionAsync("Shop", default);
        }

        await using var app = await DesktopApp.StartAsync(folder);
        await using var screens = Screens.Of(app);
        var welcome = screens.Render<WelcomeScreen>();

        welcome.WaitForAssertion(() => Assert.Contains("Shop", welcome.Markup));
    }

    [Fact]
    public async Task Each_routed_screen_shows_its_strings_and_no_key_in_their_place()
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        await using var screens = Screens.Of(app);

        IRenderedComponent<IComponent>[] rendered =
        [
            screens.Render<WelcomeScreen>(),
            screens.Render<CollectionScreen>(parameters => parameters.Add(screen => screen.Id, shop)),
            screens.Render<ComponentsScreen>(),
            screens.Render<SylaZa.Ui.NotFoundPage>(),
        ];

        foreach (var screen in rendered)
        {
            // Retried until the assertion holds, since screens may still be loading their strings
            // when first rendered.
            screen.WaitForAssertion(() => Assert.Empty(Screens.KeysShownIn(screen)));
        }
    }
}
