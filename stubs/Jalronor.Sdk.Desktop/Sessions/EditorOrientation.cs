// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>How an editor's tab groups are laid beside each other.</summary>
public enum EditorOrientation
{
    Horizontal,
    Vertical,
}
