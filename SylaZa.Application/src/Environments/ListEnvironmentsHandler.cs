/*
 * Lists a collection's environments, reading the values of their secret variables only when asked.
 * HandleAsync reads the collection content from the repository, turns the query's WithSecrets flag
 * into a SecretsOf mode and hands both to ListAsync. For each environment with a secret variable
 * that the mode covers, ListAsync reads its secret blob from the saved project secrets and parses
 * it into values. Each environment is then translated into a contract draft, and the active
 * environment's id is passed through.
 */
namespace SylaZa.Application.Environments;

using SylaZa.Application.Requests;
using SylaZa.Contracts.Environments;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Reads a collection's environments and fills in the values of the
/// secret ones it is asked about.
/// </summary>
internal sealed class ListEnvironmentsHandler(
    ICollectionContentRepository contents, SavedProjectSecrets secrets)
    : Jalronor.Sdk.Application.Handlers.IQueryHandler<ListEnvironments, CollectionEnvironments>
{
    private readonly ICollectionContentRepository _contents = contents ?? throw new ArgumentNullException(nameof(contents));
    private readonly SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));

    /// <inheritdoc />
    public async Task<CollectionEnvironments> HandleAsync(
        ListEnvironments query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var content = (await _contents.ReadAsync(new(query.CollectionId), cancellationToken).ConfigureAwait(false)).Content;
        // The query can only choose Every or None here; InUse is never picked by this handler.
        var of = query.WithSecrets ? SecretsOf.Every : SecretsOf.None;

        return await ListAsync(content, of, _secrets, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Shapes a collection's content into its environments, the values of the secret ones read when asked.</summary>
    internal static async Task<CollectionEnvironments> ListAsync(
        CollectionContent content, SecretsOf of, SavedProjectSecrets secrets, CancellationToken cancellationToken)
    {
        var environments = new List<EnvironmentDraft>(content.Environments.Count);

        foreach (var environment in content.Environments)
        {
            // Stays empty when no secret read happens, so the translation gets no secret values.
            IReadOnlyDictionary<string, string> values = new Dictionary<string, string>();
            var unread = false;
            // Environments with no secret variable never read. Under InUse only the active one
            // reads, and with no active environment none do.
            var wantsSecrets = environment.Variables.Any(variable => variable.Secret)
                && of switch
                {
                    SecretsOf.Every => true,
                    SecretsOf.InUse => content.ActiveEnvironment is { } active && environment.Id == active,
                    _ => false,
                };

            if (wantsSecrets)
            {
                var (ok, raw) = await SecretAccess.ReadAsync(
                    secrets,
                    content.Id,
                    CollectionDetails.EnvironmentSecretOf(environment.Id),
                    cancellationToken).ConfigureAwait(false);

                // A failed read still reaches the translation, flagged unread rather than dropped.
                unread = !ok;
                values = EnvironmentSecrets.Read(raw);
            }
            else if (of == SecretsOf.InUse && environment.Variables.Any(variable => variable.Secret))
            {
                // Under InUse, a non-active environment with secret variables is flagged unread
                // although no read was tried; under None it keeps unread false.
                unread = true;
            }

            environments.Add(EnvironmentTranslation.ToContract(environment, values, unread));
        }

        return new CollectionEnvironments
        {
            Environments = environments,
            ActiveId = content.ActiveEnvironment?.Value,
        };
    }

    /// <summary>How much of the collection's secrets a listing returns.</summary>
    internal enum SecretsOf
    {
        None,
        /// <summary>
        /// Reads secrets only for the collection's active environment.
        /// </summary>
        InUse,
        Every,
    }
}
