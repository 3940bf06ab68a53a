namespace SylaZa.Contracts.Requests;

/// <summary>
/// Opening an editable scope's shared settings — its `_folder.json`. Where no file exists yet,
/// null fields and empty collections mean "not overridden", which is a different thing from an
/// explicit null.
/// </summary>
public sealed record ScopeSettingsAnswer
{
    /// <summary>
    /// Nullable, so callers must handle an answer carrying no draft at all.
    /// </summary>
    public ScopeSettingsDraft? Settings { get; init; }
}
