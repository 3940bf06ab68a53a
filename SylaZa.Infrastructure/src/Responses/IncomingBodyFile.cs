using SylaZa.Application.Responses;

namespace SylaZa.Infrastructure.Responses;

/// <summary>
/// A response body written, as it is received, to a temporary file of its own; kept by moving that
/// file over the request's body, and otherwise deleted when it is disposed.
/// </summary>
internal sealed class IncomingBodyFile : IIncomingBody
{
    private readonly string _temporary;
    private readonly FileStream _content;

    /// <summary>Creates the temporary, and the folder it is in when there is none yet.</summary>
    /// <param name="temporary">The temporary file; it must not exist yet.</param>
    public IncomingBodyFile(string temporary)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(temporary)!);
        _temporary = temporary;
        _content = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81_920, FileOptions.Asynchronous);
    }

    /// <inheritdoc />
    public Stream Content => _content;

    /// <summary>
    /// Closes the body and moves it over <paramref name="body"/>, in one step, so a reader sees the
    /// old bytes or the new ones.
    /// </summary>
    /// <param name="body">The file the body is kept in.</param>
    public async Task TakeThePlaceOfAsync(string body)
    {
        await _content.DisposeAsync().ConfigureAwait(false);
        File.Move(_temporary, body, overwrite: true);
    }

    /// <summary>Closes the body, and deletes it when it was never moved into place.</summary>
    public async ValueTask DisposeAsync()
    {
        await _content.DisposeAsync().ConfigureAwait(false);
        // After a move the temporary no longer exists, and deleting a missing file is not an error.
        // One that cannot be deleted now is left to the sweep of the next start.
        try { File.Delete(_temporary); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
