using Jalronor.Sdk.Application.Commands;
using SylaZa.Contracts.Transfer;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Applies the operator's chosen changes of a <strong>synchronised</strong> specification to a saved
/// collection. The saved collection is already bound to a specification whose source has changed.
/// Chosen added requests are brought in. Chosen removed requests are taken out into
/// <see cref="RemovedFolderName"/>. Chosen changed and moved requests are refreshed.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Read"/> is the freshly translated specification and <see cref="Chosen"/> is the set of
/// node ids the operator selected. The handler compares them with the saved collection through
/// <see cref="SylaZa.Domain.Transfer.SpecificationDiff"/> and merges them through
/// <see cref="SylaZa.Domain.Transfer.SpecificationMerge"/>.
/// </para>
/// <para>
/// <strong>Refusals.</strong> The handler refuses in these cases. The saved collection may no longer
/// exist. It may no longer be bound to a specification. The read source may not be a specification.
/// The merge may fail. Saving the collection may fail.
/// </para>
/// </remarks>
public sealed record ApplySpecificationChanges(
    Guid CollectionId,
    ImportedCollection Read,
    IReadOnlySet<string> Chosen,
    string RemovedFolderName) : ICommand<SpecificationSyncAnswer>;
