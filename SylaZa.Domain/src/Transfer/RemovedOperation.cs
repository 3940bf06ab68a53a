using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// One operation removed from a specification by an import.
/// </summary>
public sealed record RemovedOperation
{
    /// <summary>Id of the request bound to it.</summary>
    public required RequestId Request { get; init; }

    /// <summary>The operation before the import.</summary>
    public required SpecifiedOperation Before { get; init; }
}
