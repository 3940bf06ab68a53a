using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

/// <summary>Pretty-prints the body's JSON, leaving it untouched when it cannot be read.</summary>
public sealed record FormatJsonBody(string Json) : IQuery<string>;
