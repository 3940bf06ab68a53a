/*
 * Settings for the Duende token flow; the browser timeout defaults to five minutes.
 */
namespace Jalronor.Sdk.Desktop.OAuth.Duende.DependencyInjection;

using System;

public sealed class DuendeOAuthOptions
{
    public string ProductName { get; set; } = string.Empty;

    public TimeSpan BrowserTimeout { get; set; } = TimeSpan.FromMinutes(5);
}
