using SylaZa.Contracts.Extraction;
using SylaZa.Domain.Extraction;

namespace SylaZa.Application.Extraction;

/// <summary>The few questions the editor asks about a rule: whether its origin has a path to read, and whether a name is a variable at all.
/// Delegations, so the rule itself stays <see cref="ResponseExtraction"/>'s and one rule can't be written twice across the layers.</summary>
public static class ExtractionRules {
	/// <summary>Whether the origin has a path to read.</summary>
	public static bool HasSelector(ExtractionOrigin origin) => ResponseExtraction.HasSelector(ExtractionTranslation.ToDomain(origin));

	/// <summary>Whether the name is a valid variable name to write the value under.</summary>
	public static bool IsValidVariable(string name) => ResponseExtraction.IsValidVariable(name);
}
