namespace SylaZa.Application.Runs;

using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Commands;

/// <summary>
/// Streams progress while the run goes on. Iterations applies only when DataFile is null or empty.
/// The Stop token belongs to the command itself, and Unchecked defaults to an empty set, so every
/// request runs unless excluded.
/// </summary>
public sealed record RunCollection : IStreamCommand<RunProgress>
{
    /// <summary>The collection whose effective settings run every request.</summary>
    public required Guid CollectionId { get; init; }

    /// <summary>Run only this folder of the collection; unset, the whole collection runs.</summary>
    public Guid? FolderId { get; init; }

    /// <summary>Requests to leave out of the run.</summary>
    public IReadOnlySet<Guid> Unchecked { get; init; } = new HashSet<Guid>();

    /// <summary>The iteration count when no data file supplies rows.</summary>
    public int Iterations { get; init; } = 1;

    /// <summary>A data file; <see langword="null"/> or empty runs the count as given.</summary>
    public string? DataFile { get; init; }

    /// <summary>Pause between requests.</summary>
    public TimeSpan Delay { get; init; }

    /// <summary>End the run at the first non-passing request.</summary>
    public bool StopOnFirstFailure { get; init; }

    /// <summary>Keep each response so compare can line up its headers and body.</summary>
    public bool WithResponses { get; init; }

    /// <summary>The owning run's id; minted when unset.</summary>
    public Guid? RunId { get; init; }

    /// <summary>Stops the run once cancelled.</summary>
    public CancellationToken Stop { get; init; }
}
