// Stand-in for the maker's SDK (Jalronor.Sdk.Localization.Cultures), not to be had: written from its callers.
using System.Globalization;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>The culture selection over the configured default and supported cultures.</summary>
internal sealed class CultureSelection : ICultureSelection
{
    private readonly CultureInfo _default;
    private readonly IReadOnlyList<CultureInfo> _supported;

    public CultureSelection(IOptions<JalronorLocalizationOptions> options)
    {
        var settings = options.Value;
        var supported = settings.SupportedCultures
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(name => CultureInfo.GetCultureInfo(name.Trim()))
            .ToList();
        // Without a default, the first supported culture is the default; without either, the
        // invariant culture is.
        _default = string.IsNullOrWhiteSpace(settings.DefaultCulture)
            ? supported.FirstOrDefault() ?? CultureInfo.InvariantCulture
            : CultureInfo.GetCultureInfo(settings.DefaultCulture.Trim());
        if (!supported.Contains(_default))
        {
            supported.Insert(0, _default);
        }
        _supported = supported;
    }

    public CultureInfo Resolve(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return _default;
        }

        CultureInfo asked;
        try
        {
            asked = CultureInfo.GetCultureInfo(name.Trim());
        }
        catch (CultureNotFoundException)
        {
            return _default;
        }

        // The culture itself, then its parents ("pt-BR", "pt"), then any supported culture of the
        // same language ("en-GB" asked, "en-US" supported).
        for (var culture = asked; !Equals(culture, CultureInfo.InvariantCulture); culture = culture.Parent)
        {
            if (_supported.FirstOrDefault(supported => Equals(supported, culture)) is { } found)
            {
                return found;
            }
        }

        return _supported.FirstOrDefault(supported =>
                   !Equals(supported, CultureInfo.InvariantCulture) &&
                   supported.TwoLetterISOLanguageName == asked.TwoLetterISOLanguageName)
               ?? _default;
    }
}
