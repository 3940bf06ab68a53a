namespace SylaZa.Application.Sending;

/// <summary>
/// Options fixed in a process: the same value is answered every time.
/// </summary>
public sealed class FixedSendOptions : ISendOptionsSource
{
    private readonly SendOptions _options;

    /// <summary>Prepares the source over the value it answers with.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="options"/> is <see langword="null"/>.</exception>
    /// <param name="options">The value this source answers with.</param>
    public FixedSendOptions(SendOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        _options = options;
    }

    /// <inheritdoc />
    public ValueTask<SendOptions> CurrentAsync(CancellationToken cancellationToken)
    {
        // The same instance on every call; the token is not looked at, since nothing is awaited.
        return ValueTask.FromResult(_options);
    }
}
