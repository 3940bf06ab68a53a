// Stand-in for the maker's SDK (Jalronor.Sdk.Localization.Cultures), not to be had: written from its callers.
using System.Globalization;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>Chooses, among the supported cultures, the one to use for a culture asked for.</summary>
public interface ICultureSelection
{
    /// <summary>The supported culture named, else a supported one of the same language, else the
    /// default culture.</summary>
    CultureInfo Resolve(string? name);
}
