// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The edge of a window a tool window docks to.</summary>
public enum ToolWindowSide
{
    Left,
    Bottom,
}
