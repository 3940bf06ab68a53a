using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
///     Turns path-parameter values seen by the UI into the domain's, and back.
/// </summary>
internal static class PathValueTranslation
{
	/// <summary>
	///     Turns parameter values seen by the UI into domain values, for the
	///     exchange.
	/// </summary>
	/// <param name="values">The values from the UI.</param>
	/// <returns>The domain values.</returns>
	public static IReadOnlyList<PathValue> ToDomain(
		IEnumerable<PathParameterValue> values)
	{
		var list = new List<PathValue>();
		// Every value is carried over as it is, with nothing filtered or renamed; an empty input
		// gives an empty list.
		list.AddRange(values.Select(value => new PathValue
		{
			Name = value.Name,
			Value = value.Value
		}));
		// The values are read once, into a list of their own, and handed out read-only.
		return list.AsReadOnly();
	}

	/// <summary>
	///     Turns domain parameter values into ones the UI handles.
	/// </summary>
	/// <param name="values">The values from the domain.</param>
	/// <returns>The UI's values.</returns>
	public static IReadOnlyList<PathParameterValue> ToContract(
		IEnumerable<PathValue> values)
	{
		var list = new List<PathParameterValue>();
		list.AddRange(values.Select(value => new PathParameterValue
		{
			Name = value.Name,
			Value = value.Value
		}));
		// The list is returned read-only, so callers cannot add to it or remove from it.
		return list.AsReadOnly();
	}
}
