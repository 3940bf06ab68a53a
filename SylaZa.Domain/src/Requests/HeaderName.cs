using System.Diagnostics.CodeAnalysis;

using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The name of a header. Two rules apply: what typed text can become (<see cref="IsWritable"/>:
/// printable ASCII, a space never leading), and what is sent (<see cref="TryParse"/>: a token of
/// HTTP, so no space, colon or other separator).
/// </summary>
public sealed record HeaderName
{
    /// <summary>The headers the transport writes from the message itself, so a row naming one is read but never sent.</summary>
    private static readonly HashSet<string> Computed =
        new(StringComparer.OrdinalIgnoreCase) { "Content-Length", "Transfer-Encoding", "Host" };

    private HeaderName(string value) => Value = value;

    public string Value { get; }

    /// <summary>
    /// Recognizes a name that is a token of HTTP (RFC 9110: letters, digits and
    /// <c>!#$%&amp;'*+-.^_`|~</c>), as it is given: surrounding spaces are not trimmed.
    /// </summary>
    public static bool TryParse(
        string? text,
        [NotNullWhen(true)] out HeaderName? name,
        [NotNullWhen(false)] out Error? error)
    {
        if (!string.IsNullOrEmpty(text) && text.All(IsTokenCharacter))
        {
            name = new HeaderName(text);
            error = null;
            return true;
        }

        name = null;
        error = RequestErrors.InvalidHeaderName(text ?? string.Empty);
        return false;
    }

    /// <summary>Whether typed text can be a header's name: not empty, and refused nowhere by <see cref="FirstRefused"/>.</summary>
    public static bool IsWritable(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return name.Length > 0 && FirstRefused(name) is null;
    }

    /// <summary>
    /// The first character of <paramref name="name"/> it cannot hold and its zero-based position:
    /// one that is not printable ASCII, or a space at the start. Null when none is refused.
    /// </summary>
    public static (string Character, int Position)? FirstRefused(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        for (var position = 0; position < name.Length; position++)
        {
            var character = name[position];
            if (character is < ' ' or > '~' || (character == ' ' && position == 0))
            {
                // A character outside the BMP is told whole, not as half of its surrogate pair.
                var length = char.IsHighSurrogate(character) && position + 1 < name.Length && char.IsLowSurrogate(name[position + 1]) ? 2 : 1;
                return (name.Substring(position, length), position);
            }
        }

        return null;
    }

    /// <summary>Whether the transport computes the header itself (<c>Content-Length</c>, <c>Transfer-Encoding</c>, <c>Host</c>), case ignored.</summary>
    public static bool IsComputed(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return Computed.Contains(name);
    }

    public override string ToString() => Value;

    private static bool IsTokenCharacter(char character) =>
        char.IsAsciiLetterOrDigit(character) || "!#$%&'*+-.^_`|~".Contains(character);
}
