using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Reads a <c>curl</c> command the user means to import, without keeping anything, so the
/// request it comes to can be confirmed before it is brought in.
/// </summary>
public sealed record ReadCurlCommand(string Text) : IQuery<CurlImport>;
