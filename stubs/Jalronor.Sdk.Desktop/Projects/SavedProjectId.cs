// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The identity of a saved project, written in the canonical form of <see cref="Identifier"/>.</summary>
public readonly record struct SavedProjectId(Guid Value) : IIdentifier<SavedProjectId>
{
    public override string ToString() => Identifier.ToCanonicalString(this);

    public static SavedProjectId Parse(string s, IFormatProvider? provider) => Identifier.Parse<SavedProjectId>(s);

    public static bool TryParse(string? s, IFormatProvider? provider, out SavedProjectId result) =>
        Identifier.TryParse(s, out result);
}
