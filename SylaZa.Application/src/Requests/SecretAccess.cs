using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>
/// Reads and writes this application's backend-stored secrets through the store's
/// <c>SavedProjectSecrets</c>.
/// </summary>
/// <remarks>
/// <para>
/// An unreadable slot counts as holding nothing; a write or a delete that could not
/// be made reports the failure, which the caller turns into feedback.
/// </para>
/// </remarks>
internal static class SecretAccess
{
    /// <summary>
    /// The value of <paramref name="name"/> under a collection, with whether it could
    /// be read; an unreadable slot answers the empty value.
    /// </summary>
    public static async Task<(bool Readable, string Secret)> ReadAsync(SavedProjectSecrets secrets, SavedProjectId collection, string name, CancellationToken cancellationToken)
    {
        try
        {
            // A null from the store reads as an empty value that could be read. Only a thrown
            // failure makes the slot unreadable.
            string? secret = await secrets.ReadAsync(collection, name, cancellationToken).ConfigureAwait(false);
            return (true, secret ?? string.Empty);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Cancellation is kept out by the filter, so it still propagates instead of reading as
            // empty.
            return (false, string.Empty);
        }
    }

    /// <summary>
    /// Whether <paramref name="secret"/> was written under <paramref name="name"/> of a
    /// collection.
    /// </summary>
    public static Task<bool> WriteAsync(SavedProjectSecrets secrets, SavedProjectId collection, string name, string secret, CancellationToken cancellationToken) =>
        SucceedsAsync(() => secrets.WriteAsync(collection, name, secret, cancellationToken));

    /// <summary>
    /// Whether <paramref name="name"/> was deleted from a collection's secrets.
    /// </summary>
    public static Task<bool> DeleteAsync(SavedProjectSecrets secrets, SavedProjectId collection, string name, CancellationToken cancellationToken) =>
        SucceedsAsync(() => secrets.DeleteAsync(collection, name, cancellationToken));

    /// <summary>
    /// Turns any failure but cancellation into false, and no detail of the failure is kept.
    /// </summary>
    private static async Task<bool> SucceedsAsync(Func<Task> access)
    {
        try
        {
            // The access is started here, so a failure thrown before its task exists is caught as
            // well.
            await access().ConfigureAwait(false);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return false;
        }
    }
}
