using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Creates the collection of an imported document. The read arrives with the command, and the collection name is
/// validated first. The secrets are written only after the collection has been added.
/// </summary>
internal sealed class ImportCollectionHandler : ICommandHandler<ImportCollection, CollectionImportAnswer>
{
    private readonly ISavedProjectsStore<CollectionDetails> _collections;
    private readonly ICommandHandler<AddSavedProject<CollectionDetails>> _add;
    private readonly ICommandHandler<RecolorSavedProject<CollectionDetails>, ProjectOrganizeAnswer> _recolor;
    private readonly ICommandHandler<RemoveSavedProject<CollectionDetails>> _remove;
    private readonly ICollectionContentRepository _contents;
    private readonly SavedProjectSecrets _secrets;
    private readonly IResponseStore _responses;
    private readonly TimeProvider _clock;

    public ImportCollectionHandler(ISavedProjectsStore<CollectionDetails> collections, ICommandHandler<AddSavedProject<CollectionDetails>> add,
        ICommandHandler<RecolorSavedProject<CollectionDetails>, ProjectOrganizeAnswer> recolor,
        ICommandHandler<RemoveSavedProject<CollectionDetails>> remove, ICollectionContentRepository contents, SavedProjectSecrets secrets, IResponseStore responses,
        TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(collections, nameof(collections));
        ArgumentNullException.ThrowIfNull(add, nameof(add));
        ArgumentNullException.ThrowIfNull(recolor, nameof(recolor));
        ArgumentNullException.ThrowIfNull(remove, nameof(remove));
        ArgumentNullException.ThrowIfNull(contents, nameof(contents));
        ArgumentNullException.ThrowIfNull(secrets, nameof(secrets));
        ArgumentNullException.ThrowIfNull(responses, nameof(responses));
        ArgumentNullException.ThrowIfNull(clock, nameof(clock));

        _collections = collections;
        _add = add;
        _recolor = recolor;
        _remove = remove;
        _contents = contents;
        _secrets = secrets;
        _responses = responses;
        _clock = clock;
    }

    public async Task<CollectionImportAnswer> HandleAsync(ImportCollection command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command, nameof(command));
        // The read document is required; a missing one throws before the name is checked.
        ArgumentNullException.ThrowIfNull(command.Read, nameof(command.Read));

        // The name first, because a name too long belongs in the form and not in a file that has just been chosen.
        if (!CollectionName.TryParse(command.Name, out var name, out var error))
        {
            return CollectionImportAnswer.Refused(Refusal(error));
        }
        var collections = await _collections.ReadAsync(cancellationToken).ConfigureAwait(false);
        // The name is numbered against the names of all saved projects, so the new collection does
        // not share one of them.
        var content = ImportedContent.Numbered(name.Value, CollectionName.MaximumLength,
            from project in collections.Projects select project.Name.Value);
        // The id is made here so the project, its content, secrets and responses are all stored
        // under the same id.
        var id = Identifier.New<SavedProjectId>();
        var made = ImportedContent.Of(id, command.Read);

        // The specification is linked to the content before the content is written.
        made.Content.LinkSpecification(SourceOf(command.Read, made));

        // The project is added before its content is kept.
        try
        {
            await _add.HandleAsync(new AddSavedProject<CollectionDetails>(
                new SavedProject<CollectionDetails> { Id = id, Name = ProjectNameOf(content), Details = CollectionDetails.Of(made.Content) }),
                cancellationToken).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // Adding failed, so no removal is attempted; the import is refused as unavailable.
            return CollectionImportAnswer.Refused(CollectionImportRefusal.NotSaved);
        }

