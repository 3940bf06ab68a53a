using SylaZa.Application.Layout;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;

/// <summary>
/// A responder that takes away the arrangement of the windows of a <see cref="CollectionDetails"/> when it is removed.
/// </summary>
/// <remarks>
/// Those windows are gone now, so the cascades that were only working to remember where they stood
/// are only working at storing the nothing they say.
/// </remarks>
internal sealed class ForgetTheArrangementOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly ICommandHandler<ForgetWindowArrangement> _forget;

    /// <summary>
    /// Initializes a new instance of the <see cref="ForgetTheArrangementOfARemovedCollection"/> class.
    /// </summary>
    /// <param name="forget">The command that takes away a recorded window arrangement.</param>
    public ForgetTheArrangementOfARemovedCollection(ICommandHandler<ForgetWindowArrangement> forget)
    {
        ArgumentNullException.ThrowIfNull(forget);
        _forget = forget;
    }

    /// <inheritdoc />
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        // The scope comes from the removed collection's identifier, so only that collection's
        // window arrangement is forgotten. The task is returned unawaited, so failures reach
        // whoever raised the event.
        return _forget.HandleAsync(new(RenromexWindowLayout.ScopeOf(domainEvent.Id.Value)), cancellationToken);
    }
}
