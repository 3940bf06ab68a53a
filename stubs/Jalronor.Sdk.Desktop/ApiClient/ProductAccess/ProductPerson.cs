// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The person signed in.</summary>
public sealed record ProductPerson(string Email);
