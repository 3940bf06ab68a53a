using System.Collections.Concurrent;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using TreeItem = Jalronor.Sdk.Ui.Components.Trees.TreeItem;
using SylaZa.Contracts.Transfer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// Lays a comparison out as the groups of the import dialog: one of what a file describes that
/// the active collection does not, one of what the active collection has yet it does not, and one of
/// what both describe differently.
/// </summary>
[NotCountedAsFeature]
public sealed record LayOutSpecificationChanges(
    SpecificationComparison Comparison) : IQuery<SpecificationChangesLayout>
{
    /// <summary>The label of the group of what the file adds.</summary>
    public required string AddedLabel { get; init; }

    /// <summary>The label of the group of what both describe differently.</summary>
    public required string ChangedLabel { get; init; }

    /// <summary>The label of the group of what the active collection has yet the file does not.</summary>
    public required string RemovedLabel { get; init; }

    /// <summary>The boxes of the changes the user ticked and removed since the layout came down.</summary>
    public IReadOnlyList<TransferTreeChange> Changes { get; init; } = [];
}

/// <summary>Lays out a <see cref="LayOutSpecificationChanges" />.</summary>
internal sealed class LayOutSpecificationChangesHandler
    : IQueryHandler<LayOutSpecificationChanges, SpecificationChangesLayout>
{
    /// <summary>The key of the group of what the file adds.</summary>
    internal const string AddedGroup = "group:added";

    /// <summary>The key of the group of what both describe differently.</summary>
    internal const string ChangedGroup = "group:changed";

    /// <summary>The key of the group of what the active collection has yet the file does not.</summary>
    internal const string RemovedGroup = "group:removed";

    /// <summary>A change's key, prefixed so it can never spell a group's.</summary>
    internal const string OperationPrefix = "operation:";

    /// <summary>
    /// Like the import layout, checks and open groups are rebuilt from defaults and the replayed
    /// changes on every call.
    /// </summary>
    public Task<SpecificationChangesLayout> HandleAsync(
        LayOutSpecificationChanges query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Comparison);

        var comparison = query.Comparison;

        // Checked on arrival: what the file adds and changes; what only the active collection has
        // starts unchecked.
        var changed = new HashSet<string>(
            comparison.Added.Concat(comparison.Changed).Select(change => OperationPrefix + change.Key),
            StringComparer.Ordinal);

        // The three groups start open.
        var open = new HashSet<string>(StringComparer.Ordinal) { AddedGroup, ChangedGroup, RemovedGroup };

        foreach (var change in query.Changes)
        {
            // A tick change goes to the checked set, any other to the open set, so a group's key
            // can land among checked keys; Chosen filters those out by prefix.
            change.ApplyTo(change.Checks ? changed : open);
        }

        // The groups always come in the order added, changed, removed, and an empty group still
        // gets its row.
        var rows = new[]
        {
            Group(AddedGroup, query.AddedLabel, comparison.Added, "general/add"),
            Group(ChangedGroup, query.ChangedLabel, comparison.Changed, "vcs/diff"),
            Group(RemovedGroup, query.RemovedLabel, comparison.Removed, "general/remove"),
        };

        // The changed operations by row key; the first one under a key wins.
        var differing = new Dictionary<string, SpecificationChange>(comparison.Changed.Count, StringComparer.Ordinal);
        foreach (var change in comparison.Changed)
        {
            // TryAdd keeps the first change under a duplicate key instead of throwing, matching
            // the one-row-per-key checked set.
            differing.TryAdd(OperationPrefix + change.Key, change);
        }

        return Task.FromResult(new SpecificationChangesLayout
        {
            Rows = TreeRows.Of(rows, open, changed),
            Chosen = changed.Where(key => key.StartsWith(OperationPrefix, StringComparison.Ordinal))
                .Select(key => key[OperationPrefix.Length..])
                .ToHashSet(StringComparer.Ordinal),
            Changed = differing,
        });
    }

    /// <summary>One group's worth of changes, under the group's key and label.</summary>
    private static TreeItem Group(string key, string label, IReadOnlyList<SpecificationChange> changes, string icon) => new()
    {
        Key = key,
        Label = label,
        Icon = icon,
        Children = [.. changes.Select(change => new TreeItem
        {
            Key = OperationPrefix + change.Key,
            Label = change.Name,
            Hint = change.Url,
            Title = change.Url,
            Before = MethodOf(change.Method),
        })],
    };

    /// <summary>The method fragments by name, kept so a row's fragment stays the same one from one
    /// layout to the next.</summary>
    private static readonly ConcurrentDictionary<string, RenderFragment> Methods = new(StringComparer.Ordinal);

    /// <summary>The change's method, coloured as every other place names it: the known ones get
    /// their colours, and one this application has never heard of is carried as it came.</summary>
    private static RenderFragment MethodOf(string method) => Methods.GetOrAdd(method, name =>
    {
        // Names are matched with case kept, so "get" and "GET" make separate entries and only the
        // exact known spelling takes its colour.
        var known = RequestMethod.Known.FirstOrDefault(each => each.Name == name) ?? new RequestMethod { Name = name };
        return builder =>
        {
            // The sequence numbers are fixed literals, so the renderer can diff this fragment's
            // frames from one render to the next.
            builder.OpenComponent<Ui.Components.Requests.RequestMethodText>(0);
            builder.AddComponentParameter(1, nameof(Ui.Components.Requests.RequestMethodText.Method), known);
            builder.AddComponentParameter(2, nameof(Ui.Components.Requests.RequestMethodText.Column), true);
            builder.CloseComponent();
        };
    });
}

/// <summary>
/// What laying a comparison out produced: the tree, the checked operations, and each changed
/// operation by row key for the diffs.
/// </summary>
public sealed record SpecificationChangesLayout
{
    /// <summary>The rows of the three groups and their changes.</summary>
    public required TreeRows Rows { get; init; }

    /// <summary>The keys of the operations that stand checked, without the row prefix.</summary>
    public required IReadOnlySet<string> Chosen { get; init; }

    /// <summary>Each changed operation, by row key.</summary>
    public required IReadOnlyDictionary<string, SpecificationChange> Changed { get; init; }
}
