using Jalronor.Sdk.Desktop.Ui.Screens.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Components;

/// <summary>Components - the shared Desktop kit's samples and this application's.</summary>
[Route("/components")]
public partial class ComponentsScreen
{
    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = null!;

    /// <summary>
    /// This product's own colours - the request methods, each from the token registry.
    /// </summary>
    private IReadOnlyList<ThemeColourGroup> AppColours =>
    [
        new()
        {
            // Built anew on each read, so the title follows the current culture; each token keeps
            // its leading double dash, as the registry names it.
            Title = Text["Components_Colours_Methods"],
            Tokens = ["--method-get", "--method-post", "--method-put", "--method-patch", "--method-delete", "--method-other"],
        },
    ];
}
