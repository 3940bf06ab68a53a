using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Environments;

/// <summary>
/// The globals' kept copy of secret values — the globals' own slot in the app's <see cref="ISecretStore"/>.
/// </summary>
internal static class GlobalSecrets
{
    /// <summary>The kept copy, with whether it could be read; an empty string when it isn't there.</summary>
    /// <param name="store">The app's secret store.</param>
    /// <param name="cancellationToken">Carried through.</param>
    public static async Task<(bool Read, string Kept)> ReadAsync(ISecretStore store, CancellationToken cancellationToken)
    {
        // Read, write and delete all use the same "globals" slot name, which must stay identical
        // across them.
        try
        {
            var kept = await store.ReadAsync("globals", cancellationToken).ConfigureAwait(false);
            // A null from the store means no copy and becomes an empty string, which
            // EnvironmentSecrets.Read turns into an empty map.
            return (true, kept ?? string.Empty);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Any failure except cancellation becomes an unread result; cancellation still
            // propagates to the caller.
            return (false, string.Empty);
        }
    }

    /// <summary>Whether the kept copy is written — <see langword="false"/> on any storage failure.</summary>
    /// <param name="store">The store.</param>
    /// <param name="kept">The copy's new text.</param>
    /// <param name="cancellationToken">Carried through.</param>
    public static async Task<bool> WriteAsync(ISecretStore store, string kept, CancellationToken cancellationToken) =>
        await SucceedsAsync(() => store.WriteAsync("globals", kept, cancellationToken)).ConfigureAwait(false);

    /// <summary>Whether the kept copy is deleted — <see langword="false"/> on any storage failure.</summary>
    /// <param name="store">The store.</param>
    /// <param name="cancellationToken">Carried through.</param>
    public static async Task<bool> DeleteAsync(ISecretStore store, CancellationToken cancellationToken) =>
        await SucceedsAsync(() => store.DeleteAsync("globals", cancellationToken)).ConfigureAwait(false);

    /// <summary>
    /// Write and delete share this rule: a storage failure becomes false, and cancellation is
    /// rethrown rather than swallowed.
    /// </summary>
    private static async Task<bool> SucceedsAsync(Func<Task> access)
    {
        try
        {
            await access().ConfigureAwait(false);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return false;
        }
    }
}
