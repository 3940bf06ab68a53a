using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.Transfer;

/// <summary>The command of a collection import a presenter already read. The
/// presenter owns the bytes and hands the agreed representation over, with
/// an optional name for the import. The answer carries the outcome of the
/// import.</summary>
public sealed record ImportCollection(ImportedCollection Read, string? Name) : ICommand<CollectionImportAnswer>;
