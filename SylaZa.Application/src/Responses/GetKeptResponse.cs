using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Responses;

/// <summary>The kept answer of one request in a collection. Null when none is kept.</summary>
public sealed record GetKeptResponse(Guid CollectionId, Guid RequestId) : IQuery<SylaZa.Contracts.Sending.KeptAnswer?>;
