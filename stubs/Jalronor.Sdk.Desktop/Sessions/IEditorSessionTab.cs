// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>A tab an editor session keeps, known by its key.</summary>
public interface IEditorSessionTab
{
    string Key { get; }
}