        // Where the content cannot be kept in full, the project is removed again.
        try
        {
            if (await KeepAsync(id, command.Read.Collection.Color, made, cancellationToken).ConfigureAwait(false))
            {
                return CollectionImportAnswer.Created(id.Value);
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled import still removes the project it added. ForgetAsync passes
            // CancellationToken.None, so the removal is not stopped by the same token. The
            // cancellation is then rethrown, not turned into a refusal.
            await ForgetAsync(id).ConfigureAwait(false);

            throw;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // Removed below, as is a collection whose secrets could not be written.
        }
        // Reached when a secret write was refused, so KeepAsync returned false, or when an IO or
        // permission failure occurred while keeping. Either way, the added project is removed
        // again.
        await ForgetAsync(id).ConfigureAwait(false);

        return CollectionImportAnswer.Refused(CollectionImportRefusal.NotSaved);
    }

    private async Task<bool> KeepAsync(SavedProjectId id, Jalronor.Sdk.Desktop.Projects.IdentityColor? color, ImportedContent made, CancellationToken cancellationToken)
    {
        // The recolour runs before any secret is written. A null colour leaves the project with
        // whatever colour it was added with.
        if (color is not null)
        {
            await _recolor.HandleAsync(new RecolorSavedProject<CollectionDetails>(id.Value, color), cancellationToken).ConfigureAwait(false);
        }
        foreach (var (key, value) in made.Secrets)
        {
            // The first refused secret stops keeping at once. The remaining secrets, the content
            // and the kept responses are then never written.
            if (!await SecretAccess.WriteAsync(_secrets, id, key, value, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
        }
        await _contents.SaveAsync(made.Content, cancellationToken).ConfigureAwait(false);
        foreach (var (request, recorded) in made.Responses)
        {
            await _responses.KeepAsync(id, request, recorded, cancellationToken).ConfigureAwait(false);
        }

        return true;
    }

    /// <summary>
    /// Removes the project again, whether or not the import was cancelled.
    /// </summary>
    private Task ForgetAsync(SavedProjectId id) => _remove.HandleAsync(new RemoveSavedProject<CollectionDetails>(id.Value), CancellationToken.None);

    /// <summary>
    /// The source of the specification that the collection was imported from, with its operations. There is none for a
    /// document that is not a specification, or whose origin is not known.
    /// </summary>
    private SpecificationSource? SourceOf(ImportedCollection read, ImportedContent made)
    {
        // There is no source unless the format is a specification and its origin is known.
        if (!SpecificationTranslation.IsASpecification(read.Format) || SpecificationTranslation.OriginOf(read) is not { } origin)
        {
            return null;
        }
        var operations = new Dictionary<RequestId, SpecifiedOperation>();
        foreach (var (request, recorded) in made.Operations)
        {
            // An operation whose request is not in the content is left out.
            var found = made.Content.Requests.FirstOrDefault(each => each.Id == request);
            // Operations are keyed by request id, so a later operation for the same request
            // replaces an earlier one.
            if (found is not null)
            {
                operations[request] = SpecifiedOperation.Of(recorded, found.Method, found.Url, found.Parameters, found.Headers, found.BodySchema, found.Auth);
            }
        }

        return new SpecificationSource
        {
            Origin = origin.Item1,
            Location = origin.Item2,
            Format = SpecificationTranslation.ToDomain(read.Format),
            SyncedAt = _clock.GetUtcNow(),
            Hash = read.DocumentHash,
            BaseUrl = SpecificationTranslation.BaseUrlOf(read),
            Operations = operations,
        };
    }

    /// <summary>
    /// A collection name that is not a valid saved project name throws, rather than giving a
    /// refusal.
    /// </summary>
    private static SavedProjectName ProjectNameOf(string name) => SavedProjectName.TryParse(name, out var parsed, out _)
        ? parsed
        : throw new InvalidOperationException($"'{name}' is a name of a collection and not one of a saved project.");

    /// <summary>
    /// Only the two name errors map to refusals; any other code throws instead of producing an
    /// answer.
    /// </summary>
    private static CollectionImportRefusal Refusal(Error error) => error.Code switch
    {
        "renromex.collections.name_required" => CollectionImportRefusal.NameRequired,
        "renromex.collections.name_too_long" => CollectionImportRefusal.NameTooLong,
        _ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of the name of a collection."),
    };
}
