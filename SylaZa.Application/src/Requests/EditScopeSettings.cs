using Jalronor.Sdk.Application.Commands;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Replaces a folder's (or the collection's, when the folder is omitted) settings.</summary>
public sealed record EditScopeSettings(Guid CollectionId, Guid? FolderId, ScopeSettingsDraft Settings) : ICommand<TreeChangeAnswer>;
