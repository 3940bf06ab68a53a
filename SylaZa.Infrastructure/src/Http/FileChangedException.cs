/*
 * An IOException for a file that changed mid-send, keeping its path.
 */
using System.IO;

namespace SylaZa.Infrastructure.Http;

internal sealed class FileChangedException(string path)
    : IOException($"The file '{path}' changed while it was being sent.")
{
    public string Path { get; } = path;
}
