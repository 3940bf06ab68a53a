using System.Text.RegularExpressions;
using System.Text.Encodings.Web;

using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;

using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The value of the <c>{{</c>-<c>}}</c> placeholders of a text over one set of
/// variables, the first variable of a name winning. A dynamic variable's value is
/// generated; a name that neither a variable nor the dynamic variables resolve is
/// left textually unchanged and recorded in <see cref="Unresolved"/>.
/// </summary>
public sealed partial class VariableSubstitution
{
    /// <summary>The values of the placeholders, by name (the first of a name in the set).</summary>
    private readonly IReadOnlyDictionary<string, string> _values;

    /// <summary>The source of the dynamic variables' date and date-time values.</summary>
    private readonly TimeProvider _clock;

    /// <summary>The source of the dynamic variables' random values.</summary>
    private readonly Random _random;

    /// <summary>
    /// This accumulates across every Replace and ReplaceInAddress call on the instance, so Refusal
    /// covers all texts replaced so far, not just the last one.
    /// </summary>
    private readonly List<string> _unresolved = [];
    /// <summary>
    /// This may stay null. It is handed to dynamic-variable generation as it is.
    /// </summary>
    private readonly Func<string, string>? _fakeData;

    private VariableSubstitution(IReadOnlyDictionary<string, string> values, TimeProvider clock, Random random, Func<string, string>? fakeData)
    {
        _values = values;
        _clock = clock;
        _random = random;
        _fakeData = fakeData;
    }

    /// <summary>The placeholders no variable of the set resolves, in first-use order, distinct --- empty when none is.</summary>
    public IReadOnlyList<string> Unresolved => _unresolved;

    /// <summary>
    /// The error naming the <see cref="Unresolved"/> placeholders; null when every
    /// placeholder is resolved.
    /// </summary>
    public Error? Refusal => _unresolved.Count == 0 ? null : SendingErrors.UnresolvedVariable(_unresolved);

