using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Transfer;

/// <summary>
/// What import makes of another API client's export.
/// </summary>
/// <remarks>
/// Import never fails on a document it understood only in part. It builds what it can and
/// reports what it left out, what it could not resolve, and what it skipped, so the dialog
/// can say what will exist once this is saved rather than what the file alone contains.
/// </remarks>
public sealed record ImportedCollection
{
    public required CollectionImportFormat Format { get; init; }

    public required CollectionFile Collection { get; init; }

    public IReadOnlyList<EnvironmentFile> Environments { get; init; } = [];

    /// <summary>
    /// Everything the format carries that this version does not yet import, named so the
    /// dialog can say what will be missing rather than pretend the migration was complete.
    /// </summary>
    public IReadOnlyList<CollectionImportOmission> LeftOut { get; init; } = [];

    public IReadOnlyList<string> UnresolvedReferences { get; init; } = [];

    public IReadOnlyList<string> SkippedOperations { get; init; } = [];

    /// <summary>
    /// Service-specific template markup this request does not express (<c>&lt;@if&gt;</c>,
    /// <c>&lt;@switch&gt;</c>, …), counted once each so the report can say what in this
    /// collection could not be carried over while leaving every substitution that was.
    /// </summary>
    public IReadOnlyList<UntranslatedTemplateTag> UntranslatedTags { get; init; } = [];

    /// <summary>
    /// What importing a workspace brings, one per collection the export saved.
    /// </summary>
    public IReadOnlyList<ImportedCollection> Workspaces { get; init; } = [];

    /// <summary>
    /// What an import's source was.
    /// </summary>
    public string? Source { get; init; }

    /// <summary>A digest of the imported document.</summary>
    public string? DocumentHash { get; init; }

    /// <summary>The export file the import was read from.</summary>
    public string? File { get; init; }

    /// <summary>Documents the export referenced and that were fetched.</summary>
    public IReadOnlyList<ReferencedDocument> FetchedDocuments { get; init; } = [];

    /// <summary>
    /// References that were refused rather than fetched, reported here so a refusal is
    /// never indistinguishable from one never made.
    /// </summary>
    public IReadOnlyList<ReferencedDocumentRefusal> RefusedDocuments { get; init; } = [];

    /// <summary>Network addresses the export referenced.</summary>
    public IReadOnlyList<string> NetworkReferences { get; init; } = [];

    /// <summary>Calls captured from live traffic, in arrival order.</summary>
    public IReadOnlyList<CapturedCall> Calls { get; init; } = [];

    /// <summary>How many folders the written collection holds, at any depth.</summary>
    public int Folders => Count(Collection.Items, item => item is CollectionFileFolder);

    /// <summary>How many endpoints the written collection holds, at any depth.</summary>
    public int Requests => Count(Collection.Items, item => item is CollectionFileRequest);

    /// <summary>
    /// How many variables the written collection declares between its own settings and its
    /// folders, the two places a collection can carry shared values.
    /// </summary>
    public int Variables =>
        Collection.Settings.Variables.Count
        + FoldersOf(Collection.Items).Sum(folder => folder.Settings.Variables.Count);

