/*
 * Wraps a GUID as a typed collection identifier, handing its text form, parsing and try-parsing to
 * the shared Identifier helpers so every identifier formats alike.
 */
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Collections;

/// <summary>Identity of an RENROMEX collection document, wrapping a GUID.</summary>
public readonly record struct CollectionId(Guid Value) : IIdentifier<CollectionId>
{
    public override string ToString() => Identifier.ToCanonicalString(this);

    /// <summary>
    /// Parsing goes through the same Identifier helper family that produces the canonical string.
    /// </summary>
    public static CollectionId Parse(string s, IFormatProvider? provider) =>
        Identifier.Parse<CollectionId>(s);

    public static bool TryParse(string s, IFormatProvider? provider, out CollectionId result) =>
        Identifier.TryParse(s, out result);
}
