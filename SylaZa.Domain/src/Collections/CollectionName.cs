using Jalronor.Sdk.Domain;

using System.Diagnostics.CodeAnalysis;

namespace SylaZa.Domain.Collections;

/// <summary>
/// The name of an Renromex; the name is unrestricted, provided that it is present and at most
/// <see cref="MaximumLength"/> characters long.
/// </summary>
public sealed record CollectionName
{
    /// <summary>
    /// The maximum number of characters of the name of an Renromex.
    /// </summary>
    public const int MaximumLength = 60;

    /// <summary>
    /// Tries to recognize the <paramref name="text"/> of the name of an Renromex.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when <paramref name="name"/> holds the recognized name of the Renromex, and
    /// <see langword="false"/> whenever <paramref name="text"/> is absent, empty or too long; <paramref name="error"/>
    /// holds the reason in those cases, and is otherwise <see langword="null"/>.
    /// </returns>
    public static bool TryParse(
        string? text,
        [NotNullWhen(true)] out CollectionName? name,
        [NotNullWhen(false)] out Error? error)
    {
        // Trimming comes before the length check. A null or whitespace-only text therefore reports
        // NameRequired, and "  abc  " counts as 3 characters and is kept as "abc".
        var value = text?.Trim() ?? string.Empty;

        // Length counts UTF-16 code units, so characters outside the Basic Multilingual Plane
        // count twice. Exactly 60 passes and 61 fails.
        error = value.Length switch
        {
            0 => CollectionErrors.NameRequired(),
            > MaximumLength => CollectionErrors.NameTooLong(),
            _ => null
        };

        name = error is null ? new CollectionName(value) : null;

        return name is not null;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// The one or two letters that stand for the name: the first letters of its first two words,
    /// or the first two of a name of one word, in upper case. "Pet store" gives "PS" and "Billing"
    /// gives "BI".
    /// </summary>
    public string Initials
    {
        get
        {
            var words = Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            var letters = words.Length > 1
                ? First(words[0]) + First(words[1])
                : First(Value) + First(Value[First(Value).Length..].TrimStart());
            return letters.ToUpperInvariant();

            static string First(string text) =>
                text.Length == 0 ? string.Empty : System.Globalization.StringInfo.GetNextTextElement(text);
        }
    }

    /// <summary>
    /// This is private, so TryParse is the only way in. Value is therefore always trimmed and 1 to
    /// 60 characters long.
    /// </summary>
    private CollectionName(string value) => Value = value;

    /// <inheritdoc />
    /// <exception cref="ArgumentNullException">
    /// <paramref name="other"/> is <see langword="null"/>.
    /// </exception>
    public bool IsTheSameAs(CollectionName other)
    {
        ArgumentNullException.ThrowIfNull(other);

        // Unlike the record's generated equality, this comparison ignores case, so "Api" and "API"
        // count as the same name.
        return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public override string ToString() => Value;
}
