// Stand-in for the maker's SDK (Jalronor.Sdk.Domain.Ordering), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain.Ordering;

/// <summary>
/// Positions for siblings kept sparsely, a <see cref="Gap"/> apart, so that an item placed between two others
/// usually takes the middle of the gap without moving anyone. Only when no position is left between two siblings
/// are they all spaced out again. The lists given are the siblings in their order, lowest position first.
/// </summary>
public static class SparseOrder<T>
    where T : IOrdered
{
    /// <summary>The distance left between siblings placed at the end or spaced out again.</summary>
    public const int Gap = 1024;

    /// <summary>The position after the last of <paramref name="ordered"/>.</summary>
    public static int AtTheEndOf(IReadOnlyList<T> ordered)
    {
        ArgumentNullException.ThrowIfNull(ordered);
        if (ordered.Count == 0)
        {
            return Gap;
        }

        if (ordered[^1].Position > int.MaxValue - Gap)
        {
            SpaceOut(ordered);
        }

        return ordered[^1].Position + Gap;
    }

    /// <summary>
    /// The position between the item at <paramref name="index"/> and the next one; an index of -1 stands for
    /// the slot before the first, and the last index for the slot after the last.
    /// </summary>
    public static int PlaceAfter(IReadOnlyList<T> ordered, int index)
    {
        ArgumentNullException.ThrowIfNull(ordered);
        ArgumentOutOfRangeException.ThrowIfLessThan(index, -1);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, ordered.Count == 0 ? 0 : ordered.Count);
        if (index == ordered.Count - 1)
        {
            return AtTheEndOf(ordered);
        }

        if (Between(ordered, index) is { } free)
        {
            return free;
        }

        SpaceOut(ordered);
        return Between(ordered, index)!.Value;
    }

    /// <summary>The index of the first of <paramref name="ordered"/> that <paramref name="match"/> picks, or -1.</summary>
    public static int IndexOf(IReadOnlyList<T> ordered, Func<T, bool> match)
    {
        ArgumentNullException.ThrowIfNull(ordered);
        ArgumentNullException.ThrowIfNull(match);
        for (var index = 0; index < ordered.Count; index++)
        {
            if (match(ordered[index]))
            {
                return index;
            }
        }

        return -1;
    }

    private static int? Between(IReadOnlyList<T> ordered, int index)
    {
        long lower = index < 0 ? -1 : ordered[index].Position;
        long upper = ordered[index + 1].Position;
        return upper - lower >= 2 ? (int)(lower + ((upper - lower) / 2)) : null;
    }

    private static void SpaceOut(IReadOnlyList<T> ordered)
    {
        for (var index = 0; index < ordered.Count; index++)
        {
            ordered[index].MoveTo((index + 1) * Gap);
        }
    }
}
