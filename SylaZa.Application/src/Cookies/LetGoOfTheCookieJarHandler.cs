/*
 * Defines a command that carries a collection id, and a handler that passes that id, as a
 * SavedProjectId, to CookieJars.LetGoAsync.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Cookies;

/// <summary>
/// Отпустить джарь cookie коллекции.
/// </summary>
[NotCountedAsFeature]
public sealed record LetGoOfTheCookieJar(Guid CollectionId) : ICommand;

internal sealed class LetGoOfTheCookieJarHandler(CookieJars jars) : ICommandHandler<LetGoOfTheCookieJar>
{
    private readonly CookieJars _jars = jars ?? throw new ArgumentNullException(nameof(jars));

    public Task HandleAsync(LetGoOfTheCookieJar command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The store's task is returned without awaiting, so its completion and faults reach the
        // caller unchanged.
        return _jars.LetGoAsync(new SavedProjectId(command.CollectionId), cancellationToken);
    }
}
