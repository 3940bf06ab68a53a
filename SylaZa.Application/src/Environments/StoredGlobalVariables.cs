using SylaZa.Domain.Environments;

namespace SylaZa.Application.Environments;

/// <summary>
/// The workspace global variables as they rest: the ones the record holds with the saved content,
/// and the values that would not fit there.
/// </summary>
/// <remarks>
/// A secret value is not among what rests next to them — it sits in the SDK-provided secret store.
/// </remarks>
public sealed record StoredGlobalVariables
{
    /// <summary>
    /// The variables the workspace knows, the secret ones among them carrying no value.
    /// </summary>
    public required GlobalVariables Globals { get; init; }

    /// <summary>
    /// The moved-aside name a value that would not fit the record's structure was kept under, so it
    /// is not lost or overwritten; <c>null</c> when nothing was moved aside.
    /// </summary>
    public string? MovedAside { get; init; }
}
