// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The machine's store of secrets, each kept under a key.</summary>
public interface ISecretStore
{
    /// <summary>The secret kept under <paramref name="key"/>, or null when none is.</summary>
    Task<string?> ReadAsync(string key, CancellationToken cancellationToken);

    /// <summary>Keeps <paramref name="secret"/> under <paramref name="key"/>, in place of any kept before.</summary>
    Task WriteAsync(string key, string secret, CancellationToken cancellationToken);

    /// <summary>Forgets the secret under <paramref name="key"/>; a key holding none is left as it is.</summary>
    Task DeleteAsync(string key, CancellationToken cancellationToken);
}
