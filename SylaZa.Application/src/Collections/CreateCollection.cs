/*
 * Command carrying the name for a new collection, typed to yield NewCollectionAnswer.
 */
using Jalronor.Sdk.Application.Commands;

using SylaZa.Contracts.Collections;


namespace SylaZa.Application.Collections;

public sealed record CreateCollection(string Name) : ICommand<NewCollectionAnswer>;
