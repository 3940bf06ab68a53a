namespace SylaZa.Domain.Settings;

/// <summary>The general settings of the desktop app: the collections whose windows were open, to reopen them.</summary>
public sealed record GeneralSettings
{
    public static GeneralSettings Default { get; } = new();

    /// <summary>The ids of the collections open, in the order their windows were opened.</summary>
    public IReadOnlyList<Guid> OpenCollections { get; init; } = [];

    /// <summary>Two settings are equal when they list the same collections in the same order.</summary>
    public bool Equals(GeneralSettings? other) =>
        other is not null && OpenCollections.SequenceEqual(other.OpenCollections);

    public override int GetHashCode()
    {
        var hash = default(HashCode);
        foreach (var id in OpenCollections)
        {
            hash.Add(id);
        }

        return hash.ToHashCode();
    }
}
