namespace SylaZa.Domain.Runs;

using SylaZa.Domain.Environments;

/// <summary>
/// A parsed table of data for a run of a collection, built from a CSV or a JSON
/// file.
/// </summary>
/// <remarks>
/// Every row keeps its columns in the order the file wrote them.
/// </remarks>
public sealed class IterationData
{
    /// <summary>The heaviest a table may be to become an iteration file, in Bytes.</summary>
    public const long MaximumBytes = 50L * 1024 * 1024;

    /// <summary>How many lines a table may hold, a file's header included.</summary>
    /// <remarks>
    /// A run keeps a row in the report it returns, so the line count
    /// bounds that report.
    /// </remarks>
    public const int MaximumRows = 10000;

    /// <summary>A table's rows, in the order the file gave them.</summary>
    public IReadOnlyList<IterationRow> Rows { get; }

    /// <summary>Builds the table a fetcher hands back, reading the file's parse.</summary>
    /// <param name="rows">The table the parse came out of.</param>
    public IterationData(IEnumerable<IterationRow> rows)
    {
        // A null source throws, while an empty one builds a table of no rows.
        ArgumentNullException.ThrowIfNull(rows);
        // The rows are copied into a list of the table's own, so a later change to the source's
        // collection never reaches Rows.
        var all = new List<IterationRow>();
        all.AddRange(rows);
        // Handing out a read-only view keeps callers from adding or removing rows after the table
        // is built.
        Rows = all.AsReadOnly();
    }

    /// <summary>How many rows the table holds.</summary>
    public int Count => Rows.Count;

    /// <summary>Whether <paramref name="column"/> is a name a table's column can carry.</summary>
    /// <remarks>
    /// A column's name becomes the name of the variable a run seeds from it, so
    /// it must be a name of the same shape a variable is named in.
    /// </remarks>
    public static bool IsColumnName(string column) => Variable.IsValidName(column);
}
