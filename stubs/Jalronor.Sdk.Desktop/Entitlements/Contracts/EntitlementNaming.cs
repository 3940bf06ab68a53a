// Stand-in for the maker's SDK (Jalronor.Sdk.Entitlements.Contracts), not to be had: written from its callers.
namespace Jalronor.Sdk.Entitlements.Contracts;

/// <summary>How a product names what a plan entitles to: the product's features, by the enum that lists them.</summary>
public sealed record EntitlementNaming
{
    private EntitlementNaming(Type features, string feature)
    {
        Features = features;
        Feature = feature;
    }

    /// <summary>The enum listing the product's features.</summary>
    public Type Features { get; }

    /// <summary>The feature named, as the enum writes it.</summary>
    public string Feature { get; }

    /// <summary>The naming of <paramref name="feature"/>'s enum, from that feature.</summary>
    public static EntitlementNaming Of<TFeature>(TFeature feature)
        where TFeature : struct, Enum => new(typeof(TFeature), feature.ToString());
}
