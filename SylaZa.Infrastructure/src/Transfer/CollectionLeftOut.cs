namespace SylaZa.Infrastructure.Transfer;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SylaZa.Contracts.Transfer;

/// <summary>
/// What the conversion did not turn into a collection file: one counter per kind the
/// result panel reports, listed in the kinds' declared order.
/// </summary>
internal sealed class CollectionLeftOut
{
    private readonly Dictionary<CollectionImportOmissionKind, int> _counts = [];

    public void Add(CollectionImportOmissionKind kind, int count = 1)
    {
        if (count > 0)
        {
            // Counts add up per kind, so reporting the same kind twice gives one entry with the
            // sum; zero or negative counts leave no entry.
            _counts[kind] = _counts.GetValueOrDefault(kind) + count;
        }
    }

    /// <summary>
    /// Counts what a Postman collection, folder or request carries that no collection file keeps:
    /// each of its protocol profile behaviours, and each example response saved with it.
    /// </summary>
    public void Count(JsonElement holder)
    {
        if (holder.Property("protocolProfileBehavior") is { ValueKind: JsonValueKind.Object } behaviors)
        {
            Add(CollectionImportOmissionKind.ProtocolProfileBehaviors, behaviors.EnumerateObject().Count());
        }

        Add(CollectionImportOmissionKind.Examples, holder.Array("response").Count());
    }

    /// <summary>
    /// Kinds never added are left out, and the order follows the enum declaration, not the order of
    /// the calls.
    /// </summary>
    public IReadOnlyList<CollectionImportOmission> Counted =>
        [.. Enum.GetValues<CollectionImportOmissionKind>().Where(_counts.ContainsKey).Select(kind => new CollectionImportOmission { Kind = kind, Count = _counts[kind] })];
}
