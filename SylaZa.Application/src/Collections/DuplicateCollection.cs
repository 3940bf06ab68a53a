using SylaZa.Contracts.Collections;

using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.Collections;

/// <summary>
/// A command to save a copy of a saved <see cref="CollectionDetails"/>, which keeps everything the
/// original keeps but belongs to nothing that already exists.
/// </summary>
/// <param name="Id"><inheritdoc cref="CollectionDetails.Id" path="/summary" /></param>
public sealed record DuplicateCollection(Guid Id) : ICommand<NewCollectionAnswer>;
