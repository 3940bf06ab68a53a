using System.Text;
using System.Text.Json.Nodes;
using SylaZa.Application.Assertions;
using SylaZa.Domain.Extraction;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Extraction;

/// <summary>Pulls every enabled <see cref="ResponseExtraction"/> out of a <see cref="ReceivedResponse"/>.
/// A function of the extractions and that response alone. The body is read as JSON or text only when an extraction needs it.</summary>
internal sealed class ExtractionReading {
	private readonly IJsonPathReader _reader;

	/// <summary>Reads through the path grammar the assertions use, so an extraction and an assertion resolve one body the same way.</summary>
	public ExtractionReading(IJsonPathReader reader) => _reader = reader;

	/// <summary>
	/// Disabled extractions are left out of the result altogether, so the list can be shorter than
	/// the rules given.
	/// </summary>
	public IReadOnlyList<ExtractionResult> Read(IEnumerable<ResponseExtraction> extractions, ReceivedResponse response) {
		// Lazy: a request extracting only headers never parses its body.
		Lazy<(bool Read, JsonNode? Root)> json = new(() => AssertionEvaluation.Read(response.Body));
		// Decoded as UTF-8 once and shared by every text extraction, and only when one asks for
		// it.
		Lazy<string> text = new(() => Encoding.UTF8.GetString(response.Body.Span));

		return [.. extractions.Where(extraction => extraction.Enabled).Select(extraction => extraction.Source switch {
			ExtractionSource.Header => ExtractionRead.Header(extraction, response.Headers),
			ExtractionSource.Status => ExtractionRead.Status(extraction, response.StatusCode),
			ExtractionSource.TextBody => ExtractionRead.Text(extraction, text.Value),
			_ => OfTheBody(extraction, json.Value),
		})];
	}

	/// <summary>The body at the extraction's path, when the body is JSON and the path resolves.</summary>
	private ExtractionResult OfTheBody(ResponseExtraction extraction, (bool Read, JsonNode? Root) body) {
		// A body that isn't JSON refuses the extraction rather than throwing, so the other
		// extractions still produce results.
		if (!body.Read) return ExtractionRead.Refused(extraction, ExtractionFailure.BodyNotJson);

		// The selector is trimmed first, so surrounding spaces typed in the editor don't make an
		// otherwise valid path fail to resolve.
		return _reader.TrySelect(body.Root!, extraction.Selector.Trim(), out IReadOnlyList<JsonNode> matched)
			? ExtractionRead.Json(extraction, matched)
			: ExtractionRead.Refused(extraction, ExtractionFailure.InvalidJsonPath);
	}
}
