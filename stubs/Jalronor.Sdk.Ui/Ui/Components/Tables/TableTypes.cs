// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Components.Tables;

/// <summary>A column of a data table.</summary>
public sealed record DataColumn
{
    public required string Label { get; init; }
    /// <summary>A CSS width; null shares what is left.</summary>
    public string? Width { get; init; }
}

/// <summary>The rows of a data table, each with its key.</summary>
public sealed class TableRows<T>
{
    TableRows(IReadOnlyList<T> items, Func<T, string> keyOf)
    {
        Items = items;
        KeyOf = keyOf;
    }

    public IReadOnlyList<T> Items { get; }
    public Func<T, string> KeyOf { get; }
    public int Count => Items.Count;

    public static TableRows<T> Of(IEnumerable<T> items, Func<T, string> keyOf) => new([.. items], keyOf);
}

/// <summary>One page of a paged table: its number (from 1) and size.</summary>
public sealed record TablePage
{
    public required int Number { get; init; }
    public required int Size { get; init; }
}
