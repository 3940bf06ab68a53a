using SylaZa.Contracts.Extraction;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Extraction;

/// <summary>
///     Asks for the extractions section of a request window, built from the given editable list of
///     extraction rules. The read side of the Extraction section.
/// </summary>
public sealed record GetExtractionsSection( IReadOnlyList<ExtractionDraft> Extractions )
    : IQuery<ExtractionsSection>;
