// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Why a file of the machine was not read.</summary>
public enum MachineFileRefusal
{
    /// <summary>Nothing is at the path, or it cannot be reached.</summary>
    Missing,

    /// <summary>The path names a folder or something else that is not a file.</summary>
    NotAFile,

    /// <summary>The path lies outside the folders the app was given access to.</summary>
    OutsideRoots,
}
