// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
// It stands in for the account service too, which is not to be had: every ask to it is refused as
// unreachable, so nobody signs in, no session or licence is made, and access is never granted.
using Jalronor.Sdk.Entitlements.Contracts;
using Jalronor.Sdk.Identity.Contracts;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The person's access to the product: their standing, and signing in and out.</summary>
public sealed class ProductAccess(ProductAccessOptions options, IApiSessionStore sessions)
{
    private const string NotHere = "The account service is not available here.";

    /// <summary>Raised once the person has signed out.</summary>
    public event Func<Task>? SignedOut;

    /// <summary>The product the access is for.</summary>
    public string Product => options.Product;

    /// <summary>The last standing found; <see cref="ProductStanding.Checking"/> until the first.</summary>
    public ProductStanding Standing { get; private set; } = ProductStanding.Checking;

    /// <summary>The person signed in; null when nobody is.</summary>
    public ProductPerson? Person { get; private set; }

    /// <summary>The name the signed-in person goes by; null when nobody is signed in.</summary>
    public string? Name => Person?.Email;

    /// <summary>The plan of the signed-in person; null when nobody is signed in.</summary>
    public string? PlanId { get; private set; }

    /// <summary>Whether the signed-in person administers the billing of their plan.</summary>
    public bool AdministersBilling { get; private set; }

    /// <summary>Whether the person was signed out because their session ended.</summary>
    public bool SessionEnded { get; private set; }

    /// <summary>Finds where the person stands: signed out when no session is kept; with one, the
    /// account service is asked to confirm it, which here cannot be reached.</summary>
    public async Task<ProductStanding> StandingAsync(CancellationToken cancellationToken = default)
    {
        string? session = await sessions.ReadAsync(cancellationToken).ConfigureAwait(false);
        Standing = session is null ? ProductStanding.SignedOut : ProductStanding.FoundationUnreachable;
        return Standing;
    }

    /// <summary>Asks the account service to sign the person in; here it is refused as unreachable.</summary>
    public Task<ProductAnswer> SignInAsync(SignInRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        cancellationToken.ThrowIfCancellationRequested();
        Standing = ProductStanding.SignedOut;
        return Task.FromResult(new ProductAnswer(ProductRefusal.Unreachable, NotHere));
    }

    /// <summary>Finds the standing again, as after a change made elsewhere (a plan bought, an address verified).</summary>
    public Task<ProductStanding> CheckAgainAsync(CancellationToken cancellationToken = default) =>
        StandingAsync(cancellationToken);

    /// <summary>Asks the account service to send the verification mail again; here it is refused as unreachable.</summary>
    public Task<ProductAnswer> ResendVerificationAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new ProductAnswer(ProductRefusal.Unreachable, NotHere));
    }

    /// <summary>Forgets the kept session and tells those listening.</summary>
    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        await sessions.DeleteAsync(cancellationToken).ConfigureAwait(false);
        Standing = ProductStanding.SignedOut;
        Person = null;
        PlanId = null;
        AdministersBilling = false;
        SessionEnded = false;
        if (SignedOut is { } signedOut)
        {
            foreach (Func<Task> listener in signedOut.GetInvocationList().Cast<Func<Task>>())
            {
                await listener().ConfigureAwait(false);
            }
        }
    }
}

/// <summary>What the access is for: the product, and how its plans name their entitlements.</summary>
public sealed record ProductAccessOptions(string Product, EntitlementNaming Naming);
