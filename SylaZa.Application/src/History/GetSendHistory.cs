using SylaZa.Contracts.History;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.History;

/// <summary>The given collection's sends, the words given narrowing them.</summary>
/// <param name="CollectionId">The collection's identifier.</param>
/// <param name="Search">The text the sends are narrowed by; none keeps them all.</param>
public sealed record GetSendHistory(Guid CollectionId, string? Search = null)
    : IQuery<SendHistory>;
