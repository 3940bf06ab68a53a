using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jalronor.Sdk.Domain;
using SylaZa.Contracts.Requests;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Application.Requests;

/// <summary>
/// Translation of request methods between domain and contract representations.
/// </summary>
internal static class MethodTranslation
{
	/// <summary>
	/// Translates a domain method to a contract representation.
	/// </summary>
	/// <param name="method">The domain method, null isn't valid.</param>
	/// <returns>The contract representation.</returns>
	public static RequestMethod ToContract(HttpMethod method)
	{
		ArgumentNullException.ThrowIfNull(method);
		// A known method instance is reused when its name matches exactly, so comparison is
		// case-sensitive; any other name gets a new contract object carrying that name.
		return RequestMethod.Known.FirstOrDefault(known => known.Name == method.Name) ?? new RequestMethod { Name = method.Name };
	}

	/// <summary>
	/// Tries to translate a contract to a domain method.
	/// </summary>
	/// <param name="method">The contract representation, null isn't valid.</param>
	/// <param name="translated">When the function returns true, the domain method corresponding to the contract.</param>
	/// <param name="error">When the function returns false, a description of the failure.</param>
	/// <returns>True if the contract was translated, false if the name isn't valid.</returns>
	public static bool TryToDomain(RequestMethod method, [NotNullWhen(true)] out HttpMethod? translated, [NotNullWhen(false)] out Error? error)
	{
		ArgumentNullException.ThrowIfNull(method);

		// Validation of the name is left entirely to HttpMethod.TryParse, which also supplies the
		// error on failure.
		return HttpMethod.TryParse(method.Name, out translated, out error);
	}
}
