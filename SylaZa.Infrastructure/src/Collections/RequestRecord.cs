/*
 * Immutable, init-only record shapes for a specification, shared settings, name/value rows,
 * variables and requests. Every scalar member is nullable, so a missing value can be told apart
 * from an empty string, false or zero.
 */
namespace SylaZa.Infrastructure.Collections;

// MARK: - SylaZa internal projection contracts
internal sealed record SpecificationRecord
{
    public string? Origin { get; init; }
    public string? Location { get; init; }
    public string? Format { get; init; }
    public DateTimeOffset? SyncedAt { get; init; }
    public string? Hash { get; init; }
    public string? BaseUrl { get; init; }
    /// <summary>
    /// This array has no initializer, unlike the array members of RequestRecord, so it is null
    /// unless it is set.
    /// </summary>
    public OperationRecord[] Operations { get; init; }
}

internal sealed record SettingsRecord
{
    /// <summary>
    /// Like Operations, this array and Headers below have no initializer and are null unless set.
    /// </summary>
    public VariableRecord[] Variables { get; init; }
    public RowRecord[] Headers { get; init; }
    public AuthRecord? Auth { get; init; }
    public string? PreRequestScript { get; init; }
    public string? TestScript { get; init; }
}

internal sealed record RowRecord
{
    public string? Name { get; init; }
    public string? Value { get; init; }
    /// <summary>
    /// Nullable, so a row with no Enabled value stays distinct from one that is explicitly
    /// disabled.
    /// </summary>
    public bool? Enabled { get; init; }
    public string? Description { get; init; }
}

internal sealed record VariableRecord
{
    public string? Name { get; init; }
    public string? Value { get; init; }
    public bool? Secret { get; init; }
    public string? Description { get; init; }
}

internal sealed record RequestRecord
{
    public string? Id { get; init; }
    public string? Name { get; init; }
    public string? FolderId { get; init; }
    public int? Position { get; init; }
    public string? Method { get; init; }
    public string? Url { get; init; }
    /// <summary>
    /// Starts as an empty array, so it can be enumerated without a null check when it is not set;
    /// the other array members below do the same.
    /// </summary>
    public RowRecord[] Params { get; init; } = [];
    public RowRecord[] Headers { get; init; } = [];
    public BodyRecord? Body { get; init; }
    public AuthRecord? Auth { get; init; }
    public AssertionRecord[] Checks { get; init; } = [];
    public ExtractionRecord[] Extractions { get; init; } = [];
    public PathValueRecord[] PathValues { get; init; } = [];
    public string? BodySchema { get; init; }
    public string? PreRequestScript { get; init; }
    public string? TestScript { get; init; }
}
