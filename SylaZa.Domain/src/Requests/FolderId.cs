/*
 * A folder's identity as a wrapped Guid, whose text form and parsing are both left to the shared
 * Identifier helpers.
 */
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Requests;

public readonly record struct FolderId(Guid Value) : IIdentifier<FolderId>
{
    public override string ToString()
    {
        return Identifier.ToCanonicalString(this);
    }

    /// <summary>
    /// The format provider is not used here or in TryParse; the text alone decides.
    /// </summary>
    public static FolderId Parse(string s, IFormatProvider? provider)
    {
        return Identifier.Parse<FolderId>(s);
    }

    public static bool TryParse(string? s, IFormatProvider? provider, out FolderId result)
    {
        return Identifier.TryParse(s, out result);
    }
}
