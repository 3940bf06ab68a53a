// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui), not to be had: written from its callers.
// The machine's file picker is a plain dialog in the window's page, where the person gives the path
// of a file on this machine.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Maui.Files;

/// <summary>The window's file pick under way: what it asks for, and why the last path given was refused.</summary>
internal sealed record FilePickingAsk(IReadOnlyList<FileKind> Kinds, string? Refusal = null);

/// <summary>A window's file picks, answered by the dialog its page shows while one is asked.</summary>
internal sealed class MachineFilePicking
{
    private readonly Lock _gate = new();
    private TaskCompletionSource<string?>? _answer;

    /// <summary>Raised when a pick is asked, refused or answered.</summary>
    public event Action? Changed;

    /// <summary>The pick asked now; null when none is.</summary>
    public FilePickingAsk? Asking { get; private set; }

    /// <summary>Asks for a file of one of <paramref name="kinds"/>; its full path, or null when cancelled.
    /// A pick asked while another is open cancels that one.</summary>
    public async Task<string?> PickAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kinds);
        var answer = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        TaskCompletionSource<string?>? before;
        lock (_gate)
        {
            before = _answer;
            _answer = answer;
            Asking = new FilePickingAsk(kinds);
        }
        before?.TrySetResult(null);
        Changed?.Invoke();

        await using (cancellationToken.Register(() => End(answer, null)))
        {
            return await answer.Task.ConfigureAwait(false);
        }
    }

    /// <summary>Answers the pick with <paramref name="path"/>, or cancels it with null. A path naming no
    /// file, or a file of no kind asked for, is refused and the pick stays open.</summary>
    public void Choose(string? path)
    {
        TaskCompletionSource<string?>? answer;
        FilePickingAsk? asking;
        lock (_gate)
        {
            answer = _answer;
            asking = Asking;
        }
        if (answer is null || asking is null)
        {
            return;
        }
        if (path is null)
        {
            End(answer, null);
            return;
        }

        string? refusal = RefusalOf(path, asking.Kinds, out string full);
        if (refusal is not null)
        {
            lock (_gate)
            {
                if (ReferenceEquals(_answer, answer))
                {
                    Asking = asking with { Refusal = refusal };
                }
            }
            Changed?.Invoke();
            return;
        }
        End(answer, full);
    }

    private void End(TaskCompletionSource<string?> answer, string? path)
    {
        lock (_gate)
        {
            if (!ReferenceEquals(_answer, answer))
            {
                return;
            }
            _answer = null;
            Asking = null;
        }
        answer.TrySetResult(path);
        Changed?.Invoke();
    }

    private static string? RefusalOf(string path, IReadOnlyList<FileKind> kinds, out string full)
    {
        full = string.Empty;
        try
        {
            full = Path.GetFullPath(path.Trim());
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return "That is not a path on this machine.";
        }
        if (!File.Exists(full))
        {
            return "No file is at that path.";
        }
        string name = full;
        return kinds.Count == 0 || kinds.Any(kind => kind.Takes(name)) ? null
            : "That file is not of a kind asked for.";
    }
}

internal sealed class PickFileToOpenHandler(MachineFilePicking picking) : IQueryHandler<PickFileToOpen, string?>
{
    public Task<string?> HandleAsync(PickFileToOpen query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return picking.PickAsync(query.Kinds, cancellationToken);
    }
}
