using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// One entry in the open-tabs strip — identity, display name, the request's
/// verb and the unsaved-draft marker.
/// </summary>
public sealed record OpenTab
{
    /// <summary>
    /// Equality covers all four properties, so tabs sharing an Id differ when Modified differs.
    /// </summary>
    public required Guid          Id       { get; init; }
    public required string        Name     { get; init; }
    public required RequestMethod Method   { get; init; }
    public required bool          Modified { get; init; }
}
