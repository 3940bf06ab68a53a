// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>One page of the settings dialog.</summary>
public sealed record SettingsPage
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    /// <summary>Words that find the page when searched, besides its name.</summary>
    public IReadOnlyList<LocalizedString> Keywords { get; init; } = [];

    /// <summary>The page's fields; the argument is true while the settings are being applied.</summary>
    public required RenderFragment<bool> Content { get; init; }

    /// <summary>Whether the page holds changes not applied.</summary>
    public Func<bool> HasChanges { get; init; } = () => false;

    /// <summary>Whether the page's fields can be applied; null when they always can.</summary>
    public Func<bool>? IsComplete { get; init; }

    /// <summary>Brings the page's checks up to date before it is judged; null when nothing needs to.</summary>
    public Func<CancellationToken, Task>? Settle { get; init; }

    /// <summary>Applies the page's changes.</summary>
    public required Func<CancellationToken, Task> Apply { get; init; }
}
