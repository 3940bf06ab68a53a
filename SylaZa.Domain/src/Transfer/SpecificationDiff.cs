/*
 * Compares the requests of a collection with a newly read list of specified operations, and sorts
 * the differences into added, changed and removed operations. Of pairs each request that the
 * collection's stored specification tracks with its stored operation. It drops later duplicates of
 * each incoming key. It then passes every stored and incoming pair that share a key to DetailsOf.
 * DetailsOf checks address, method, path parameters, query, headers, body schema and auth, in that
 * order, and Compare reports names found on only one side.
 */
using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Transfer;

public sealed record SpecificationDiff
{
    /// <summary>Operations present in the specification but not in the collection.</summary>
    public required IReadOnlyList<SpecifiedRequest> Added { get; init; }

    /// <summary>Operations whose contract no longer matches what is in the collection.</summary>
    public required IReadOnlyList<ChangedOperation> Changed { get; init; }

    /// <summary>Operations of the collection the specification no longer declares.</summary>
    public required IReadOnlyList<RemovedOperation> Removed { get; init; }

    /// <summary>
    /// True only when none of the three lists has an entry.
    /// </summary>
    public bool IsEmpty => Added.Count == 0 && Changed.Count == 0 && Removed.Count == 0;

    /// <summary>
    /// Compares a collection against the operations a specification declares.
    /// </summary>
    public static SpecificationDiff Of(CollectionContent content, IReadOnlyList<SpecifiedRequest> specified)
    {
        ArgumentNullException.ThrowIfNull(content);
        ArgumentNullException.ThrowIfNull(specified);

        // A collection without a stored specification cannot be compared, so this throws instead
        // of reporting every request as removed.
        var source = content.Specification
            ?? throw new InvalidOperationException("The collection follows no specification.");

        // Requests with no entry in the stored operations are skipped, so they never appear as
        // added, changed or removed.
        var requests = content.Requests
            .Where(request => source.Operations.ContainsKey(request.Id))
            .Select(request => (Request: request.Id, Operation: source.Operations[request.Id]))
            .ToList();

        // Keys of the operations the collection already holds; incoming operations outside this
        // set become Added.
        var known = requests.Select(each => each.Operation.Key).ToHashSet(StringComparer.Ordinal);

        // DistinctBy keeps the first operation for each key, so a later operation with the same
        // key is ignored everywhere below.
        var incoming = specified.DistinctBy(operation => operation.Key, StringComparer.Ordinal).ToList();
        var keys = incoming.Select(operation => operation.Key).ToHashSet(StringComparer.Ordinal);

        var changed = new List<ChangedOperation>();
        foreach (var operation in incoming)
        {
            // Several requests can track the same key, and each one gets its own entry. For
            // example, two requests on key "getUser" whose address changed give two
            // ChangedOperation records.
            foreach (var (request, before) in requests.Where(each => each.Operation.Key == operation.Key))
            {
                var details = DetailsOf(before, operation.Operation);
                // Pairs with no differing detail are left out, so Changed holds only real contract
                // changes.
                if (details.Count > 0)
                {
                    changed.Add(new ChangedOperation
                    {
                        Request = request,
                        Before = before,
                        After = operation,
                        Details = details
                    });
                }
            }
        }

        // Removed holds tracked requests whose key is absent from the deduplicated incoming keys.
        return new SpecificationDiff
        {
            Added = [.. incoming.Where(operation => !known.Contains(operation.Key))],
            Changed = changed,
            Removed = [.. requests
                .Where(each => !keys.Contains(each.Operation.Key))
                .Select(each => new RemovedOperation { Request = each.Request, Before = each.Operation })]
        };
    }

    private static List<SpecificationDetail> DetailsOf(SpecifiedOperation before, SpecifiedOperation after)
    {
        var details = new List<SpecificationDetail>();

        if (!string.Equals(before.Url, after.Url, StringComparison.Ordinal))
        {
            details.Add(new SpecificationDetail
            {
                Kind = SpecificationDetailKind.Address,
                Before = before.Url,
                After = after.Url
            });
        }

        if (!string.Equals(before.Method, after.Method, StringComparison.Ordinal))
        {
            details.Add(new SpecificationDetail
            {
                Kind = SpecificationDetailKind.Method,
                Before = before.Method,
                After = after.Method
            });
        }

        // Path parameters are read from the addresses, so renaming a parameter in the address also
        // yields an Address detail.
        Compare(details, PathParameters.Read(before.Url), PathParameters.Read(after.Url),
            StringComparer.Ordinal,
            SpecificationDetailKind.PathParameterAdded, SpecificationDetailKind.PathParameterRemoved);

        Compare(details, before.Query, after.Query, StringComparer.Ordinal,
            SpecificationDetailKind.QueryAdded, SpecificationDetailKind.QueryRemoved);

        // Header names match case-insensitively, so "Accept" against "accept" is not reported.
        Compare(details, before.Headers, after.Headers, StringComparer.OrdinalIgnoreCase,
            SpecificationDetailKind.HeaderAdded, SpecificationDetailKind.HeaderRemoved);

        // The body schema is not echoed back.
        if (!string.Equals(before.BodySchema, after.BodySchema, StringComparison.Ordinal))
        {
            details.Add(new SpecificationDetail { Kind = SpecificationDetailKind.BodySchema });
        }

        if (!string.Equals(before.Auth, after.Auth, StringComparison.Ordinal))
        {
            details.Add(new SpecificationDetail
            {
                Kind = SpecificationDetailKind.Auth,
                Before = before.Auth,
                After = after.Auth
            });
        }

        return details;
    }

    /// <summary>
    /// Additions are listed before removals. For example, a query of [id] before and [id, page]
    /// after gives one added "page".
    /// </summary>
    private static void Compare(
        List<SpecificationDetail> details,
        IReadOnlyList<string> before,
        IReadOnlyList<string> after,
        StringComparer comparer,
        SpecificationDetailKind added,
        SpecificationDetailKind removed)
    {
        details.AddRange(after
            .Where(name => !before.Contains(name, comparer))
            .Select(name => new SpecificationDetail { Kind = added, Name = name }));

        details.AddRange(before
            .Where(name => !after.Contains(name, comparer))
            .Select(name => new SpecificationDetail { Kind = removed, Name = name }));
    }
}
