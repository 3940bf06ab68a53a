using System.Globalization;
using System.Text;

namespace SylaZa.Domain.Requests;

/// <summary>
/// One key/value query pair. Disabled pairs are kept as drafts but ignored on
/// the wire.
/// </summary>
public sealed record KeyValueEntry
{
    public required string Name { get; init; }
    public required string Value { get; init; }
    public required bool Enabled { get; init; }
    public string Description { get; init; } = string.Empty;

    /// <summary>True when the pair is sent on the wire.</summary>
    public bool Counts => Enabled && Name.Length > 0;
}

/// <summary>
/// The bidirectional query-string ⇄ table contract: both directions go through
/// here so the two surfaces can never disagree about shape. Empty values are
/// written bare (<c>x</c>, not <c>x=</c>). Unreserved characters plus a small
/// RAW set stay literal; every other byte goes out as %XX.
/// </summary>
public static class QueryString
{
    /// <summary>Kept literal inside a value or key. '&amp;', '#', '=' and '+'
    /// are always escaped.</summary>
    private const string Raw = "-._~!$'()*,;:@/?";

    /// <summary>The URL's pairs in order, percent-decoded. Repeats are kept
    /// verbatim. Bare and valueless pairs both read as an empty value.</summary>
    public static IReadOnlyList<KeyValueEntry> Read(string url)
    {
        ArgumentNullException.ThrowIfNull(url);

        var (_, query, _) = Split(url);

        if (query is null)
        {
            return Array.Empty<KeyValueEntry>();
        }

        return
        [
            .. query
                .Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair =>
                {
                    // Only the first '=' splits the pair, so "a=b=c" reads as name "a" with value
                    // "b=c".
                    var equals = pair.IndexOf('=', StringComparison.Ordinal);

                    return new KeyValueEntry
                    {
                        Name = Decoded(equals < 0 ? pair : pair[..equals]),
                        Value =
                            equals < 0 ? string.Empty : Decoded(pair[(equals + 1)..]),
                        Enabled = true,
                    };
                }),
        ];
    }

    /// <summary>
    /// The URL with its query replaced by exactly the writable pairs, in list
    /// order; the fragment, authority, and path are untouched.
    /// </summary>
    public static string Write(string url, IEnumerable<KeyValueEntry> parameters)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(parameters);

        var (head, _, fragment) = Split(url);
        var encoded = (
                from parameter in parameters
                where parameter.Counts
                select parameter.Value.Length == 0
                    ? Encoded(parameter.Name)
                    : Encoded(parameter.Name) + "=" + Encoded(parameter.Value)
            )
            .ToList();

        // When no pair counts, no '?' is written, so an emptied table also strips the query mark.
        var query = encoded.Count == 0 ? string.Empty : "?" + string.Join('&', encoded);

        return head + query + fragment;
    }

    /// <summary>
    /// The normalized list for the Text → table direction, given the list
    /// currently held: the URL's pairs in URL order, followed by the current
    /// list's disabled drafts in their relative order. Descriptions carry over
    /// by name: annotations that fell off the URL survive in the table.
    /// </summary>
    public static IReadOnlyList<KeyValueEntry> ParametersAfterTyping(
        string url,
        IEnumerable<KeyValueEntry> current)
    {
        ArgumentNullException.ThrowIfNull(current);

        var before = current.ToList();
        // The first description seen for a name wins.
        var descriptions = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var entry in before)
        {
            descriptions.TryAdd(entry.Name, entry.Description);
        }

        return
        [
            .. from pair in Read(url)
            select pair with
                {
                    Description = descriptions.GetValueOrDefault(pair.Name, string.Empty),
                },
            .. from parameter in before
            where !parameter.Enabled
            select parameter,
        ];
    }

    /// <summary>The URL split into the part before the query (path +
    /// authority), the query text without its '?' (null when the URL has
    /// none), and the fragment part with its '#' (empty when absent). A '?'
    /// inside the fragment stays there.</summary>
    internal static (string Head, string? Query, string Fragment) Split(string url)
    {
        // The fragment is cut off first so that a '?' after '#' stays in the fragment and is not
        // taken as the query.
        var hash = url.IndexOf('#', StringComparison.Ordinal);
        var fragment = hash < 0 ? string.Empty : url[hash..];
        var front = hash < 0 ? url : url[..hash];

        var question = front.IndexOf('?', StringComparison.Ordinal);

        return question < 0
            ? (front, null, fragment)
            : (front[..question], front[(question + 1)..], fragment);
    }

    private static string Decoded(string text)
    {
        // A '+' is read as a space before unescaping, so a literal plus survives only as %2B.
        // Encoded never emits '+' raw, which keeps Write then Read a round trip.
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    internal static string Encoded(string text)
    {
        var builder = new StringBuilder(text.Length);
        Span<byte> utf8 = stackalloc byte[4];

        foreach (var rune in text.EnumerateRunes())
        {
            // The char casts are sound only because IsAscii has already held.
            if (
                rune.IsAscii
                && (char.IsAsciiLetterOrDigit((char)rune.Value)
                    || Raw.Contains((char)rune.Value, StringComparison.Ordinal))
            )
            {
                builder.Append((char)rune.Value);
                continue;
            }

            // EncodeToUtf8 writes one to four bytes, so the 4-byte buffer fits any rune. For
            // example, 'é' goes out as %C3%A9.
            foreach (var octet in utf8[..rune.EncodeToUtf8(utf8)])
            {
                builder.Append('%').Append(octet.ToString("X2", CultureInfo.InvariantCulture));
            }
        }

        return builder.ToString();
    }
}
