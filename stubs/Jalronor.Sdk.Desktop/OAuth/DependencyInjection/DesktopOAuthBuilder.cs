// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.DependencyInjection), not to be had: written from its callers.
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.OAuth.DependencyInjection;

/// <summary>The desktop's OAuth 2.0 registrations, for an implementation of the token requests to add itself to.</summary>
public sealed class DesktopOAuthBuilder
{
    internal DesktopOAuthBuilder(IServiceCollection services) => Services = services;

    public IServiceCollection Services { get; }
}
