using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Settings;

/// <summary>
///     Whether a password for the configured proxy has been stored - which is what the network section shows,
///     since the password itself is never read back.
/// </summary>
public sealed record IsProxyPasswordKept : IQuery<bool>;

/// <summary>
///     Answers <see cref="IsProxyPasswordKept" /> from the desktop secret store.
/// </summary>
internal sealed class IsProxyPasswordKeptHandler : IQueryHandler<IsProxyPasswordKept, bool>
{
    /// <summary>
    ///     Where the secrets are kept.
    /// </summary>
    private readonly ISecretStore store;

    /// <summary>
    ///     A handler for IsProxyPasswordKept.
    /// </summary>
    /// <param name="store">Where the secrets are kept.</param>
    public IsProxyPasswordKeptHandler(ISecretStore store)
    {
        this.store = store;
    }

    /// <summary>
    ///     Whether a proxy password that is not empty is kept.
    /// </summary>
    /// <param name="query">The query to answer.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    /// <returns>Whether a password is there.</returns>
    public async Task<bool> HandleAsync(IsProxyPasswordKept query, CancellationToken cancellationToken)
    {
        // The same key KeepProxyPassword writes and deletes, and ProxyPassword reads.
        string? password = await store.ReadAsync("settings/network/proxy-password", cancellationToken).ConfigureAwait(false);

        // An empty stored string counts as no password, the same as a missing entry.
        return !string.IsNullOrEmpty(password);
    }
}
