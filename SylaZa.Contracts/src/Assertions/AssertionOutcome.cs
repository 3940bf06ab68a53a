using System.Collections.Generic;
using SylaZa.Contracts.Schemas;

namespace SylaZa.Contracts.Assertions;

// One violation of a draft's schema, mapped and localised once.
public sealed record AssertionSchemaError
{
    // The location in the received body, or empty for the document.
    public required string Path { get; init; }

    /// <summary>
    /// Decides which optional fields are filled: Subjects only for missing or additional
    /// properties, Received only where the kind carries a value.
    /// </summary>
    public required BodyDiagnosticKind Kind { get; init; }

    // Each missing or additional property's own name. Empty for every other
    // kind.
    public IReadOnlyList<string> Subjects { get; init; } = System.Array.Empty<string>();

    // The received value, where the kind has one; null for every other kind.
    public string? Received { get; init; }

    // The composed English sentence.
    public required string Message { get; init; }
}

// One draft's evaluation against one response; edit to evaluate again.
// Passed and a non-null Reason are exclusive; an invalid draft names why.
public sealed record AssertionOutcome
{
    // The identical record, compared by value; an edited draft therefore
    // carries no outcome at all.
    public required AssertionDraft Assertion { get; init; }

    /// <summary>
    /// False always comes with a non-null Reason, because Reason is null exactly when the check
    /// held. A failed check and an invalid draft both set one.
    /// </summary>
    public required bool Passed { get; init; }

    // The actual value that was compared; absent when the subject could not
    // be resolved — the Reason names that fact — and for invalid drafts.
    public string? Actual { get; init; }

    // The reason; null exactly when the check passed.
    public AssertionReason? Reason { get; init; }

    // The schema errors themselves, already mapped and localised into
    // Path / Kind / Message, so the console presents them without
    // re-parsing Message or re-mapping anything.
    public IReadOnlyList<AssertionSchemaError> SchemaErrors { get; init; } =
        System.Array.Empty<AssertionSchemaError>();

    // .NET's exception message, English, carried verbatim.
    public string Message { get; init; } = "";
}
