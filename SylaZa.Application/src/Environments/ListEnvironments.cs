using System;
using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Environments;

/// <summary>A collection's environments, ordered by name.</summary>
/// <param name="CollectionId">The collection's id.</param>
public sealed record ListEnvironments(Guid CollectionId) : IQuery<CollectionEnvironments>
{
    /// <summary>Whether the kept secret values are read from the secret store as well.</summary>
    public bool WithSecrets { get; init; }
}
