using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// One export's secrets: a marker written in place of each, with the table that restores them.
/// </summary>
public sealed class SecretMask
{
    /// <summary>What every hidden value is written as.</summary>
    public const string Hidden = "****";

    // Unlike any text someone would write.
    private readonly string _beginning = $"apiqsecret{Guid.NewGuid():N}n";

    // Written for numbers, which anything may have parsed as one.
    private readonly string _digits = Random.Shared.NextInt64(100_000_000_000_000_000, 1_000_000_000_000_000_000).ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The marker each secret was given, across every value masked.</summary>
    private readonly Dictionary<string, string> _marksOf = new(StringComparer.Ordinal);

    // Marker, secret and its escaped form, in the order they were marked.
    private readonly List<(string Mark, string Value, string Encoded)> _secrets = [];

    /// <summary>
    /// The marker written in this secret's place. One secret is one mark, however often it
    /// is marked.
    /// </summary>
    public string Mark(string secret)
    {
        ArgumentNullException.ThrowIfNull(secret);
        // The escaped form is kept for markers that are later found in a query.
        return MarkOf(secret, QueryString.Encoded(secret));
    }

    /// <summary>
    /// Like <see cref="Mark"/>, for values that will be parsed as numbers if they look like one;
    /// the marker is made of digits only.
    /// </summary>
    public string MarkAsNumber(string secret)
    {
        ArgumentNullException.ThrowIfNull(secret);
        return MarkOf(secret, QueryString.Encoded(secret), asNumber: true);
    }

    /// <summary>
    /// Like <see cref="Mark"/>, for values going inside an address, where they are reached
    /// already escaped and only the escaped string finds them.
    /// </summary>
    public string MarkInQuery(string secret, string encoded)
    {
        ArgumentNullException.ThrowIfNull(secret);
        ArgumentNullException.ThrowIfNull(encoded);
        return MarkOf(secret, encoded);
    }

    /// <summary>The text with every marker restored to its secret.</summary>
    public string Reveal(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Secrets are replaced in marking order, one pass per secret.
        return _secrets.Aggregate(text, (revealed, secret) => revealed.Replace(secret.Mark, secret.Value, StringComparison.Ordinal));
    }

    /// <summary>The text with every marker written as <see cref="Hidden"/>.</summary>
    public string Hide(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return _secrets.Aggregate(text, (hidden, secret) => hidden.Replace(secret.Mark, Hidden, StringComparison.Ordinal));
    }

    /// <summary>
    /// The address with its markers gone, for the request that is sent. Markers in the query
    /// get the escaped secret, the others the secret itself.
    /// </summary>
    public string RevealAddress(string address)
    {
        ArgumentNullException.ThrowIfNull(address);
        // An address with no marker is returned untouched, without being parsed again.
        if (!IsIn(address))
        {
            return address;
        }

        var (before, query, after) = QueryString.Split(address);
        // Query markers come back escaped and the rest of the address comes back raw.
        var withValues = query is null
            ? string.Empty
            : "?" + _secrets.Aggregate(query, (revealed, secret) => revealed.Replace(secret.Mark, secret.Encoded, StringComparison.Ordinal));
        var restored = Reveal(before) + withValues + Reveal(after);
        // An address that parses is written in its parsed form; one that does not parse is
        // returned as restored.
        return RequestAddress.TryParse(restored, out var parsed, out _)
            ? parsed.ToString()

            // Already escaped, to send as typed.
            : restored;
    }

    /// <summary>True if a marker of this mask is in it.</summary>
    public bool IsIn(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return _secrets.Any(secret => text.Contains(secret.Mark, StringComparison.Ordinal));
    }

    private string MarkOf(string secret, string inQuery, bool asNumber = false)
    {
        // An empty secret gets no mark and no entry, so Reveal and Hide never replace an empty
        // string, which Replace rejects.
        if (secret.Length == 0)
        {
            return string.Empty;
        }

        // Same text may need to be marked two ways: literally when shown, escaped when sent inside an address
        var wanted = (asNumber ? "#" : string.Empty) + secret + "\n" + inQuery;
        if (!_marksOf.TryGetValue(wanted, out var mark))
        {
            var whichOne = _secrets.Count.ToString(asNumber ? "D4" : "D", System.Globalization.CultureInfo.InvariantCulture);
            // The z ends every text marker so that mark 1 is never the start of mark 10. Number
            // marks are the 18-digit run plus a four-digit count, for example 0003, giving 22
            // digits while the count stays under 10000.
            mark = asNumber ? _digits + whichOne : _beginning + whichOne + "z";
            _marksOf[wanted] = mark;
            _secrets.Add((mark, secret, inQuery));
        }

        return mark;
    }
}
