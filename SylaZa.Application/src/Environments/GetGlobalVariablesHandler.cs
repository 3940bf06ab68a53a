/*
 * Builds the globals editor's draft. It reads the stored globals through the repository. Only when
 * the query asks for secrets and the stored globals report having some does it read the globals'
 * slot in the secret store and parse it into a name-to-value map. A failed store read leaves the
 * map empty and sets SecretsUnread. Each secret variable's draft value comes from that map, and
 * the other values come from storage.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Environments;

/// <summary>Handles <see cref="GetGlobalVariables"/>.</summary>
internal sealed class GetGlobalVariablesHandler : IQueryHandler<GetGlobalVariables, GlobalVariablesDraft>
{
    private readonly IGlobalVariablesRepository _globals;
    private readonly ISecretStore _secrets;

    /// <summary>Creates the handler.</summary>
    /// <param name="globals">The repository the globals are read through.</param>
    /// <param name="secrets">The app's secret store, from which <see cref="GetGlobalVariables.WithSecrets"/> reads the values.</param>
    public GetGlobalVariablesHandler(IGlobalVariablesRepository globals, ISecretStore secrets)
    {
        ArgumentNullException.ThrowIfNull(globals);
        ArgumentNullException.ThrowIfNull(secrets);
        _globals = globals;
        _secrets = secrets;
    }

    /// <inheritdoc/>
    public async Task<GlobalVariablesDraft> HandleAsync(GetGlobalVariables query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var stored = await _globals.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Starts empty, so secret variables get empty values when secrets aren't asked for or none
        // are stored.
        var values = (IReadOnlyDictionary<string, string>)new Dictionary<string, string>();
        var secretsUnread = false;
        if (query.WithSecrets && stored.Globals.HasSecrets)
        {
            var (read, kept) = await GlobalSecrets.ReadAsync(_secrets, cancellationToken).ConfigureAwait(false);
            // Read is false only when the store threw; a missing slot still counts as read, with
            // empty text.
            secretsUnread = !read;
            values = EnvironmentSecrets.Read(kept);
        }
        return new GlobalVariablesDraft
        {
            Variables = EnvironmentTranslation.VariablesToContract(stored.Globals.Variables, values),
            SecretsUnread = secretsUnread,
            MovedAside = stored.MovedAside,
        };
    }
}
