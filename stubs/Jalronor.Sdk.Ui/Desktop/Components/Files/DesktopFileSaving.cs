// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Ui.Components.Files;

/// <summary>
/// Saves a file on this machine: the window asks for the path in a plain dialog (the app frame
/// shows it), then the content is written there.
/// </summary>
public sealed class DesktopFileSaving
{
    private TaskCompletionSource<string?>? _chosen;

    /// <summary>Raised when the save being asked changes.</summary>
    internal event Action? Changed;

    /// <summary>The save being asked, if any.</summary>
    internal FileSavingAsk? Asking { get; private set; }

    /// <summary>
    /// Asks where to save <paramref name="name"/>, writes it there with <paramref name="write"/> and
    /// answers the path; null when the person cancelled. A write that throws
    /// <see cref="FileSavingRefusedException"/> or fails on the disk is told in the dialog, which stays open.
    /// </summary>
    public async Task<string?> SaveAsync(string name, FileKind kind, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(kind);
        ArgumentNullException.ThrowIfNull(write);
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        Ask(new FileSavingAsk(Path.Combine(folder, name), null));
        try
        {
            while (true)
            {
                var chosen = _chosen = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
                Changed?.Invoke();
                if (await chosen.Task.WaitAsync(cancellationToken).ConfigureAwait(false) is not { } path)
                {
                    return null;
                }

                var refusal = await WriteAsync(path, write, cancellationToken).ConfigureAwait(false);
                if (refusal is null)
                {
                    return path;
                }

                Ask(new FileSavingAsk(path, refusal));
            }
        }
        finally
        {
            _chosen = null;
            Asking = null;
            Changed?.Invoke();
        }
    }

    /// <summary>The dialog's answer: the path typed, or null to cancel.</summary>
    internal void Choose(string? path) => _chosen?.TrySetResult(path);

    private void Ask(FileSavingAsk ask) => Asking = ask;

    private static async Task<string?> WriteAsync(string path, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
        {
            return "Type a full path on this machine.";
        }

        if (Path.GetDirectoryName(path) is not { } folder || !Directory.Exists(folder))
        {
            return $"The folder {Path.GetDirectoryName(path)} does not exist.";
        }

        try
        {
            await using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            {
                await write(stream, cancellationToken).ConfigureAwait(false);
            }

            return null;
        }
        catch (FileSavingRefusedException refused)
        {
            TryDelete(path);
            return refused.Message;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            TryDelete(path);
            return exception.Message;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}

/// <summary>A save being asked: the path offered and why the last try was refused.</summary>
internal sealed record FileSavingAsk(string Path, string? Refusal);

/// <summary>Thrown by a save's writer to refuse the save with words to show.</summary>
public sealed class FileSavingRefusedException(string message) : Exception(message);
