using SylaZa.Application.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Links a saved collection to the specification it was read from, and saves it.
/// </summary>
/// <param name="CollectionId">The collection to link.</param>
/// <param name="Read">The specification, as already read.</param>
public sealed record LinkSpecification(
    Guid CollectionId, ImportedCollection Read) : ICommand<SpecificationSyncAnswer>;

/// <summary>
/// Handles a link in fixed order: check the collection is saved, check the input is a specification
/// with a known origin, fill a missing base URL, link, then save. Any refusal before the save
/// leaves nothing kept.
/// </summary>
internal sealed class LinkSpecificationHandler : ICommandHandler<LinkSpecification, SpecificationSyncAnswer>
{
    private readonly SavedCollectionContents _contents;
    private readonly TimeProvider _clock;

    public LinkSpecificationHandler(ISavedProjectsStore<Domain.Collections.CollectionDetails> collections,
                         ICollectionContentRepository contents, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);

        _contents = new SavedCollectionContents(collections, contents);
        _clock = clock;
    }

    public async Task<SpecificationSyncAnswer> HandleAsync(
        LinkSpecification command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Read);

        // The collection id is used as the saved project id, so an id with no saved project is
        // refused as an unknown collection.
        SavedProjectId saved = new(command.CollectionId);

        if (!await _contents.IsSavedAsync(saved, cancellationToken).ConfigureAwait(false))
            return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotFound);

        if (!SpecificationTranslation.IsASpecification(command.Read.Format)
         || SpecificationTranslation.OriginOf(command.Read) is not { } origin)
        {
            // Only a specification can be linked, and where it came from has to be known.
            return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotASpecification);
        }

        // Works on a copy of what is stored, so a refusal or a failed save never changes the
        // stored contents.
        CollectionContent already
            = (await _contents.ReadAsync(saved, cancellationToken).ConfigureAwait(false))
              .CopiedAs(saved);

        // The server list may be empty; then no base URL is added, but the link still records the
        // empty list.
        IReadOnlyList<string> servers = SpecificationTranslation.ServersOf(command.Read);

        // The name check is exact and case-sensitive, so a variable named with other casing does
        // not stop a second one being added.
        if (servers.Count > 0
         && already.Settings.Variables.All(variable => variable.Name != "baseUrl"))
        {
            // A spec names its server, and that is what the base URL is: set it to the first
            // of those. Only while none is set, so the user's own is never over-written.
            ScopeSettings edited = already.Settings with
            {
                Variables = already.Settings.Variables
                    .Append(new Variable { Name = "baseUrl", Value = servers[0], Secret = false })
                    .ToArray()
            };

            // The edit goes through the collection's own scope settings check; null addresses the
            // collection scope itself.
            if (already.EditScopeSettings(null, edited).IsFailure)
                return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.SettingsRejected);
        }

        // The link time comes from the injected clock, so tests can fix it.
        already.LinkSpecification(SpecificationSource.Linked(
                already, SpecificationTranslation.RequestsOf(command.Read), servers,
                origin.Origin, origin.Location, SpecificationTranslation.ToDomain(command.Read.Format),
                _clock.GetUtcNow()));

        try
        {
            await _contents.SaveAsync(already, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return SpecificationSyncAnswer.Refused(SpecificationSyncRefusal.NotSaved);
        }

        return new SpecificationSyncAnswer();
    }
}
