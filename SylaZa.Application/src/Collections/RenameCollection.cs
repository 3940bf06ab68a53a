/*
 * Command that pairs a collection's Guid with its new name, typed to yield CollectionChangeAnswer.
 */
using Jalronor.Sdk.Application.Commands;

using SylaZa.Contracts.Collections;


namespace SylaZa.Application.Collections;

public sealed record RenameCollection(Guid Id, string Name) : ICommand<CollectionChangeAnswer>;
