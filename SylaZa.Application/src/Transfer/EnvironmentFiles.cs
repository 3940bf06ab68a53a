using System.Collections.Generic;
using System.Linq;

namespace SylaZa.Application.Transfer;

// One parsed .env file as the editor holds it before saving. Two files are
// equal when their names match exactly and their variables match in order.
public sealed record EnvironmentFile
{
    public required string Name { get; init; }

    public IReadOnlyList<EnvironmentFileVariable> Variables { get; init; } =
        System.Array.Empty<EnvironmentFileVariable>();

    /// <summary>
    /// Written out because the generated record equality would compare the list by reference;
    /// SequenceEqual makes order and each variable's Key, Value, Secret and Enabled count.
    /// </summary>
    public bool Equals(EnvironmentFile? other) =>
        other is not null
        && string.Equals(Name, other.Name, System.StringComparison.Ordinal)
        && Variables.SequenceEqual(other.Variables);

    public override int GetHashCode()
    {
        var hash = default(System.HashCode);
        // Ordinal matches Equals, so names differing only in case hash apart like they compare
        // apart.
        hash.Add(Name, System.StringComparer.Ordinal);
        // Each variable adds in order, keeping the hash consistent with the ordered comparison.
        foreach (var variable in Variables)
            hash.Add(variable);
        return hash.ToHashCode();
    }
}

// One variable of an open file.
public sealed record EnvironmentFileVariable
{
    public required string Key { get; init; }

    public required string Value { get; init; }

    public bool Secret { get; init; }

    public bool Enabled { get; init; } = true;
}
