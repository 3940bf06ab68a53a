using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Cookies;

/// <summary>
/// Forgets a collection's cookie jar when the collection is removed from the saved projects.
/// </summary>
/// <remarks>
/// The collection's <see cref="SavedProjectId"/> is what its cookie jar rests under too.
/// </remarks>
internal sealed class ForgetTheCookiesOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly CookieJars _jars;

    /// <summary>
    /// Initializes a new instance of the <see cref="ForgetTheCookiesOfARemovedCollection"/> class.
    /// </summary>
    /// <param name="jars">The cookie jars.</param>
    public ForgetTheCookiesOfARemovedCollection(CookieJars jars)
    {
        ArgumentNullException.ThrowIfNull(jars);

        _jars = jars;
    }

    /// <inheritdoc/>
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);

        // The task is returned as is, so a failure from the store reaches whoever dispatched the
        // event. Both the open copy and the stored jar go.
        return _jars.ForgetAsync(domainEvent.Id, cancellationToken);
    }
}
