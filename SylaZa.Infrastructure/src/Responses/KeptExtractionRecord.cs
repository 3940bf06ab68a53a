using SylaZa.Infrastructure.Collections;

namespace SylaZa.Infrastructure.Responses;

/// <summary>One extraction a response ran, and what it kept, as it is held on disk.</summary>
internal sealed record KeptExtractionRecord
{
    /// <summary>The extraction as it ran.</summary>
    public ExtractionRecord Extraction { get; init; }

    /// <summary>Whether the value was saved as a variable.</summary>
    public bool Saved { get; init; }

    /// <summary>The value taken; null for a secret, whose value is never written to disk.</summary>
    public string? Value { get; init; }

    /// <summary>Whether the value is a secret.</summary>
    public bool Secret { get; init; }

    /// <summary>Where the value was saved, in camel-case; null when it was not.</summary>
    public string? SavedIn { get; init; }

    /// <summary>The environment the value was saved in, if any.</summary>
    public string? EnvironmentName { get; init; }

    /// <summary>Why the extraction failed, in camel-case; null when it did not.</summary>
    public string? Failure { get; init; }
}
