using SylaZa.Contracts.GraphQl;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// How to complete what is being written in a GraphQL body.
/// </summary>
/// <param name="Query">Everything written, first line to last.</param>
/// <param name="At">Where in it the cursor is.</param>
/// <param name="CollectionId">The collection the request lives in.</param>
/// <param name="RequestId">The request.</param>
public sealed record SuggestGraphQl(
    string Query, GraphQlPosition At, Guid CollectionId, Guid RequestId
) : IQuery<GraphQlSuggestions>;
