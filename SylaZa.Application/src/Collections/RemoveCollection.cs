/*
 * Command that names the collection to remove by Guid, typed to yield CollectionChangeAnswer.
 */
using Jalronor.Sdk.Application.Commands;

using SylaZa.Contracts.Collections;


namespace SylaZa.Application.Collections;

public sealed record RemoveCollection(Guid Id) : ICommand<CollectionChangeAnswer>;
