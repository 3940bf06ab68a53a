using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.History;

/// <summary>
/// A single sent request by its history id, its attachment answer loaded in the same pass.
/// </summary>
/// <param name="CollectionId">The collection it belongs to.</param>
/// <param name="EntryId">The history id of the sent request.</param>
public sealed record GetSentEntry(Guid CollectionId, Guid EntryId) : IQuery<SylaZa.Contracts.History.SentEntry>;
