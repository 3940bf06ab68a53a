// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Network), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Network;

/// <summary>A listener on a loopback address that hands over each connection made to it.</summary>
public interface ILoopbackListener
{
    /// <summary>The next connection; cancelling, or disposing the listener, ends the wait.</summary>
    Task<Stream> AcceptAsync(CancellationToken cancellationToken);
}