    /// <summary>
    /// This import reshaped to write what the user chose rather than everything it saw.
    /// </summary>
    /// <remarks>
    /// When there are captured calls, the collection's items are replaced by one new folder per
    /// host the chosen calls were made to, each holding those calls in arrival order. Without
    /// captured calls the import is returned unchanged.
    /// </remarks>
    /// <param name="chosen">Which captures to write, as indexes into <see cref="Calls"/>.</param>
    /// <param name="withResponses">Whether a chosen capture keeps its response.</param>
    public ImportedCollection Capturing(IEnumerable<int> chosen, bool withResponses)
    {
        ArgumentNullException.ThrowIfNull(chosen);
        // With nothing captured there is nothing to choose from, so the imported collection is
        // kept whole rather than replaced by an empty one.
        if (Calls.Count is 0)
        {
            return this;
        }

        // Indexes that are out of range or repeated are ignored, since only positions in Calls are
        // checked against the set and each is visited once.
        var chosenSet = chosen.ToHashSet();
        var hosts = new List<(string Host, List<CollectionFileItem> Items, HashSet<string> Names, Dictionary<string, int> Next)>();
        // Hosts differing only in letter case share one folder, named after the first spelling
        // seen.
        var byHost = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (var index = 0; index < Calls.Count; index++)
        {
            if (!chosenSet.Contains(index))
            {
                continue;
            }

            var call = Calls[index];

            // A host's position is recorded on first sight, so folders come out in the order their
            // first chosen call arrived.
            if (!byHost.TryGetValue(call.Host, out var position))
            {
                // Each folder keeps its own names and counters, so the same request title under
                // two hosts is numbered independently.
                hosts.Add(
                    (
                        call.Host,
                        new List<CollectionFileItem>(),
                        new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)));
                position = hosts.Count - 1;
                byHost[call.Host] = position;
            }

            var group = hosts[position];

            // Two captures can name the same endpoint, and a folder holding the same title
            // twice tells the reader nothing about which execution is which, so a repeat is
            // written with a number added to its name.
            var name = Numbered(
                ImportedContent.Fitted(call.Request.Name, ApiRequest.MaximumNameLength),
                group.Names,
                group.Next);

            group.Items.Add(
                new CollectionFileRequest
                {
                    Request = call.Request with { Name = name },
                    Response = withResponses ? call.Response : null
                });
        }

        // Every existing item is dropped, including those imported from the file; if no index was
        // chosen the collection ends up with no items at all. Settings and the other reported
        // lists are carried over unchanged.
        return this with
        {
            Collection = Collection with
            {
                Items =
                [
                    ..hosts.Select(host => (CollectionFileItem)new CollectionFileFolder
                    {
                        Id = Guid.Empty,
                        Name = host.Host,
                        Items = host.Items
                    })
                ]
            }
        };
    }

    /// <summary>
    /// The name to keep when it was not already held, with a number added until it was.
    /// </summary>
    /// <remarks>
    /// The number is where the previous occurrence left off rather than restarting here, so
    /// a third repeat of a name already numbered by a second is not numbered again from the
    /// first.
    /// </remarks>
    private static string Numbered(string name, HashSet<string> names, Dictionary<string, int> next)
    {
        var candidate = name;
        // The counter is keyed by the base name, so a later repeat resumes where the last one
        // stopped: after "Get", "Get (2)", a third "Get" tries "Get (3)" first instead of
        // colliding with "Get (2)" again.
        var number = next.GetValueOrDefault(name, 2);

        // HashSet.Add returns false for a name already held, case-insensitively, so the loop stops
        // at the first free name and claims it in the same step.
        while (!names.Add(candidate))
        {
            var suffix = $" ({number++})";
            // The base is trimmed by the suffix's length so the numbered name still fits the
            // 200-character limit; trimming can make two long names collide, which the loop then
            // numbers further.
            candidate = ImportedContent.Fitted(name, ApiRequest.MaximumNameLength - suffix.Length) + suffix;
        }

        // Stored even when no number was needed, so the next repeat of this name starts at the
        // value the loop reached.
        next[name] = number;
        return candidate;
    }

    /// <summary>
    /// Prepend puts each folder before its descendants, giving a depth-first, parent-first walk
    /// used to sum folder variables.
    /// </summary>
    private static IEnumerable<CollectionFileFolder> FoldersOf(IReadOnlyList<CollectionFileItem> items) =>
        items
            .OfType<CollectionFileFolder>()
            .SelectMany(folder => FoldersOf(folder.Items).Prepend(folder));

    /// <summary>
    /// A folder counts itself when matched and then everything beneath it, so nested folders and
    /// requests are counted at any depth.
    /// </summary>
    private static int Count(IReadOnlyList<CollectionFileItem> items, Func<CollectionFileItem, bool> counted) =>
        items.Sum(item => (counted(item) ? 1 : 0) + (item is CollectionFileFolder folder ? Count(folder.Items, counted) : 0));
}
