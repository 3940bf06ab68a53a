using SylaZa.Contracts;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Responses;

/// <summary>The next page of a kept response's body (to the desktop).</summary>
/// <param name="BodyId">The kept response's id.</param>
/// <param name="From">Where the page begins, in characters.</param>
public sealed record GetResponseBodyPage(Guid BodyId, int From) : IQuery<ResponseBodyPage>
{
    /// <summary>Whether to read to the end regardless of the size to show.</summary>
    public bool ToTheEnd { get; init; }
}

/// <summary>Answers a read of a kept response's body.</summary>
/// <param name="bodies">The response bodies to answer from.</param>
internal sealed class GetResponseBodyPageHandler(ResponseBodies bodies) : IQueryHandler<GetResponseBodyPage, ResponseBodyPage>
{
    /// <inheritdoc />
    public Task<ResponseBodyPage> HandleAsync(GetResponseBodyPage query, CancellationToken cancellationToken)
    {
        // The query carries no size check of its own; an unkept id or an out-of-range start is
        // answered by the bodies with an empty page, not an error.
        ArgumentNullException.ThrowIfNull(query);
        cancellationToken.ThrowIfCancellationRequested();
        // The read is synchronous and under a lock, so the result is wrapped rather than awaited.
        return Task.FromResult(bodies.Read(query.BodyId, query.From, query.ToTheEnd));
    }
}
