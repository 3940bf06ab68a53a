// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The machine's files read straight from its file system, every path being reachable
/// (a console or a host without a sandbox has no roots to keep to).</summary>
public sealed class PlainMachineFiles : IMachineFiles
{
    public Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (Refusal(path, out string full) is { } refusal)
        {
            return Task.FromResult(MachineFileReading<MachineFileInfo>.Refused(refusal));
        }
        return Task.FromResult(MachineFileReading<MachineFileInfo>.Read(new MachineFileInfo(full, new FileInfo(full).Length)));
    }

    public Task<MachineFileReading<MachineFileStream>> OpenReadAsync(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (Refusal(path, out string full) is { } refusal)
        {
            return Task.FromResult(MachineFileReading<MachineFileStream>.Refused(refusal));
        }
        try
        {
            var stream = new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 81920, useAsync: true);
            return Task.FromResult(MachineFileReading<MachineFileStream>.Read(new MachineFileStream(stream, stream.Length)));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(MachineFileReading<MachineFileStream>.Refused(MachineFileRefusal.Missing));
        }
    }

    public async Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken)
    {
        if (Refusal(path, out string full) is { } refusal)
        {
            return MachineFileReading<byte[]>.Refused(refusal);
        }
        try
        {
            return MachineFileReading<byte[]>.Read(await File.ReadAllBytesAsync(full, cancellationToken).ConfigureAwait(false));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return MachineFileReading<byte[]>.Refused(MachineFileRefusal.Missing);
        }
    }

    private static MachineFileRefusal? Refusal(string? path, out string full)
    {
        full = string.Empty;
        if (string.IsNullOrWhiteSpace(path))
        {
            return MachineFileRefusal.Missing;
        }
        try
        {
            full = Path.GetFullPath(path);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return MachineFileRefusal.Missing;
        }
        return File.Exists(full) ? null
            : Directory.Exists(full) ? MachineFileRefusal.NotAFile
            : MachineFileRefusal.Missing;
    }
}
