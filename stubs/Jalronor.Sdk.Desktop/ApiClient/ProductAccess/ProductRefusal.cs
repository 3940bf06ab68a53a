// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Why the account service refused an ask.</summary>
public enum ProductRefusal
{
    /// <summary>The service could not be reached.</summary>
    Unreachable,

    /// <summary>The address or the password is wrong.</summary>
    InvalidCredential,
}
