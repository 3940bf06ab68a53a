// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Components.Media;

/// <summary>What a framed document may do (the iframe's sandbox).</summary>
[Flags]
public enum FramePermissions
{
    None = 0,
    Scripts = 1,
}
