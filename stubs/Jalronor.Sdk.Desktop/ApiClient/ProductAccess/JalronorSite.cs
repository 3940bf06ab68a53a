// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
// The maker's site is not to be had either: its pages open nowhere, and each ask is logged.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The maker's site, where a person signs up, resets their password and manages their plan.</summary>
public sealed class JalronorSite(ILogger<JalronorSite>? log = null)
{
    public Task SignUpAsync(CancellationToken cancellationToken = default) => Open("sign-up");

    public Task ForgotPasswordAsync(CancellationToken cancellationToken = default) => Open("forgot-password");

    public Task SubscriptionAsync(CancellationToken cancellationToken = default) => Open("subscription");

    private Task Open(string page)
    {
        (log ?? (ILogger)NullLogger.Instance).LogWarning("The site's {Page} page is not available here.", page);
        return Task.CompletedTask;
    }
}
