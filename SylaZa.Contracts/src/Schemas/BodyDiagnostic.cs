using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Schemas;

/// <summary>
/// One problem with the draft request body — a `JSON`/`XML` parse error
/// or a schema violation — at the place the editor should point at.
/// </summary>
public sealed record BodyDiagnostic
{
    /// <summary>What the diagnostic reports — syntax or a schema rule.</summary>
    public required BodyDiagnosticKind Kind { get; init; }

    /// <summary>The message shown for the problem.</summary>
    public required string Message { get; init; }

    /// <summary>
    /// The first place the problem occurs — where the editor puts the
    /// marker.
    /// </summary>
    public required JsonPosition Start { get; init; }

    /// <summary>Where the problem ends.</summary>
    public required JsonPosition End { get; init; }

    /// <summary>How severe the problem is.</summary>
    public BodyDiagnosticSeverity Severity { get; init; }

    /// <summary>The subjects named for the problem; empty when there are none.</summary>
    public IReadOnlyList<string> Subjects { get; init; } = [];

    /// <summary>
    /// What was present where the diagnostic fired, when there was any to
    /// report.
    /// </summary>
    public string? Received { get; init; }

    /// <summary>Whether the diagnostic was reported against the schema.</summary>
    public bool InSchema { get; init; }
}