    /// <summary>
    /// Sets a substitution running over the given <paramref name="variables"/> (the
    /// first of a name winning) with the date and date-time values read from
    /// <paramref name="clock"/> and the random ones from <paramref name="random"/>;
    /// <paramref name="fakeData"/> yields the dynamic variables' fake data, or stays null.
    /// </summary>
    public static VariableSubstitution Over(IEnumerable<Variable> variables, TimeProvider clock, Random random, Func<string, string>? fakeData = null)
    {
        ArgumentNullException.ThrowIfNull(variables);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(random);
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var variable in variables)
        {
            // TryAdd keeps the first variable of a name: with a=1 then a=2, {{a}} becomes 1. Names
            // compare ordinally, so "Host" and "host" are distinct.
            values.TryAdd(variable.Name, variable.Value);
        }
        return new(values, clock, random, fakeData);
    }

    /// <summary>
    /// The names of the <c>{{</c>-<c>}}</c> placeholders of the <paramref name="text"/>,
    /// once each, in the order of their first occurrence.
    /// </summary>
    public static IReadOnlyList<string> NamesIn(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Group 1 holds the name without the braces or the spaces around it, so {{ a }} and {{a}}
        // both give "a".
        return [.. APlaceholder().Matches(text).Select(static match => match.Groups[1].Value)
            .Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// The names of the placeholders of an address, once each, in order of first
    /// occurrence: those of the part before the query string and of the fragment as
    /// plain placeholders, those of the query string also in their percent-encoded form.
    /// </summary>
    public static IReadOnlyList<string> NamesInAddress(string url)
    {
        ArgumentNullException.ThrowIfNull(url);
        var (printed, search, fragment) = QueryString.Split(url);
        List<string> names = [];
        names.AddRange(NamesIn(printed));
        // Query-string names are decoded as they are during replacement, so %7B%7B%24guid%7D%7D is
        // listed as $guid, the name ValueOf looks up.
        names.AddRange(search is null ? [] : APlaceholderInAQuery().Matches(search).Select(NameInAQuery));
        names.AddRange(NamesIn(fragment));
        // A name that appears in several parts is listed once, at its first position.
        return [.. names.Distinct(StringComparer.Ordinal)];
    }

    /// <summary>
    /// The placeholders of the <paramref name="text"/>, in order: the span of the whole
    /// <c>{{name}}</c> or <c>{{fn(..)}}</c> as it stands, and the variable's name.
    /// </summary>
    public static IReadOnlyList<VariablePlaceholder> PlaceholdersIn(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Start and Length span the whole match, with the braces and inner spaces included, not
        // just the name.
        return [.. APlaceholder().Matches(text).Select(static match => new VariablePlaceholder
        {
            Start = match.Index,
            Length = match.Length,
            Name = match.Groups[1].Value
        })];
    }

    /// <summary>
    /// The <paramref name="text"/> with each of its placeholders --- <c>{{name}}</c> or
    /// <c>{{fn(..)}}</c> --- replaced by <paramref name="stand"/>.
    /// </summary>
    internal static string Placeholders(string text, string stand) => APlaceholder().Replace(text, stand);

    /// <summary>
    /// The spans the placeholders cover in the <paramref name="text"/>, in order ---
    /// the whole <c>{{name}}</c> or <c>{{fn(..)}}</c>.
    /// </summary>
    internal static IEnumerable<(int Start, int Length)> PlaceholderSpans(string text) =>
        APlaceholder().Matches(text).Select(static match => (match.Index, match.Length));

    /// <summary>
    /// The address with its placeholders replaced by their values: in the query string
    /// the placeholders are also recognised percent-encoded and their values are
    /// encoded, so one carrying a separator stays one parameter; the rest of the
    /// address --- its path and fragment --- takes the values unencoded.
    /// </summary>
    public string ReplaceInAddress(string url)
    {
        ArgumentNullException.ThrowIfNull(url);
        var (printed, search, fragment) = QueryString.Split(url);
        var printedValue = Replace(printed);
        // A null search means there is no query string, so no "?" is written. Otherwise the "?" is
        // put back in front of the replaced query.
        var searchValue = search is null ? string.Empty : "?" + APlaceholderInAQuery().Replace(search, match => ValueOf(match, true));
        return printedValue + searchValue + Replace(fragment);
    }

    /// <summary>
    /// Replaces the <paramref name="text"/>'s placeholders --- plain or carrying a
    /// function invocation --- by their values: an ordinary variable's value as it
    /// stands in the set, a dynamic variable's value generated on the spot. One that
    /// no variable resolves stands as it is.
    /// </summary>
    public string Replace(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return APlaceholder().Replace(text, match => ValueOf(match, false));
    }

    /// <summary>
    /// The value a placeholder stands for: a dynamic variable's generated, an ordinary
    /// one's from the set, encoded where <paramref name="encoded"/> says the placeholder
    /// stands in a query string. A name neither resolves is recorded as unresolved and
    /// the placeholder stands as it is.
    /// </summary>
    private string ValueOf(System.Text.RegularExpressions.Match match, bool encoded)
    {
        var name = encoded ? NameInAQuery(match) : match.Groups[1].Value;
        // A dynamic name is only generated, never looked up, so a variable in the set with that
        // name is not consulted.
        if ((DynamicVariables.IsDynamic(name)
            ? DynamicVariables.TryGenerate(name, _clock, _random, _fakeData, out var generated)
            : _values.TryGetValue(name, out generated)))
        {
            // Encoding keeps a separator such as "&" inside its parameter: the value a&b is
            // written encoded rather than starting a second parameter.
            return encoded ? QueryString.Encoded(generated!) : generated!;
        }
        // The list doubles as a set, which keeps the names distinct and in first-use order.
        if (!_unresolved.Contains(name, StringComparer.Ordinal))
        {
            _unresolved.Add(name);
        }
        // The original text is kept, encoded braces included, so the output still shows the
        // placeholder.
        return match.Value;
    }

    private static string NameInAQuery(System.Text.RegularExpressions.Match match)
    {
        var value = match.Groups[1].Value;
        // Only $ names and encoded names can hold escapes; a plain name's characters never need
        // decoding. "+" becomes a space first because UnescapeDataString leaves it alone, so
        // %24fn(a+b) reads as $fn(a b).
        return value.StartsWith('%') || value.StartsWith('$')
            ? Uri.UnescapeDataString(value.Replace('+', ' '))
            : value;
    }

    /// <summary>Matches the <c>{{</c>-<c>}}</c> placeholders of a text: the name between the braces --- letters, digits, underscores, dots and hyphens, or a dynamic variable's <c>$</c> name with an optional argument list --- with spaces allowed around it.</summary>
    [GeneratedRegex(@"\{\{\s*(\$[\p{L}\p{Nd}_]+(?:\([^(){}]*\))?|[\p{L}\p{Nd}_.\-]+)\s*\}\}")]
    private static partial Regex APlaceholder();

    /// <summary>
    /// Matches the placeholders of a query string: as <see cref="APlaceholder"/>, and
    /// also with the braces, spaces, dollar sign and parentheses percent-encoded
    /// (<c>%7B%7B</c>/<c>%7D%7D</c>, <c>%20</c> or <c>+</c>, <c>%24</c>, <c>%28</c>/<c>%29</c>),
    /// case-insensitively.
    /// </summary>
    [GeneratedRegex(@"(?:\{\{|%7B%7B)(?:\s|%20|\+)*((?:\$|%24)[\p{L}\p{Nd}_]+(?:(?:\(|%28)(?:(?!%7B|%7D|%28|%29)[^(){}])*?(?:\)|%29))?|[\p{L}\p{Nd}_.\-]+)(?:\s|%20|\+)*(?:\}\}|%7D%7D)", RegexOptions.IgnoreCase)]
    private static partial Regex APlaceholderInAQuery();
}
