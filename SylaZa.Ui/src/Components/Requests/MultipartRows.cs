using System.Linq;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Forms;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The shared Name column versus the core's part fields (Kind, ContentType),
/// translated once. The form folds kind and content type into the value as the
/// highlighter's sigils; the grid keeps them apart.
/// </summary>
internal static class MultipartRows
{
    /// <summary>
    /// What the grid shows, from the core's parts. The description travels
    /// with the slot rather than being invented here.
    /// </summary>
    public static IReadOnlyList<KeyValueRow> ToTable(IEnumerable<MultipartRow> rows)
    {
        return [.. rows.Select(row => new KeyValueRow
        {
            Name = row.Name,
            Value = row.Value,
            Enabled = row.Enabled,
            Description = row.Description,
            Kind = row.Kind == MultipartRowKind.File ? KeyValueRowKind.File : KeyValueRowKind.Text
        })];
    }

    /// <summary>
    /// What the codec formats. Kind and content type return to where the
    /// core keeps them: on the part they belong to.
    /// </summary>
    public static IReadOnlyList<MultipartRow> ToRequest(IReadOnlyList<KeyValueRow> pairs, IReadOnlyList<MultipartRow> before)
    {
        // Each earlier part can lend its content type to at most one new row; taken records which
        // ones are used.
        var taken = new bool[before.Count];
        var byKindValue = new Dictionary<(MultipartRowKind, string), Queue<int>>();
        var byKindValueName = new Dictionary<(MultipartRowKind, string, string), Queue<int>>();
        var textByName = new Dictionary<string, Queue<int>>(StringComparer.Ordinal);
        // Queues keep indices in their original order, so duplicate rows are matched first to
        // first.
        for (var index = 0; index < before.Count; index++)
        {
            var part = before[index];
            QueueOf(byKindValue, (part.Kind, part.Value)).Enqueue(index);
            QueueOf(byKindValueName, (part.Kind, part.Value, part.Name)).Enqueue(index);
            if (part.Kind == MultipartRowKind.Text) QueueOf(textByName, part.Name).Enqueue(index);
        }

        var rows = new MultipartRow[pairs.Count];
        var source = new int[pairs.Count];
        for (var index = 0; index < rows.Length; index++)
        {
            var pair = pairs[index];
            rows[index] = new MultipartRow
            {
                Name = pair.Name,
                Value = pair.Value ?? string.Empty,
                Enabled = pair.Enabled,
                Description = pair.Description,
                Kind = pair.Kind == KeyValueRowKind.File ? MultipartRowKind.File : MultipartRowKind.Text
            };
            var row = rows[index];
            // The closest match is tried first: same kind, value and name; failing that, same kind
            // and value, which keeps the content type when a row is renamed.
            source[index] = Take(byKindValueName.GetValueOrDefault((row.Kind, row.Value, row.Name)), taken);
            if (source[index] < 0) source[index] = Take(byKindValue.GetValueOrDefault((row.Kind, row.Value)), taken);
        }
        // Matching by name alone runs only after every row has had its exact and value match, so a
        // value edit in one row cannot take a part another row matches more closely; file rows
        // never match by name alone.
        for (var index = 0; index < rows.Length; index++)
            if (source[index] < 0 && rows[index].Kind == MultipartRowKind.Text)
                source[index] = Take(textByName.GetValueOrDefault(rows[index].Name), taken);

        // Only the content type is carried over; everything else comes from the grid, and a row
        // with no match keeps the default content type.
        for (var index = 0; index < rows.Length; index++)
            if (source[index] >= 0) rows[index] = rows[index] with { ContentType = before[source[index]].ContentType };
        return rows;
    }

    private static Queue<int> QueueOf<TKey>(Dictionary<TKey, Queue<int>> queues, TKey key)
    {
        if (!queues.TryGetValue(key, out var queue)) queues[key] = queue = new Queue<int>();
        return queue;
    }

    private static int Take(Queue<int> queue, bool[] taken)
    {
        // Indices already taken through another queue are dropped as they are met; a null or
        // exhausted queue gives -1.
        while (queue != null && queue.Count > 0)
        {
            var index = queue.Dequeue();
            if (!taken[index])
            {
                taken[index] = true;
                return index;
            }
        }

        return -1;
    }
}
