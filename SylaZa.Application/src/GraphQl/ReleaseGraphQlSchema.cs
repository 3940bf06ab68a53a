using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// Drops the schema held read for a request; the one on disk stays.
/// </summary>
[NotCountedAsFeature]
public sealed record ReleaseGraphQlSchema(Guid CollectionId, Guid RequestId) : ICommand;

/// <summary>
/// Drops the schema held read for a request.
/// </summary>
/// <param name="schemas">What holds them.</param>
internal sealed class ReleaseGraphQlSchemaHandler(GraphQlSchemas schemas) :
    ICommandHandler<ReleaseGraphQlSchema>
{
    /// <summary>
    /// The handler can be built only with a schemas instance, so HandleAsync never checks for one.
    /// </summary>
    private readonly GraphQlSchemas _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));

    /// <summary>
    /// Releases what the command asks to.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    /// <returns>Once it is released.</returns>
    public Task HandleAsync(ReleaseGraphQlSchema command, CancellationToken cancellationToken)
    {
        // Release removes only what is held read; nothing on disk changes, so there is nothing to
        // wait for.
        ArgumentNullException.ThrowIfNull(command);
        _schemas.Release(new SavedProjectId(command.CollectionId), new(command.RequestId));
        // Releasing a request that holds nothing does nothing and still completes.
        return Task.CompletedTask;
    }
}
