// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>Where the person stands with the product.</summary>
public enum ProductStanding
{
    /// <summary>Not known yet: the check has not answered.</summary>
    Checking,

    /// <summary>Signed in, with a plan: the product's screens open.</summary>
    Active,

    SignedOut,

    /// <summary>Signed in without an active plan.</summary>
    NoActivePlan,

    /// <summary>Signed in, the address not yet verified.</summary>
    Unverified,

    /// <summary>The account service could not be reached.</summary>
    FoundationUnreachable,
}
