// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Network), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Network;

/// <summary>The browser of this machine, outside the app: where an identity provider's pages are shown.</summary>
public interface IExternalBrowser
{
    /// <summary>Shows <paramref name="address"/> in the browser.</summary>
    Task OpenAsync(Uri address, CancellationToken cancellationToken);
}
