// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Records), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Records;

/// <summary>Why one record of a CSV or JSON Lines file could not be decoded.</summary>
public enum RecordFileFault
{
    /// <summary>A CSV row with more or fewer cells than the header.</summary>
    CellCount,

    /// <summary>A quoted CSV cell that never closes.</summary>
    UnclosedQuote,

    /// <summary>A record longer than the reader takes.</summary>
    TooLarge,

    /// <summary>A JSON line whose object or array never closes.</summary>
    UnclosedList,

    /// <summary>A JSON line that is not JSON.</summary>
    InvalidJson,
}
