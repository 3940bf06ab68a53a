using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.Requests;

/// <summary>Saves one request's draft into its collection's file, the request dialog's save.</summary>
public sealed record SaveRequest(Guid CollectionId, Guid RequestId, RequestDraft Draft) : ICommand<TreeChangeAnswer>;
