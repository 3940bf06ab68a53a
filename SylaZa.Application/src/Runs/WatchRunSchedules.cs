using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Runs;

/// <summary>
/// The last <see cref="RunSchedulesChanged"/> the collection's broker published.
/// </summary>
/// <remarks>
/// A stream query is narrow on purpose: it is a stream method and a query at once, which every other query here keeps apart.
/// Changes are not an event either: an event carries a handler per subscriber while a channel hands each change to whoever
/// reads it, and one catalogue (the collections window of r1/npv-108) means one consumer of what it changes.
/// </remarks>
public sealed record WatchRunSchedules(Guid CollectionId) : IStreamQuery<RunSchedulesChanged>;
