using SylaZa.Application.Transfer;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// Lays an imported collection out as change rows, against what the workspace holds now.
/// </summary>
[NotCountedAsFeature]
public sealed record LayOutCollectionImport(ImportedCollection Read) : IQuery<CollectionImportLayout>
{
    /// <summary>
    /// Null means no particular workspace is named for the comparison.
    /// </summary>
    public int? Workspace { get; init; }

    /// <summary>
    /// Saved responses are included in the layout by default.
    /// </summary>
    public bool WithResponses { get; init; } = true;

    /// <summary>Whether a static environment the collection declares is passed over.</summary>
    public bool IgnoreStatic { get; init; } = true;

    /// <summary>The changes already made to the workspace's working copy.</summary>
    public IReadOnlyList<TransferTreeChange> Changes { get; init; } = [];
}
