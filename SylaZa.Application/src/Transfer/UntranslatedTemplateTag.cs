/*
 * Pairs a holder with a template tag, and resolves written paths to full paths, rejecting a null
 * path.
 */
namespace SylaZa.Application.Transfer;

public sealed record UntranslatedTemplateTag {
  public required string Holder { get; init; }

  public required string Tag { get; init; }
}

public sealed class WrittenPaths : IRealPaths {
  public string Resolve(string path) {
    ArgumentNullException.ThrowIfNull(path);
    return Path.GetFullPath(path);
  }
}
