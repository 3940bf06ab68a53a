/*
 * Bundles a required read-only list of domain collections with an optional MovedAside string,
 * which stays null unless set.
 */
using SylaZa.Domain.Collections;


namespace SylaZa.Application.Collections;

public sealed record StoredCollections
{
    public required IReadOnlyList<Collection> Collections { get; init; }
    public string? MovedAside { get; init; }
}
