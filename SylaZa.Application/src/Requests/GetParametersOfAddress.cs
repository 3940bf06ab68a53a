/*
 * Recomputes a request's parameter rows after its URL is edited, merging the typed URL with the
 * current rows. The work is synchronous and the result is wrapped in a completed task.
 */
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

public sealed record GetParametersOfAddress(string Url, IReadOnlyList<RequestRow> Current) : IQuery<IReadOnlyList<RequestRow>>;

internal sealed class GetParametersOfAddressHandler : IQueryHandler<GetParametersOfAddress, IReadOnlyList<RequestRow>>
{
    public Task<IReadOnlyList<RequestRow>> HandleAsync(GetParametersOfAddress query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // When the merged rows equal the current ones, the incoming list is returned as-is.
        var merged = RequestTables.ParametersAfterTyping(query.Url, query.Current);
        // SequenceEqual compares the rows element by element, not by reference.
        return Task.FromResult<IReadOnlyList<RequestRow>>(merged.SequenceEqual(query.Current) ? query.Current : merged);
    }
}
