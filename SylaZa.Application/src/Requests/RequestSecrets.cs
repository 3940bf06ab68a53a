using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Application.Requests;

/// <summary>The names under which each request's authentication is kept as a secret.</summary>
public static class RequestSecrets
{
    /// <summary>The name under which the <paramref name="request"/> of the <paramref name="collection"/> keeps its authentication.</summary>
    public static string AuthOf(Domain.Collections.CollectionId collection, Domain.Requests.RequestId request) => $"collection/{collection.ToCanonicalString()}/request/{request.ToCanonicalString()}/auth";
}
