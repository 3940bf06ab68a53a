// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The files of the machine the app runs on, read by their paths.</summary>
public interface IMachineFiles
{
    /// <summary>What is known of the file at <paramref name="path"/> without reading it.</summary>
    Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken);

    /// <summary>The file at <paramref name="path"/>, opened for reading; the caller disposes it.</summary>
    Task<MachineFileReading<MachineFileStream>> OpenReadAsync(string path, CancellationToken cancellationToken);

    /// <summary>Every byte of the file at <paramref name="path"/>.</summary>
    Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken);
}
