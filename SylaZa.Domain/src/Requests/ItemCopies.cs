using Jalronor.Sdk.Application;

namespace SylaZa.Domain.Requests;

/// <summary>The copies a DUPLICATE is making, recorded as it hands them out rather than found by
/// diffing the container afterwards.</summary>
/// <remarks>
/// The top-level copies are recorded as they are taken, since the copies come back in no
/// particular order.
/// </remarks>
public sealed class ItemCopies
{
    private readonly Func<Guid> _newId;
    private readonly List<ItemCopy> _made = [];
    private readonly List<Guid> _tops = [];

    public ItemCopies(Func<Guid> newId)
    {
        ArgumentNullException.ThrowIfNull(newId);
        _newId = newId;
    }

    /// <summary>Every copy made, the nested ones included.</summary>
    public IReadOnlyList<ItemCopy> Made => _made;

    /// <summary>The roots of the copies.</summary>
    public IReadOnlyList<Guid> Tops => _tops;

    /// <summary>Takes the identity of the copy being made, recorded as <paramref name="top"/> when it
    /// is placed at the top level.</summary>
    internal Guid Take(Guid original, bool isFolder, bool top)
    {
        // The id comes from the supplied factory, so each call produces one copy; calling Take
        // twice for the same original records two copies.
        var id = _newId();
        _made.Add(new ItemCopy(original, id, isFolder));
        // Only copies flagged top are listed as roots, so nested copies appear in Made but never
        // in Tops.
        if (top) _tops.Add(id);
        return id;
    }
}

/// <summary>One copy a DUPLICATE made: the id it came from, the id it was given, and what it is.</summary>
public sealed record ItemCopy(Guid Original, Guid Copy, bool IsFolder);
