using System.Collections.Immutable;

namespace SylaZa.Contracts.Runs;

// Why one iteration-data file refuses to produce values.
public enum IterationDataRefusalReason
{
    NotFound = 0,
    Denied = 1,
    Unavailable = 2,
    /// <summary>
    /// RunLimits holds the matching bounds: 52,428,800 bytes and 10,000 rows.
    /// </summary>
    TooLarge = 3,
    TooManyRows = 4,
    Empty = 5,
    InvalidRecord = 6,
    NotAnObject = 7,
    InvalidColumn = 8,
}
