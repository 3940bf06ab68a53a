// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>The system clipboard, through the browser.</summary>
public sealed class Clipboard(IJSRuntime scripts)
{
    /// <returns>Whether the text was written: false where the browser refused it.</returns>
    public async Task<bool> WriteAsync(string text, CancellationToken cancellationToken = default)
    {
        try
        {
            await scripts.InvokeVoidAsync("navigator.clipboard.writeText", cancellationToken, text);
            return true;
        }
        catch (JSException)
        {
            return false;
        }
    }
}
