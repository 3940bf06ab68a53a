// Stand-in for the maker's SDK (Jalronor.Sdk.Identity.Contracts), not to be had: written from its callers.
namespace Jalronor.Sdk.Identity.Contracts;

/// <summary>A person's ask to sign in: the address they signed up with and their password.</summary>
public sealed record SignInRequest(string Email, string Password);
