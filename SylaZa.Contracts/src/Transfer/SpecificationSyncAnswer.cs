namespace SylaZa.Contracts.Transfer;

/// <summary>
/// What refreshing from a collection's specification did to it.
/// </summary>
public sealed record SpecificationSyncAnswer
{
    /// <summary>
    /// Initializes an answer with nothing carried on it.
    /// </summary>
    public SpecificationSyncAnswer()
    {
        // The lists start empty rather than null, so an answer built without them, a refused one
        // included, still enumerates safely; an object initializer may still replace any of them.
        Changed = [];
        Added = [];
        Removed = [];
        Moved = [];
    }

    /// <summary>Builds an answer in which synchronization could not proceed.</summary>
    /// <param name="refusal">Why it could not.</param>
    /// <returns>The answer.</returns>
    public static SpecificationSyncAnswer Refused(SpecificationSyncRefusal refusal)
    {
        // Only the refusal is set, so every list stays empty and Kept reads false, because Kept is
        // true only while Refusal holds no value.
        return new SpecificationSyncAnswer { Refusal = refusal };
    }

    /// <summary>Why synchronization could not proceed; null when it ran.</summary>
    public SpecificationSyncRefusal? Refusal { get; init; }

    /// <summary>The nodes synchronization changed the declared declaration of.</summary>
    public IReadOnlyList<Guid> Changed { get; init; }

    /// <summary>The nodes synchronization added from the specification.</summary>
    public IReadOnlyList<Guid> Added { get; init; }

    /// <summary>The nodes the specification no longer declares.</summary>
    public IReadOnlyList<Guid> Removed { get; init; }

    /// <summary>The nodes synchronization moved into or out of folders to follow the specification.</summary>
    public IReadOnlyList<Guid> Moved { get; init; }

    /// <summary>True when synchronization ran and kept the nodes the specification no longer declares.</summary>
    public bool Kept => !Refusal.HasValue;
}
