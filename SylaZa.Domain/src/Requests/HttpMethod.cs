using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Requests;

/// <summary>The verb a request sends.</summary>
/// <remarks>
/// Open rather than an enum of the known verbs. A name is accepted as given — upper-cased, so
/// comparing verbs needs no care about how it was cased — provided it is an RFC 9110
/// <see href="https://www.rfc-editor.org/rfc/rfc9110.html#name-method">method token</see>; the seven
/// the picker offers are <see cref="Known"/>.
/// </remarks>
public sealed record HttpMethod
{
    public const int MaximumLength = 24;

    public static HttpMethod Get { get; } = new("GET", isKnown: true);
    public static HttpMethod Post { get; } = new("POST", isKnown: true);
    public static HttpMethod Put { get; } = new("PUT", isKnown: true);
    public static HttpMethod Patch { get; } = new("PATCH", isKnown: true);
    public static HttpMethod Delete { get; } = new("DELETE", isKnown: true);
    public static HttpMethod Head { get; } = new("HEAD", isKnown: true);
    public static HttpMethod Options { get; } = new("OPTIONS", isKnown: true);

    /// <summary>The verbs the request row offers, in a fixed order.</summary>
    public static IReadOnlyList<HttpMethod> Known { get; } = [Get, Post, Put, Patch, Delete, Head, Options];

    public string Name { get; }

    public bool IsKnown { get; }

    private HttpMethod(string name, bool isKnown)
    {
        Name = name;
        IsKnown = isKnown;
    }

    public static bool TryParse(string? text, [NotNullWhen(true)] out HttpMethod? method, [NotNullWhen(false)] out Error? error)
    {
        // Length is checked before the token scan, so text over 24 characters is rejected without
        // scanning; null and empty both fail.
        if (text is not null && text.Length <= MaximumLength && IsToken(text))
        {
            // Tokens are ASCII only, so upper-casing with the invariant culture keeps the length
            // and gives the same name under any culture.
            var name = text.ToUpperInvariant();

            // A known verb returns its shared instance, so "get" yields Get itself with IsKnown
            // true; any other token gets a new instance marked unknown.
            method = Known.FirstOrDefault(known => known.Name == name) ?? new HttpMethod(name, isKnown: false);
            error = null;
            return true;
        }

        method = null;
        error = RequestErrors.InvalidMethod();
        return false;
    }

    /// <summary>Whether <paramref name="text"/> is an RFC 9110 method token.</summary>
    public static bool IsToken(string? text) => text is { Length: > 0 } && text.All(IsTokenCharacter);

    public override string ToString() => Name;

    /// <summary>Letters and digits, and <c>!#$%&amp;'*+-.^_`|~</c> — the
    /// <see href="https://www.rfc-editor.org/rfc/rfc9110.html#section-5.6.2">tchar</see>s.</summary>
    private static bool IsTokenCharacter(char character) =>
        char.IsAsciiLetterOrDigit(character) || "!#$%&'*+-.^_`|~".Contains(character, StringComparison.Ordinal);
}
