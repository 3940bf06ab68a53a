// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The secrets saved projects keep in the secret store, each under a name of its project:
/// the store's key is <c>prefix/project-id/name</c>.</summary>
public sealed class SavedProjectSecrets
{
    private readonly ISecretStore _store;

    public SavedProjectSecrets(ISecretStore store, string keyPrefix)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentException.ThrowIfNullOrWhiteSpace(keyPrefix);
        _store = store;
        KeyPrefix = keyPrefix;
    }

    /// <summary>What every key of these projects starts with: the kind of project.</summary>
    public string KeyPrefix { get; }

    /// <summary>The secret store's key of the secret <paramref name="name"/> of <paramref name="project"/>.</summary>
    public string KeyOf(SavedProjectId project, string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        return $"{KeyPrefix}/{project.ToCanonicalString()}/{name}";
    }

    /// <summary>The secret; null when none is kept.</summary>
    public Task<string?> ReadAsync(SavedProjectId project, string name, CancellationToken cancellationToken) =>
        _store.ReadAsync(KeyOf(project, name), cancellationToken);

    public Task WriteAsync(SavedProjectId project, string name, string secret, CancellationToken cancellationToken) =>
        _store.WriteAsync(KeyOf(project, name), secret, cancellationToken);

    public Task DeleteAsync(SavedProjectId project, string name, CancellationToken cancellationToken) =>
        _store.DeleteAsync(KeyOf(project, name), cancellationToken);

    /// <summary>Copies the secrets named <paramref name="names"/> of one project to another; a name with none kept is skipped.</summary>
    internal async Task CopyAsync(SavedProjectId from, SavedProjectId to, IEnumerable<string> names, CancellationToken cancellationToken)
    {
        foreach (string name in names)
        {
            if (await ReadAsync(from, name, cancellationToken).ConfigureAwait(false) is { } secret)
            {
                await WriteAsync(to, name, secret, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>Deletes the secrets named <paramref name="names"/> of a project, as many as can be;
    /// a secret that cannot be deleted stays behind in the store.</summary>
    internal async Task ForgetAsync(SavedProjectId project, IEnumerable<string> names, CancellationToken cancellationToken)
    {
        foreach (string name in names)
        {
            try
            {
                await DeleteAsync(project, name, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // The project is gone either way; the secret is only left over.
            }
        }
    }
}
