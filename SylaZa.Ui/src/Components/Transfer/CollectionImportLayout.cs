using SylaZa.Application.Transfer;
using Jalronor.Sdk.Ui.Components.Trees;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// What a collection import is about to add, as the import dialog shows it.
/// </summary>
public sealed record CollectionImportLayout
{
    /// <summary>
    /// The collection as read from the file.
    /// </summary>
    public ImportedCollection? Shown { get; init; }

    /// <summary>The number of request folders.</summary>
    public int Folders { get; init; }

    /// <summary>The number of requests.</summary>
    public int Requests { get; init; }

    /// <summary>The number of variables.</summary>
    public int Variables { get; init; }

    /// <summary>
    /// The hosts, as tree rows. Empty before a collection is shown.
    /// </summary>
    public TreeRows Hosts { get; init; } = TreeRows.Empty;

    /// <summary>
    /// Whether nothing at all is chosen for import.
    /// </summary>
    public bool NothingChosen { get; init; }

    /// <summary>
    /// Whether what is chosen carries credentials.
    /// </summary>
    public bool CarriesCredentials { get; init; }
}
