// Stand-in for the MAUI host (Microsoft.Maui.Hosting), which needs the MAUI workload and a Mac: only the members
// MauiProgram calls, over ASP.NET Core's web application builder.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting;

/// <summary>Builds the app: its configuration and services, then the app itself.</summary>
public sealed class MauiAppBuilder
{
    internal MauiAppBuilder(WebApplicationBuilder web) => Web = web;

    public IServiceCollection Services => Web.Services;

    public ConfigurationManager Configuration => Web.Configuration;

    /// <summary>The web application the app runs on.</summary>
    internal WebApplicationBuilder Web { get; }

    /// <summary>Builds the services' provider through <paramref name="factory"/>, after <paramref name="configure"/> has seen its builder.</summary>
    public MauiAppBuilder ConfigureContainer<TContainerBuilder>(IServiceProviderFactory<TContainerBuilder> factory, Action<TContainerBuilder>? configure = null)
        where TContainerBuilder : notnull
    {
        ArgumentNullException.ThrowIfNull(factory);
        Web.Host.UseServiceProviderFactory(factory);
        if (configure is not null)
        {
            Web.Host.ConfigureContainer<TContainerBuilder>((_, container) => configure(container));
        }
        return this;
    }
}
