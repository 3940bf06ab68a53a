/*
 * Builds immutable collection records and checks a new or changed name against the collections
 * already saved. TryCreate and TryRename each parse the raw name, reject it when IsTheSameAs
 * matches another saved collection, then construct the result through Restore. A rename returns a
 * new instance keeping Id, Color and CreatedAt; a new collection gets a fresh identifier and the
 * least-used color.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Collections;

public sealed class Collection : AggregateRoot<CollectionId>
{
    public required CollectionName Name { get; init; }

    public required IdentityColor Color { get; init; }

    public required DateTimeOffset CreatedAt { get; init; }

    public string Initials => Name.Initials;

    public static bool TryCreate(
        string name,
        IReadOnlyCollection<Collection> saved,
        DateTimeOffset createdAt,
        [NotNullWhen(true)] out Collection? created,
        [NotNullWhen(false)] out Error? error)
    {
        ArgumentNullException.ThrowIfNull(saved);

        // Cleared first so the out value is set on every failure path; error comes from TryParse.
        created = null;

        if (!CollectionName.TryParse(name, out var parsed, out error))
        {
            return false;
        }

        if (saved.Any(collection => collection.Name.IsTheSameAs(parsed)))
        {
            error = CollectionErrors.NameTaken();
            return false;
        }

        created = Restore(
            Identifier.New<CollectionId>(),
            parsed,
            LeastUsed(saved),
            createdAt);

        return true;
    }

    public bool TryRename(
        string name,
        IReadOnlyCollection<Collection> saved,
        [NotNullWhen(true)] out Collection? renamed,
        [NotNullWhen(false)] out Error? error)
    {
        ArgumentNullException.ThrowIfNull(saved);

        renamed = null;

        if (!CollectionName.TryParse(name, out var parsed, out error))
        {
            return false;
        }

        // The collection being renamed is skipped, so keeping its current name is not a clash.
        if (saved.Any(collection => collection.Id != Id && collection.Name.IsTheSameAs(parsed)))
        {
            error = CollectionErrors.NameTaken();
            return false;
        }

        renamed = Restore(
            Id,
            parsed,
            Color,
            CreatedAt);

        return true;
    }

    public static Collection Restore(
        CollectionId id,
        CollectionName name,
        IdentityColor color,
        DateTimeOffset createdAt)
    {
        ArgumentNullException.ThrowIfNull(name);

        // No uniqueness check happens here; both Try methods do it before calling.
        return new() { Id = id, Name = name, Color = color, CreatedAt = createdAt };
    }

    /// <summary>
    /// Counts each enum value among saved colors and takes the first lowest in declaration order,
    /// e.g. saved Amber, Amber, Rust gives Olive; empty saved gives Amber.
    /// </summary>
    private static IdentityColor LeastUsed(IReadOnlyCollection<Collection> saved) => Enum
        .GetValues<IdentityColor>()
        .MinBy(color => saved.Count(collection => collection.Color == color));
}
