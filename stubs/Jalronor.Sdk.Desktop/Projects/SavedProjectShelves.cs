// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The projects a list shows, as shelved: here only loose, outside any folder.</summary>
public sealed record SavedProjectShelves<T>
{
    private SavedProjectShelves(IReadOnlyList<T> loose) => Loose = loose;

    /// <summary>The projects outside any folder, in their order.</summary>
    public IReadOnlyList<T> Loose { get; }

    /// <summary>Shelves holding <paramref name="loose"/> and no folder.</summary>
    public static SavedProjectShelves<T> LooseOnly(IEnumerable<T> loose)
    {
        ArgumentNullException.ThrowIfNull(loose);
        return new SavedProjectShelves<T>([.. loose]);
    }
}
