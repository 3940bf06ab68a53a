// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.OAuth.DependencyInjection;

public static class DesktopOAuthServiceCollectionExtensions
{
    /// <summary>Keeps OAuth 2.0 tokens in the secret store; the token requests come from the builder's implementation. Safe to call more than once.</summary>
    public static DesktopOAuthBuilder AddDesktopOAuth(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<OAuthTokenKeeper>();
        return new DesktopOAuthBuilder(services);
    }
}
