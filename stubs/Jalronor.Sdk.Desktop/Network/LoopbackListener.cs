// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Network), not to be had: written from its callers.
using System.Net;
using System.Net.Sockets;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace Jalronor.Sdk.Desktop.Network;

/// <summary>A listener on one loopback address and port, listening from the moment it is opened.</summary>
public sealed class LoopbackListener : ILoopbackListener, IDisposable, IAsyncDisposable
{
    private readonly TcpListener _listener;
    private volatile bool _disposed;

    private LoopbackListener(TcpListener listener)
    {
        _listener = listener;
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>The port listened on.</summary>
    public int Port { get; }

    /// <summary>Opens the listeners of <paramref name="host"/>: 127.0.0.1 for the loopback address; 127.0.0.1 and
    /// ::1 for localhost (::1 left out when this machine has no IPv6 loopback). A <paramref name="port"/> of null
    /// or 0 picks a free one on 127.0.0.1, which the other address then takes too; each listener's
    /// <see cref="Port"/> says which.</summary>
    /// <exception cref="SocketException">The port is taken.</exception>
    public static IReadOnlyList<LoopbackListener> Open(OAuthRedirectHost host, int? port)
    {
        var first = Start(IPAddress.Loopback, port ?? 0);
        if (host == OAuthRedirectHost.Loopback || !Socket.OSSupportsIPv6)
        {
            return [first];
        }

        try
        {
            return [first, Start(IPAddress.IPv6Loopback, first.Port)];
        }
        catch (SocketException e) when (e.SocketErrorCode is SocketError.AddressNotAvailable or SocketError.AddressFamilyNotSupported)
        {
            return [first];
        }
        catch
        {
            first.Dispose();
            throw;
        }
    }

    public async Task<Stream> AcceptAsync(CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        Socket connection;
        try
        {
            connection = await _listener.AcceptSocketAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (SocketException) when (_disposed)
        {
            // Stopping the listener aborts the wait with a socket error.
            throw new ObjectDisposedException(nameof(LoopbackListener));
        }
        return new NetworkStream(connection, ownsSocket: true);
    }

    public void Dispose()
    {
        _disposed = true;
        _listener.Dispose();
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }

    private static LoopbackListener Start(IPAddress address, int port)
    {
        var listener = new TcpListener(address, port);
        try
        {
            listener.Start();
        }
        catch
        {
            listener.Dispose();
            throw;
        }
        return new LoopbackListener(listener);
    }
}
