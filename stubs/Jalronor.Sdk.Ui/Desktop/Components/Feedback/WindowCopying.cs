// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

/// <summary>Copies text to the clipboard and tells the window it did (or could not).</summary>
public sealed class WindowCopying(IJSRuntime scripts, WindowNotificationCentre notifications)
{
    private readonly Clipboard _clipboard = new(scripts);

    /// <summary>Copies <paramref name="text"/> and shows <paramref name="done"/>.</summary>
    public Task CopyAsync(string text, string done, CancellationToken cancellationToken = default) =>
        CopyThenTellAsync(text, done, cancellationToken);

    /// <summary>
    /// Copies <paramref name="text"/>, which holds secrets, and shows <paramref name="done"/>. A
    /// browser has no concealed clipboard, so it is copied as any text is.
    /// </summary>
    public Task CopySecretAsync(string text, string done, CancellationToken cancellationToken = default) =>
        CopyThenTellAsync(text, done, cancellationToken);

    private async Task CopyThenTellAsync(string text, string done, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        try
        {
            await _clipboard.WriteAsync(text, cancellationToken);
            notifications.Show(new NotificationItem { Key = "window-copying", Kind = NotificationKind.Info, Title = done });
        }
        catch (JSException refused)
        {
            notifications.Show(new NotificationItem { Key = "window-copying", Kind = NotificationKind.Error, Title = "Not copied", Text = refused.Message });
        }
    }
}
