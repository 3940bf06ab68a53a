namespace SylaZa.Domain.Runs;

using System.Text.Json;

/// <summary>
/// One row of a table a file of data is parsed into: its columns, named, with
/// the values they hold, and the order the file gave them in.
/// </summary>
/// <remarks>
/// A row keeps a copy of every value it is given, so a caller holding an
/// element after the row is built keeps a value the row no longer shares.
/// </remarks>
public sealed class IterationRow
{
    readonly Dictionary<string, JsonElement> _values;

    /// <summary>Builds a row from the columns of a parse, kept in the order they appear.</summary>
    /// <param name="values">The row's columns and the value of each.</param>
    public IterationRow(IEnumerable<KeyValuePair<string, JsonElement>> values)
    {
        ArgumentNullException.ThrowIfNull(values);

        // Ordinal comparison keeps names that differ only in case as separate columns.
        _values = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        var names = new List<string>();

        // When a column name repeats, the later value wins, but the column keeps the position
        // where it first appeared.
        foreach (var (name, value) in values)
        {
            // Names is only added to the first time a name is seen, so it never holds a duplicate.
            if (!_values.ContainsKey(name))
                names.Add(name);

            // Cloning makes the value outlive the JsonDocument it came from, since the row may be
            // read after the parse is disposed.
            _values[name] = value.Clone();
        }

        // Names and _values always hold the same set of keys, so the lookups in Texts and Json
        // cannot miss.
        Names = names;
    }

    /// <summary>The row's columns, kept in the order the file gave them.</summary>
    public IReadOnlyList<string> Names { get; }

    /// <summary>The row's columns and the text each of their values is of.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> Texts => [.. Names
        .Select(name => KeyValuePair.Create(name, TextOf(_values[name])))];

    /// <summary>The row the way a request body reads it: a JSON object keyed by column, in the file's order.</summary>
    /// <remarks>
    /// A JSON row keeps its values in the types the file wrote them in; a CSV
    /// row's values are the strings the file counted, since CSV's cells carry
    /// no type of their own.
    /// </remarks>
    public string Json => JsonSerializer.Serialize(Names
        .ToDictionary(name => name, name => _values[name], StringComparer.Ordinal));

    /// <summary>The text one of the row's values is of, for a value with no text of its own, its JSON.</summary>
    public static string TextOf(JsonElement value) => value.ValueKind is JsonValueKind.String
        ? value.GetString()!
        : value.GetRawText();

    /// <summary>The text the row's column holds, or none when it has no such column.</summary>
    /// <param name="name">The column's name.</param>
    public string? TextOf(string name) => _values.TryGetValue(name, out var value) ? TextOf(value) : null;

    /// <summary>The row's column's value the way it reads as JSON, or none when it has no such column.</summary>
    /// <param name="name">The column's name.</param>
    public string? JsonOf(string name) => _values.TryGetValue(name, out var value) ? value.GetRawText() : null;
}
