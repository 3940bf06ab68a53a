using SylaZa.Application.Assertions;
using SylaZa.Application.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// Translates a saved tree node's request into the presentation record the request dialog opens
/// with, joining its rows, its body draft, its authorization draft with the session secrets only
/// the app can see, and its saved assertions and extraction rules, each of which the dialog
/// carries as draft state rather than reading the stored copy again.
/// </summary>
/// <remarks>Internal, shared by every surface that opens a saved request on a mapping copy.</remarks>
internal static class SavedRequestTranslation
{
    /// <summary>The presentation record for the request, taking the draft-only state from its arguments.</summary>
    public static SavedRequest ToContract(ApiRequest request, string secret, bool unread)
    {
        // The secret and unread flag reach only the auth draft. Every other field comes from the
        // saved request, so a field added to SavedRequest needs a line here or it opens with its
        // default.
        return new SavedRequest
        {
            Id = request.Id.Value,
            Name = request.Name,
            Method = MethodTranslation.ToContract(request.Method),
            Url = request.Url,
            Parameters = RowTranslation.ToContract(request.Parameters),
            Headers = RowTranslation.ToContract(request.Headers),
            Body = BodyTranslation.ToContract(request.Body),
            Auth = AuthTranslation.ToContract(request.Auth, secret, unread),
            Assertions = AssertionTranslation.ToContract(request.Assertions),
            Extractions = ExtractionTranslation.ToContract(request.Extractions),
            PathValues = PathValueTranslation.ToContract(request.PathValues),
            BodySchema = request.BodySchema,
            PreRequestScript = request.PreRequestScript,
            TestScript = request.TestScript,
        };
    }
}
