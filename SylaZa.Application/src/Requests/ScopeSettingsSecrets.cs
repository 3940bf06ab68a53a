using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>
/// Reads the secret values a scope's settings hold.
/// </summary>
/// <remarks>
/// <para>
/// A scope's secret variables sit under a slot of their own.
/// </para>
/// <para>
/// An unreadable slot reads as nothing held, as with the environments' secrets.
/// </para>
/// </remarks>
internal static class ScopeSettingsSecrets
{
    /// <summary>
    /// Whether the scope's slot could be read, and the secret variables of
    /// <paramref name="settings"/> read from it.
    /// </summary>
    public static async Task<(bool Complete, IReadOnlyDictionary<string, string> Secrets)> ReadAsync(
        SavedProjectSecrets secrets,
        SavedProjectId collection,
        FolderId? folder,
        ScopeSettings settings,
        CancellationToken cancellationToken)
    {
        // Without secrets the store is never touched, and the read counts as complete.
        if (!settings.HasSecrets)
        {
            return (true, new Dictionary<string, string>());
        }

        (bool readable, string secret) = await SecretAccess.ReadAsync(secrets, collection, CollectionDetails.ScopeSecretOf(folder), cancellationToken)
            .ConfigureAwait(false);

        // An unreadable slot still hands its empty string to the parser. Only Complete tells an
        // unreadable slot apart from an empty one.
        return (readable, SylaZa.Application.Environments.EnvironmentSecrets.Read(secret));
    }
}
