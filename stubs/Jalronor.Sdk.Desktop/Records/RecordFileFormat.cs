// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Records), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Records;

/// <summary>How the records of a file are written.</summary>
public enum RecordFileFormat
{
    /// <summary>Comma-separated values, the first row naming the columns.</summary>
    Csv,

    /// <summary>One JSON value per line.</summary>
    JsonLines,
}
