// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Asks the person for a file of the machine to open, offering <paramref name="Kinds"/>;
/// answers its full path, or null when the pick was cancelled. The machine the app runs on answers it.</summary>
public sealed record PickFileToOpen(IReadOnlyList<FileKind> Kinds) : IQuery<string?>;
