// Stand-in for the maker's SDK (Jalronor.Sdk.Domain.Identifiers), which is not to be had: written from its callers.
using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>Lets each identifier type read its canonical text by its own name, as in <c>FolderId.TryParse(text, out FolderId id)</c>.</summary>
public static class IdentifierParsing
{
    extension<T>(T)
        where T : struct, IIdentifier<T>
    {
        /// <summary>Reads canonical text, as <see cref="Identifier.TryParse{T}(string?, out T)"/>.</summary>
        public static bool TryParse([NotNullWhen(true)] string? s, out T identifier) =>
            Identifier.TryParse(s, out identifier);
    }
}
