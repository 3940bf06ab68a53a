// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The colour a saved project is drawn in.</summary>
public enum IdentityColor
{
    Amber,
    Rust,
    Olive,
    Grass,
    Ocean,
    Sky,
    Cobalt,
    Violet,
    Plum,
}
