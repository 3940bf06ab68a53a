// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The session kept in the machine's secret store, under one key.</summary>
public sealed class SecretApiSessionStore(ISecretStore secrets, string key) : IApiSessionStore
{
    public Task<string?> ReadAsync(CancellationToken cancellationToken) => secrets.ReadAsync(key, cancellationToken);

    public Task DeleteAsync(CancellationToken cancellationToken) => secrets.DeleteAsync(key, cancellationToken);
}
