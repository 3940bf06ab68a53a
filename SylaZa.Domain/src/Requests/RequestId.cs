/*
 * Wraps a Guid as the typed identifier of a request and hands formatting and parsing to the shared
 * Identifier helper.
 */
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Requests;

public readonly record struct RequestId(Guid Value) : IIdentifier<RequestId>
{
    public override string ToString()
    {
        return Identifier.ToCanonicalString(this);
    }

    /// <summary>
    /// The format provider is ignored.
    /// </summary>
    public static RequestId Parse(string s, IFormatProvider? provider)
    {
        return Identifier.Parse<RequestId>(s);
    }

    public static bool TryParse(string? s, IFormatProvider? provider, out RequestId result)
    {
        return Identifier.TryParse(s, out result);
    }
}
