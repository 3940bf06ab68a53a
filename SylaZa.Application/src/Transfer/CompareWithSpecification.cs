/*
 * Answers a query that compares a saved collection's requests with the specification it is linked
 * to. The handler confirms the collection is saved and loads it, then reads the linked
 * specification again, either from a file through the ReadCollectionFile handler or from an
 * address through the FetchImportSource handler. It checks that what was read is a specification
 * format and diffs its requests against the saved ones. Every exit returns a
 * SpecificationComparison whose outcome names the stage that ended it, and each exit after the
 * link is found also carries the source summary.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

/// <summary>
/// ToString prints only the auth type, not the rest of the draft, and prints AuthType.None when no
/// draft is given.
/// </summary>
public sealed record CompareWithSpecification(Guid CollectionId, AuthDraft? Auth = null) : IQuery<SpecificationComparison>
{
    public override string ToString() =>
        $"{nameof(CompareWithSpecification)} {{ CollectionId = {CollectionId}, Auth = {Auth?.Type ?? AuthType.None} }}";
}

internal sealed class CompareWithSpecificationHandler : IQueryHandler<CompareWithSpecification, SpecificationComparison>
{
    /// <summary>
    /// Built in the constructor from the project store and the content repository, and used both to
    /// test whether the collection is saved and to load it.
    /// </summary>
    private readonly SavedCollectionContents _contents;
    private readonly IQueryHandler<ReadCollectionFile, CollectionFileReading> _files;
    private readonly IQueryHandler<FetchImportSource, ImportSourceReading> _addresses;

    public CompareWithSpecificationHandler(
        Jalronor.Sdk.Desktop.Projects.ISavedProjectsStore<Domain.Collections.CollectionDetails> collections,
        ICollectionContentRepository contents,
        IQueryHandler<ReadCollectionFile, CollectionFileReading> files,
        IQueryHandler<FetchImportSource, ImportSourceReading> addresses)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(addresses);
        _contents = new SavedCollectionContents(collections, contents);
        _files = files;
        _addresses = addresses;
    }

    public async Task<SpecificationComparison> HandleAsync(CompareWithSpecification query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var id = new SavedProjectId(query.CollectionId);
        // The saved check runs before ReadAsync, so a missing collection gives
        // SendingCollectionUnavailable rather than reaching the read.
        if (!await _contents.IsSavedAsync(id, cancellationToken).ConfigureAwait(false))
        {
            return new SpecificationComparison { Outcome = SpecificationComparisonOutcome.SendingCollectionUnavailable };
        }

        var collection = await _contents.ReadAsync(id, cancellationToken).ConfigureAwait(false);
        var specification = collection.Specification;
        if (specification is null)
        {
            return new SpecificationComparison { Outcome = SpecificationComparisonOutcome.NotLinked };
        }

        // The summary is built from the stored link before anything is fetched, so failures of the
        // file read or the address fetch can still report which source was meant.
        var source = SpecificationTranslation.ToContract(specification);
        ImportedCollection read;
        if (specification.Origin is Domain.Transfer.SpecificationOrigin.File)
        {
            var file = await _files
                .HandleAsync(new ReadCollectionFile(specification.Location, false), cancellationToken)
                .ConfigureAwait(false);
            if (file.Collection is null)
            {
                // Only an Unreadable reading counts as a missing source; every other outcome
                // without a collection counts as unreadable.
                return Said(source, file.Outcome is CollectionReadingOutcome.Unreadable
                    ? SpecificationComparisonOutcome.NotFound
                    : SpecificationComparisonOutcome.Unreadable);
            }

            read = file.Collection;
        }
        else
        {
            var reading = await _addresses
                .HandleAsync(new FetchImportSource(specification.Location, query.Auth ?? AuthDraft.None), cancellationToken)
                .ConfigureAwait(false);
            if (reading.Collection is null)
            {
                // A single sign-on or re-authentication refusal is reported as unreadable without
                // the refusal itself; any other missing collection, including one with no refusal,
                // becomes Refused carrying the refusal.
                return reading.Refusal?.Reason is ImportSourceRefusalReason.AuthRefused
                    ? Said(source, SpecificationComparisonOutcome.Unreadable)
                    : new SpecificationComparison { Outcome = SpecificationComparisonOutcome.Refused, Source = source, Refusal = reading.Refusal };
            }

            read = reading.Collection;
        }

        // A collection that read successfully but is not in a specification format is reported as
        // Unreadable, the same as a failed read.
        if (!SpecificationTranslation.IsASpecification(read.Format))
        {
            return Said(source, SpecificationComparisonOutcome.Unreadable);
        }

        // Compares the saved requests with the requests read from the source; an empty diff yields
        // UpToDate with no request lists.
        var diff = Domain.Transfer.SpecificationDiff.Of(collection, SpecificationTranslation.RequestsOf(read));
        if (diff.IsEmpty)
        {
            return Said(source, SpecificationComparisonOutcome.UpToDate);
        }

        // The diff is turned into three contract lists of added, changed and removed requests, and
        // the saved collection is passed along with it.
        var (added, changed, removed) = SpecificationTranslation.ToContract(diff, collection);
        return new SpecificationComparison
        {
            Outcome = SpecificationComparisonOutcome.Changes,
            Source = source,
            Added = added,
            Changed = changed,
            Removed = removed,
            Read = read,
        };
    }

    /// <summary>
    /// Builds a result that holds only an outcome and the source summary, with no request lists and
    /// no refusal.
    /// </summary>
    private static SpecificationComparison Said(SpecificationSourceSummary source, SpecificationComparisonOutcome outcome) =>
        new() { Outcome = outcome, Source = source };
}
