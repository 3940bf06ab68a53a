/*
 * Registers the Duende-backed token service on a desktop OAuth builder. It binds options from the
 * caller's callback and adds a named HttpClient. It maps IOAuthTokens to DuendeOAuthTokens only
 * when nothing registered it first.
 */
namespace Jalronor.Sdk.Desktop.OAuth.Duende.DependencyInjection;

using Jalronor.Sdk.Desktop.OAuth.DependencyInjection;
using Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

public static class DesktopOAuthBuilderExtensions
{
    /// <summary>
    /// Registration key for the named HttpClient added below.
    /// </summary>
    public const string HttpClientName = "Jalronor.Sdk.Desktop.OAuth";

    public static DesktopOAuthBuilder UsingDuende(this DesktopOAuthBuilder builder, Action<DuendeOAuthOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(configure);
        builder.Services.AddOptions<DuendeOAuthOptions>().Configure(configure);
        builder.Services.AddHttpClient(HttpClientName);
        // TryAdd leaves any IOAuthTokens registered earlier in place.
        builder.Services.TryAddSingleton<IOAuthTokens, DuendeOAuthTokens>();
        return builder;
    }
}
