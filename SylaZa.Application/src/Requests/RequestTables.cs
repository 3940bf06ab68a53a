using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Requests;

/// <summary>
/// Answers what the request-table cards show in one place, instead of the dialog keeping its
/// own notion of each table.
///
/// The query table is not a plain list. It derives from the address bar: typing a parameter
/// writes it into the address, and editing a filled row rewrites it there, and the two keep
/// agreeing because this asks the domain's <c>QueryString</c> the same questions the address
/// bar asks (<see cref="ParametersAfterTyping"/>, <see cref="AddressAfterEditing"/>), by
/// specializing the owning rule rather than restating it.
/// </summary>
public static class RequestTables
{
    /// <summary>
    /// The query table as the address reads after a keystroke, its path block keeping a key
    /// the table no longer holds as a disabled row.
    /// </summary>
    public static IReadOnlyList<RequestRow> ParametersAfterTyping(string url, IReadOnlyList<RequestRow> current)
    {
        // Null checks run before the domain call so a null table fails here rather than inside the
        // translation's Select.
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(current);
        // The rows go through the domain's QueryString, which the address bar also uses, so the
        // table and the bar split a keystroke the same way.
        return RowTranslation.ToContract(QueryString.ParametersAfterTyping(url, RowTranslation.ToDomain(current)));
    }

