// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>How a listed day stands to the reader's today.</summary>
public enum HistoryDayKind
{
    Today,
    Yesterday,
    Earlier,
}
