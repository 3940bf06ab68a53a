/*
 * Builds an editable request draft from a saved request. It first translates the request to the
 * saved-request contract, then copies that contract's fields into a new draft.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Sending;

/// <summary>Turns a saved request into an editable draft.</summary>
internal static class SavedDrafts
{
	public static RequestDraft Of(ApiRequest saved)
	{
		// The empty string and the auth's own SecretKept flag go straight into the translation,
		// and only the fields below reach the draft.
		SavedRequest contract = SavedRequestTranslation.ToContract(saved, string.Empty, saved.Auth.SecretKept);
		return new RequestDraft
		{
			Method = contract.Method,
			Url = contract.Url,
			Parameters = contract.Parameters,
			Headers = contract.Headers,
			Body = contract.Body,
			Auth = contract.Auth,
			Assertions = contract.Assertions,
			Extractions = contract.Extractions,
			PathValues = contract.PathValues,
			BodySchema = contract.BodySchema,
			PreRequestScript = contract.PreRequestScript,
			TestScript = contract.TestScript,
		};
	}
}
