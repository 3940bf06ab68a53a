using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Settings;

/// <summary>
///     Supplies sending with the password of the configured proxy - read from the store once on demand, and
///     told over when a new one is kept.
/// </summary>
internal sealed class ProxyPassword
{
    /// <summary>
    ///     Where the password is kept.
    /// </summary>
    private readonly ISecretStore store;

    /// <summary>
    ///     Guards <see cref="_read" />.
    /// </summary>
    private readonly Lock _gate;

    /// <summary>
    ///     The read of the password, once asked for or told.
    /// </summary>
    private Task<string?>? _read;

    /// <summary>
    ///     A password provider over the secret store.
    /// </summary>
    /// <param name="store">Where the password is kept.</param>
    public ProxyPassword(ISecretStore store)
    {
        this.store = store;
        _gate = new();
    }

    /// <summary>
    ///     The password to use - read once asked for, and told over if one is kept meanwhile.
    /// </summary>
    /// <param name="cancellationToken">Stops the wait.</param>
    /// <returns>The password, null where none is kept.</returns>
    public async Task<string?> ReadAsync(CancellationToken cancellationToken)
    {
        Task<string?> read;

        lock (_gate)
        {
            // The read starts at most once for everyone waiting; it takes no token so one caller's
            // cancellation cannot fail the shared task for the rest.
            read = _read ??= store.ReadAsync("settings/network/proxy-password", CancellationToken.None);
        }

        //A waiter gives up when its own token does; the read underneath goes on for the next one.
        try
        {
            // WaitAsync lets this caller stop waiting without cancelling the shared read.
            return await read.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            lock (_gate)
            {
                //Only gives its own failure up: a new read standing behind it is not this one's to drop.
                if (ReferenceEquals(_read, read))
                {
                    // Clearing a failed read lets the next caller start a fresh one instead of
                    // rethrowing the same fault forever.
                    _read = null;
                }
            }

            throw;
        }
    }

    /// <summary>
    ///     Says a password is now kept - so the next send reads that one, not one read earlier.
    /// </summary>
    /// <param name="password">The password kept - or null, where none is.</param>
    public void Kept(string? password)
    {
        lock (_gate)
        {
            // A completed task replaces any read still running, so a later ReadAsync returns the
            // kept value even if the older store read finishes afterwards.
            _read = Task.FromResult<string?>(password);
        }
    }
}
