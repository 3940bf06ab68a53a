using SylaZa.Application.GraphQl;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;

/// <summary>
/// A responder that takes away the GraphQL schemas a requested <see cref="SylaZa.Domain.Collections.Collection"/>
/// read in when that collection is removed.
/// </summary>
internal sealed class ForgetTheGraphQlSchemasOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly GraphQlSchemas _schemas;

    /// <summary>
    /// Initializes a new instance of the <see cref="ForgetTheGraphQlSchemasOfARemovedCollection"/> class.
    /// </summary>
    /// <param name="schemas">The GraphQL schemas of the requested targets.</param>
    public ForgetTheGraphQlSchemasOfARemovedCollection(GraphQlSchemas schemas)
    {
        ArgumentNullException.ThrowIfNull(schemas);
        _schemas = schemas;
    }

    /// <inheritdoc />
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        // Every schema kept under the removed collection's identifier goes at once; any failure of
        // the forget passes up to whoever raised the event.
        return _schemas.ForgetAllAsync(domainEvent.Id, cancellationToken);
    }
}
