// Stand-in for the maker's SDK (Jalronor.Sdk.Localization), not to be had: written from its callers.
namespace Jalronor.Sdk.Localization;

/// <summary>The "Localization" section of the configuration: the languages the app speaks.</summary>
public sealed class JalronorLocalizationOptions
{
    /// <summary>The culture used when the one asked for is not supported, e.g. "en-US".</summary>
    public string? DefaultCulture { get; set; }

    /// <summary>The cultures the app has texts for, e.g. "en-US" and "pt-BR".</summary>
    public string[] SupportedCultures { get; set; } = [];
}
