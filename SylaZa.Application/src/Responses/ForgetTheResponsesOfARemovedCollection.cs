/*
 * Removes every kept response of a saved project when a SavedProjectRemoved event arrives, by
 * passing the event's Id to KeptResponses.ForgetAsync.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Responses;

/// <summary>When a collection goes, every kept answer it holds goes with it.</summary>
internal sealed class ForgetTheResponsesOfARemovedCollection
    : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly KeptResponses _responses;

    public ForgetTheResponsesOfARemovedCollection(KeptResponses responses)
    {
        ArgumentNullException.ThrowIfNull(responses);
        _responses = responses;
    }

    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        // The forget task is returned without awaiting it, so the removal is complete only once
        // the caller awaits this task.
        return _responses.ForgetAsync(domainEvent.Id, cancellationToken);
    }
}
