/*
 * Looks up the response kept for one request in one collection and builds the contract's
 * KeptAnswer from it, or returns null when nothing is kept. The stored record is converted with
 * the body store so its body can be resolved. Its assertions, extractions, visualization and kept
 * id are then set over that conversion before Counted is applied.
 */
using SylaZa.Application.Assertions;
using SylaZa.Application.Extraction;
using SylaZa.Application.Scripts;
using System.Linq;
using SylaZa.Application.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Responses;

/// <summary>Answers <see cref="GetKeptResponse"/> off the collection's kept responses.</summary>
internal sealed class GetKeptResponseHandler : IQueryHandler<GetKeptResponse, SylaZa.Contracts.Sending.KeptAnswer?>
{
    private readonly KeptResponses _responses;
    private readonly ResponseBodies _bodies;

    public GetKeptResponseHandler(KeptResponses responses, ResponseBodies bodies)
    {
        ArgumentNullException.ThrowIfNull(responses);
        ArgumentNullException.ThrowIfNull(bodies);
        _responses = responses;
        _bodies = bodies;
    }

    public async Task<SylaZa.Contracts.Sending.KeptAnswer?> HandleAsync(GetKeptResponse query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The query's plain Guids are wrapped in their id types here, and no other check is made
        // on them.
        var received = await _responses
            .ReadAsync(new SavedProjectId(query.CollectionId), new RequestId(query.RequestId), cancellationToken)
            .ConfigureAwait(false);
        // The with-expression overwrites these fields after ToContract has run, so Counted sees
        // the finished response.
        return received is null ? null : new SylaZa.Contracts.Sending.KeptAnswer
        {
            Response = ResponseTranslation.Counted(ResponseTranslation.ToContract(received.ToReceived(), _bodies, received.Id) with
            {
                Assertions = [.. received.Assertions.Select(AssertionTranslation.ToContract)],
                Extractions = [.. received.Extractions.Select(ExtractionTranslation.ToContract)],
                KeptId = received.Id,
                Visualization = VisualizationTranslation.ToContract(received.Visualization),
            }),
            ReceivedAt = received.ReceivedAt,
        };
    }
}
