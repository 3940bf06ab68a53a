using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Transfer;

/// <summary>The query of the read-only view of a collection's linked
/// specification: the summary of the specification the collection points
/// at — <see langword="null"/> where nothing is linked.</summary>
public sealed record GetSpecificationSource(Guid CollectionId) : IQuery<SpecificationSourceSummary>;
