// Stand-in for the maker's SDK (Jalronor.Sdk.Domain.Identifiers), which is not to be had: written from its callers.
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// Makes, writes and reads typed identifiers. The canonical text of one is its GUID in the 36-character
/// lower-case form with hyphens ("D"), and only that form (in either case) is read back.
/// </summary>
public static class Identifier
{
    /// <summary>A fresh identifier of a new GUID.</summary>
    public static T New<T>()
        where T : struct, IIdentifier<T> =>
        Of<T>(Guid.NewGuid());

    /// <summary>The canonical text of <paramref name="identifier"/>.</summary>
    public static string ToCanonicalString<T>(this T identifier)
        where T : struct, IIdentifier<T> =>
        identifier.Value.ToString("D");

    /// <summary>Reads canonical text; anything else throws <see cref="FormatException"/>.</summary>
    public static T Parse<T>(string s)
        where T : struct, IIdentifier<T>
    {
        ArgumentNullException.ThrowIfNull(s);
        return TryParse(s, out T identifier)
            ? identifier
            : throw new FormatException($"'{s}' is not the canonical text of an identifier.");
    }

    /// <summary>Reads canonical text, or gives false for null and anything else.</summary>
    public static bool TryParse<T>([NotNullWhen(true)] string? s, out T identifier)
        where T : struct, IIdentifier<T>
    {
        if (s is not null && Guid.TryParseExact(s, "D", out Guid value))
        {
            identifier = Of<T>(value);
            return true;
        }

        identifier = default;
        return false;
    }

    private static T Of<T>(Guid value)
        where T : struct, IIdentifier<T> =>
        Factory<T>.Create(value);

    /// <summary>The identifier types are records over one GUID: each is built through its constructor taking it.</summary>
    private static class Factory<T>
    {
        public static readonly Func<Guid, T> Create = Build();

        private static Func<Guid, T> Build()
        {
            ConstructorInfo constructor = typeof(T).GetConstructor([typeof(Guid)])
                ?? throw new InvalidOperationException($"{typeof(T)} has no constructor taking its GUID.");
            return value => (T)constructor.Invoke([value]);
        }
    }
}
