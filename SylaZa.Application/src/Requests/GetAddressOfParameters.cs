using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

/// <summary>The whole address of a request once its parameters are written out.</summary>
public sealed record GetAddressOfParameters(string Url, IReadOnlyList<RequestRow> Parameters) : IQuery<string>;
