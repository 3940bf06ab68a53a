using System;

namespace SylaZa.Contracts.Runs;

/// <summary>
/// The totals the run summary reports, carried on the contract.
/// </summary>
public sealed record RunTotals
{
    /// <summary>No totals.</summary>
    public static RunTotals None { get; } = new();

    /// <summary>How many steps the run counts.</summary>
    public int Steps { get; init; }

    /// <summary>How many iterations the run drove; zero over no data.</summary>
    public int Iterations { get; init; }

    /// <summary>How many requests the run counts.</summary>
    public int Requests { get; init; }

    /// <summary>The Passed count.</summary>
    public int Passed { get; init; }

    /// <summary>The Failed count.</summary>
    public int Failed { get; init; }

    /// <summary>The Errors count.</summary>
    public int Errors { get; init; }

    /// <summary>The Total Time figure.</summary>
    public TimeSpan TotalTime { get; init; }

    /// <summary>The Average Time figure.</summary>
    public TimeSpan AverageTime { get; init; }
}
