// Stand-in for the maker's SDK (Jalronor.Sdk.Domain.Ordering), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain.Ordering;

/// <summary>An item kept in order among its siblings by a position that may leave gaps.</summary>
public interface IOrdered
{
    /// <summary>Where the item sits: siblings are ordered by it, lowest first.</summary>
    int Position { get; }

    /// <summary>Moves the item to another position; a negative one throws.</summary>
    void MoveTo(int position);
}
