namespace SylaZa.Application.Sending;

using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Commands;

/// <summary>Fetches a GraphQL endpoint's introspected schema for a request draft.</summary>
public sealed record IntrospectGraphQlSchema(
    Guid CollectionId,
    Guid RequestId,
    RequestDraft Draft
) : ICommand<IntrospectionAnswer>;
