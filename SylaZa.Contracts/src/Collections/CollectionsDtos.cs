using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Contracts.Collections;

/// <summary>The answer to a collection lookup: the collection found, or the reason it was refused.</summary>
public sealed record CollectionAnswer
{
    /// <summary>The collection found, or <c>null</c> when refused.</summary>
    public CollectionSummary? Collection { get; init; }

    /// <summary>Why the lookup was refused, or <c>null</c> when the collection was found.</summary>
    public CollectionRefusal? Refusal { get; init; }

    /// <summary>The collection was found.</summary>
    public static CollectionAnswer Found(CollectionSummary collection)
    {
        // A null collection would give an answer with both Collection and Refusal null, which
        // reads as neither found nor refused. Throwing ArgumentNullException here makes every
        // Found answer carry its collection.
        ArgumentNullException.ThrowIfNull(collection);
        // Refusal is left null, so a found answer has exactly one of the two properties set, and
        // callers can tell the outcomes apart by which one is non-null. Both properties are
        // init-only, so this instance keeps that pairing once built.
        return new() { Collection = collection };
    }

    /// <summary>The lookup was refused.</summary>
    public static CollectionAnswer Refused(CollectionRefusal refusal) => new() { Refusal = refusal };
}

/// <summary>The answer to a collection change: applied, or refused with a reason.</summary>
public sealed record CollectionChangeAnswer
{
    /// <summary>Why the change was refused, or <c>null</c> when it was applied.</summary>
    public CollectionRefusal? Refusal { get; init; }

    /// <summary>Whether the change was applied.</summary>
    public bool Changed => Refusal is null;

    /// <summary>Change applied.</summary>
    public static CollectionChangeAnswer Done() => new();

    /// <summary>The change was refused.</summary>
    public static CollectionChangeAnswer Refused(CollectionRefusal refusal) => new() { Refusal = refusal };
}

/// <summary>One saved collection as listed.</summary>
public sealed record CollectionSummary
{
    /// <summary>The collection's id.</summary>
    public required Guid Id { get; init; }

    /// <summary>The collection's name.</summary>
    public required string Name { get; init; }

    /// <summary>The initials shown for the collection.</summary>
    public required string Initials { get; init; }

    /// <summary>The colour the collection is drawn in.</summary>
    public required IdentityColor Color { get; init; }

    /// <summary>The colour the user chose, or <c>null</c> when none was chosen.</summary>
    public IdentityColor? ChosenColor { get; init; }

    /// <summary>The number of requests in the collection.</summary>
    public required int Requests { get; init; }
}

/// <summary>The answer to creating a collection: the new id, or the reason it was refused.</summary>
public sealed record NewCollectionAnswer
{
    /// <summary>The new collection's id, or <c>null</c> when refused.</summary>
    public Guid? CreatedId { get; init; }

    /// <summary>Why the creation was refused, or <c>null</c> when it succeeded.</summary>
    public CollectionRefusal? Refusal { get; init; }

    /// <summary>The collection was created.</summary>
    public static NewCollectionAnswer Created(Guid id) => new() { CreatedId = id };

    /// <summary>The creation was refused.</summary>
    public static NewCollectionAnswer Refused(CollectionRefusal refusal) => new() { Refusal = refusal };
}

/// <summary>The saved collections.</summary>
public sealed record SavedCollections
{
    /// <summary>Every saved collection.</summary>
    public required IReadOnlyList<CollectionSummary> Collections { get; init; }

    /// <summary>Where an unreadable file was moved to, or <c>null</c> when none was.</summary>
    public string? UnreadableFileMovedTo { get; init; }
}

/// <summary>A change to the saved collections.</summary>
public sealed record SavedCollectionsChanged
{
    /// <summary>The saved collections after the change.</summary>
    public SavedCollections? Saved { get; set; }

    /// <summary>The id of the removed collection, or <c>null</c> when none was removed.</summary>
    public Guid? Removed { get; init; }
}
