/*
 * Summarises a request's extraction rules for their section: it counts the enabled rules and flags
 * each rule whose variable name is refused, keeping the rules' order.
 */
using SylaZa.Contracts.Extraction;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Extraction;

/// <summary>Handles <see cref="GetExtractionsSection"/>.</summary>
internal sealed class GetExtractionsSectionHandler : IQueryHandler<GetExtractionsSection, ExtractionsSection>
{
    /// <inheritdoc/>
    public Task<ExtractionsSection> HandleAsync(GetExtractionsSection query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var extractions = query.Extractions;
        var on = 0;
        var refused = new bool[extractions.Count];
        for (var i = 0; i < extractions.Count; i++)
        {
            var extraction = extractions[i];
            if (extraction.Enabled)
            {
                on++;
            }
            // A rule with no variable name yet is not flagged. For names "" and a name the check
            // rejects, the flags are false, true.
            refused[i] = extraction.Variable.Length > 0 && !ExtractionRules.IsValidVariable(extraction.Variable);
        }
        return Task.FromResult(new ExtractionsSection { On = on, VariableRefused = refused });
    }
}
