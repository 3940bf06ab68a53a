// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Primitives.Icons;

/// <summary>The step of size an icon is drawn at.</summary>
public enum IconSize
{
    Small,
    Medium,
    Large,
}

/// <summary>One icon's drawing, as SVG markup for the light and the dark theme.</summary>
public sealed record IconGlyph
{
    public required string Light { get; init; }
    public required string Dark { get; init; }
}

/// <summary>Where icons are looked up by name.</summary>
public interface IIconSet
{
    /// <summary>The drawing of the named icon (an empty one when the set has none).</summary>
    IconGlyph Glyph(string name);
}
