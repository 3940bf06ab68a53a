using SylaZa.Domain.History;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.History;

/// <summary>The registration of this application's send history.</summary>
public static class RenromexHistory
{
    /// <summary>The name the history is kept under.</summary>
    public const string Name = "sends";

    /// <summary>What a collection's history keeps, the oldest forgotten above it.</summary>
    public const int MaxPerCollection = 200;

    /// <summary>The scope one collection stands under, its own identifier as text.</summary>
    public static string ScopeOf(Guid collection) => collection.ToString("D");

    /// <summary>The registration for the history's file and store, read by its
    /// search text, a scope keeps its newest.</summary>
    public static HistoryOptions<SentRequest> Options { get; } = new()
    {
        MaxPerScope = MaxPerCollection,
        SearchText = sent => sent.SearchText,
    };
}

/// <summary>When a collection is removed, the history it kept is removed with it.</summary>
internal sealed class ForgetTheHistoryOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly IDispatcher _dispatcher;

    public ForgetTheHistoryOfARemovedCollection(IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);

        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Runs for every removed saved project, with its identifier taken as the collection's scope.
    /// </summary>
    public async Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);

        // A history that will not be written does not take the removal of the
        // collection down with it.
        try
        {
            await _dispatcher
                .SendAsync(
                    new ForgetHistoryScope(RenromexHistory.Name, RenromexHistory.ScopeOf(domainEvent.Id.Value)),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
