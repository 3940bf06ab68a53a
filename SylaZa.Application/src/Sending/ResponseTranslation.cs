using System;
using System.Linq;
using System.Text;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Sending;

/// <summary>Turns a received response into the answer contract the shell shows and history keeps.</summary>
internal static class ResponseTranslation
{
	/// <summary>A body text longer than one page is kept whole in <paramref name="bodies"/> under <paramref name="id"/>, and only its first page is carried.</summary>
	public static ReceivedAnswer ToContract(ReceivedResponse response, Responses.ResponseBodies bodies, Guid id)
	{
		ArgumentNullException.ThrowIfNull(bodies);
		BodyView view = response.View;
		string full = view.Text;
		// The limit counts characters, not bytes: a text of exactly 65536 characters is carried
		// whole and not kept.
		bool kept = full is not null && full.Length > Responses.ResponseBodies.PageLength;
		// The whole text is stored before it is cut, so the id always finds the complete body.
		if(kept) { bodies.Keep(id, full); }
		bool html = view.Kind == BodyKind.Html;
		// Only a kept body can be over the limit, so a text of one page or less always gets an
		// HTML preview, whatever its byte length.
		bool overLimit = html && kept && Responses.DrawnDocument.IsPastTheMost(response.Body.Length);
		// When nothing is kept, BodyTextLength is 0 and BodyId is null. The most shown is 1310720
		// characters, which is 20 pages of 65536.
		return new ReceivedAnswer
		{
			StatusCode = response.StatusCode,
			ReasonPhrase = response.ReasonPhrase,
			Headers = [.. response.Headers.Select(hd => new SylaZa.Contracts.Sending.ResponseHeader { Name = hd.Name, Value = hd.Value })],
			BodyKind = view.Kind switch
			{
				BodyKind.Json => ResponseBodyKind.Json,
				BodyKind.Xml => ResponseBodyKind.Xml,
				BodyKind.Text => ResponseBodyKind.Text,
				BodyKind.Html => ResponseBodyKind.Html,
				BodyKind.Binary => ResponseBodyKind.Binary,
				BodyKind.Image => ResponseBodyKind.Image,
				_ => ResponseBodyKind.Empty,
			},
			BodyText = kept ? full[..Responses.ResponseBodies.EndOfPage(full, Responses.ResponseBodies.PageLength)] : full,
			BodyTextLength = kept ? full.Length : 0,
			BodyId = kept ? id : null,
			BodyTextPastTheMostShown = full is not null && full.Length > Responses.ResponseBodies.MostShown,
			HtmlPreview = html && !overLimit ? Encoding.UTF8.GetBytes(Responses.HtmlPreview.Of(full ?? string.Empty)) : null,
			HtmlPreviewOverLimit = overLimit,
			Truncated = response.Truncated,
			ShownSize = response.Body.Length,
			Size = response.Size,
			Duration = response.Duration,
			CertificateUnchecked = response.CertificateUnchecked,
		};
	}

	/// <summary>Fills in the counts of passed assertions and tests, and whether any extraction failed.</summary>
	public static ReceivedAnswer Counted(ReceivedAnswer answer) =>
		answer with
		{
			AssertionsPassed = answer.Assertions.Count(outcome => outcome.Passed),
			TestsPassed = answer.Tests.Count(test => test.Passed),
			ExtractionsFailed = answer.Extractions.Any(outcome => !outcome.Saved),
		};
}