    /// <summary>
    /// The address that carries the query table, the path block preserved rather than folded
    /// into the table.
    /// </summary>
    public static string AddressAfterEditing(string url, IReadOnlyList<RequestRow> parameters)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(parameters);
        // The address is rebuilt from the whole table each time, so a row disabled or emptied here
        // changes what the address carries.
        return QueryString.Write(url, RowTranslation.ToDomain(parameters));
    }

    /// <summary>
    /// The path block's values as the address carries them, in its order, each key the address
    /// carries once, and a key with nothing cut out as an empty value rather than dropped.
    /// Cutting an address with no block reports none.
    /// </summary>
    public static IReadOnlyList<PathParameterValue> PathParametersOf(string url, IReadOnlyList<PathParameterValue> values)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(values);
        // The keys come from the address alone; the values only fill them and never add a key.
        IReadOnlyList<string> keys = PathParameters.Read(url);
        // With no block, every value passed in is dropped, even a typed one.
        if (keys.Count == 0)
        {
            return [];
        }
        // Names compare ordinally, so "Id" and "id" are separate keys.
        Dictionary<string, string> known = new(values.Count, StringComparer.Ordinal);
        foreach (PathParameterValue value in values)
        {
            // TryAdd keeps the first value for a repeated name and ignores later ones.
            known.TryAdd(value.Name, value.Value);
        }
        PathParameterValue[] all = new PathParameterValue[keys.Count];
        for (int index = 0; index < keys.Count; index++)
        {
            // A key with no value, or a null value, becomes "". For example, keys [id, slug] with
            // values [id=7] give [id=7, slug=""].
            all[index] = new PathParameterValue { Name = keys[index], Value = known.GetValueOrDefault(keys[index]) ?? string.Empty };
        }
        return all;
    }

    /// <summary>
    /// What the path block holds once its values are edited, every kept value in its order, one
    /// whose key was edited taking its edited string, then each edited key the kept values did
    /// not hold, appended in the edited block's own order.
    /// </summary>
    public static IReadOnlyList<PathParameterValue> PathValuesAfterEditing(IReadOnlyList<PathParameterValue> kept, IReadOnlyList<PathParameterValue> edited)
    {
        ArgumentNullException.ThrowIfNull(kept);
        ArgumentNullException.ThrowIfNull(edited);
        // Ordinal matching, so an edit to "Id" does not touch a kept "id".
        Dictionary<string, string> typed = new(StringComparer.Ordinal);
        foreach (PathParameterValue value in edited)
        {
            // For a repeated edited name, the first edited string wins.
            typed.TryAdd(value.Name, value.Value);
        }
        // The set starts with every kept name, so the Add on the append step refuses them.
        HashSet<string> known = kept.Select(value => value.Name).ToHashSet(StringComparer.Ordinal);
        List<PathParameterValue> all = [];
        // Every kept entry with an edited name takes the edit, including duplicate kept names.
        all.AddRange(kept.Select(value => typed.TryGetValue(value.Name, out string? edit) ? value with { Value = edit } : value));
        // Add returns false for a name already seen, so this appends only new names, each once.
        // For example, kept [a=1, b=2] and edited [b=5, c=3, c=4] give [a=1, b=5, c=3].
        all.AddRange(edited.Where(value => known.Add(value.Name)));
        return all;
    }

    /// <summary>
    /// Whether a header's name is one typed text can become, every character but a space
    /// printable ASCII, a space never leading.
    /// </summary>
    public static bool IsValidHeaderName(string name) => string.IsNullOrEmpty(name) || HeaderName.IsWritable(name);

    /// <summary>
    /// The first character a header's name refuses and its zero-based position, or no refusal
    /// where it would be accepted. Two refusals among the name's characters: one that is not
    /// printable ASCII, and a space leading it, the position then the space's own.
    /// </summary>
    public static HeaderNameRefusal? RefusalOfHeaderName(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        (string character, int position)? refused = HeaderName.FirstRefused(name);
        // A null from FirstRefused means the name is accepted.
        return refused is { } value ? new HeaderNameRefusal { Character = value.character, Position = value.position } : null;
    }

    /// <summary>
    /// Whether a header name is one the wire reports on its own rather than the author writing,
    /// so a table over the draft must not take it, and such a row is read but never sent.
    /// </summary>
    public static bool IsComputedHeader(string name) => HeaderName.IsComputed(name);

    /// <summary>The name-field suggestions in the one order the details table shows them.</summary>
    public static IReadOnlyList<string> KnownHeaderNames => KnownHeaders.Names;

    /// <summary>
    /// The suggestions the request's value field takes, the media types once the name is a
    /// known header that takes one, and none anywhere else, since a value there suggests
    /// nothing at all.
    /// </summary>
    public static IReadOnlyList<string> ValuesSuggestedFor(string name)
    {
        // Both branches return shared lists, so callers must not cast and mutate them.
        return KnownHeaders.TakesAMediaType(name) ? KnownMediaTypes.All : Array.Empty<string>();
    }

    /// <summary>
    /// Which of the inherited headers the headers in force replace, a scope header fills rather
    /// than replaces when this request leaves its name blank, and an enabled authorization
    /// scheme's headers replace like this table's when the auth carries them, so the sheet's
    /// line agrees with the table once the scheme takes effect.
    /// </summary>
    public static IReadOnlyList<bool> ReplacedAmong(IReadOnlyList<InheritedHeaderRow> inherited, IReadOnlyList<RequestRow> headers, AuthDraft? auth = null)
    {
        ArgumentNullException.ThrowIfNull(inherited);
        ArgumentNullException.ThrowIfNull(headers);
        // Without auth, null is passed and only this table's headers can replace inherited ones.
        return HeaderInheritance.Replaced(
            RowTranslation.ToDomain(inherited),
            RowTranslation.ToDomain(headers),
            auth is { } state ? RequestAuths.HeadersSentBy(state) : null);
    }

    /// <summary>The rows that count, an enabled row with a name.</summary>
    public static int Counted(IEnumerable<RequestRow> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        // A disabled row or a blank name is not counted. Named below counts disabled rows too.
        return rows.Count(row => row.Enabled && row.Name.Length > 0);
    }

    /// <summary>Every row with a name, the count the dialog's details tabs badge with.</summary>
    public static int Named(IEnumerable<RequestRow> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        return rows.Count(row => row.Name.Length > 0);
    }
}
