using SylaZa.Domain.Extraction;

namespace SylaZa.Application.Extraction;

/// <summary>
/// A request's checked extraction rules together with the secret values collected for them, to be saved together.
/// </summary>
/// <param name="Extractions">The checked rules.</param>
/// <param name="Secrets">The secret values collected for the rules.</param>
internal sealed record SavedExtractions(IReadOnlyList<KeptExtraction> Extractions, IReadOnlyList<string> Secrets);
