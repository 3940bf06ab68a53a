/*
 * Query that identifies one collection by its Guid, typed to yield a CollectionAnswer.
 */
using Jalronor.Sdk.Application.Queries;

using SylaZa.Contracts.Collections;


namespace SylaZa.Application.Collections;

public sealed record GetCollection(Guid Id) : IQuery<CollectionAnswer>;
