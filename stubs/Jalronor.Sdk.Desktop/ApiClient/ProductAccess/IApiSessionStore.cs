// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Where the signed-in session is kept between runs.</summary>
public interface IApiSessionStore
{
    /// <summary>The kept session's token; null when none is kept.</summary>
    Task<string?> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Forgets the kept session.</summary>
    Task DeleteAsync(CancellationToken cancellationToken);
}
