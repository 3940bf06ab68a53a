using Jalronor.Sdk.Desktop.Windows;

namespace SylaZa.Domain.Sessions;

/// <summary>Where each collection's window last stood, so it reopens there.</summary>
public sealed record WindowPlaces
{
    public static WindowPlaces Default { get; } = new();

    /// <summary>The bounds of each collection's window, by the collection's id.</summary>
    public IReadOnlyDictionary<Guid, DesktopWindowBounds> Collections { get; init; } =
        new Dictionary<Guid, DesktopWindowBounds>();

    /// <summary>The place of <paramref name="collection"/>'s window; null when none is kept.</summary>
    public DesktopWindowBounds? Of(Guid collection) =>
        Collections.TryGetValue(collection, out var bounds) ? bounds : null;

    /// <summary>These places with <paramref name="collection"/>'s window at <paramref name="bounds"/>.</summary>
    public WindowPlaces With(Guid collection, DesktopWindowBounds bounds) =>
        new() { Collections = new Dictionary<Guid, DesktopWindowBounds>(Collections) { [collection] = bounds } };

    /// <summary>These places without <paramref name="collection"/>'s; the same places when it has none.</summary>
    public WindowPlaces Without(Guid collection)
    {
        if (!Collections.ContainsKey(collection))
        {
            return this;
        }

        var kept = new Dictionary<Guid, DesktopWindowBounds>(Collections);
        kept.Remove(collection);
        return new() { Collections = kept };
    }

    /// <summary>Two places are equal when they keep the same bounds for the same collections.</summary>
    public bool Equals(WindowPlaces? other) =>
        other is not null
        && Collections.Count == other.Collections.Count
        && Collections.All(place => other.Collections.TryGetValue(place.Key, out var bounds) && bounds == place.Value);

    public override int GetHashCode()
    {
        // Order-free, as Equals is: the places are summed.
        var hash = 0;
        foreach (var place in Collections)
        {
            hash += HashCode.Combine(place.Key, place.Value);
        }

        return hash;
    }
}
