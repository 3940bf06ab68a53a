// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
namespace Jalronor.Sdk.ApiClient.ProductAccess;

/// <summary>The account service's answer to an ask: done when <see cref="Refusal"/> is null.</summary>
/// <param name="Refusal">Why it was refused; null when done.</param>
/// <param name="Detail">The service's own words on the refusal, if any.</param>
public sealed record ProductAnswer(ProductRefusal? Refusal, string? Detail)
{
    public static ProductAnswer Done { get; } = new(null, null);
}
