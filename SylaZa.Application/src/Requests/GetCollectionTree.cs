using System.Collections.Immutable;
using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

public sealed record GetCollectionTree(Guid CollectionId) : IQuery<CollectionTree>
{
    /// <summary>
    /// It defaults to an empty set, so leaving it unset never yields null.
    /// </summary>
    public IReadOnlySet<Guid> Expanded { get; init; } = ImmutableHashSet<Guid>.Empty;

    /// <summary>
    /// Sends every folder of the collection, open or not. The searching uses that – a match
    /// inside a folder that has not been opened yet would otherwise never reach it.
    /// </summary>
    public bool Whole { get; init; }
}
