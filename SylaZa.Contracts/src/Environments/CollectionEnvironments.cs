#nullable enable

namespace SylaZa.Contracts.Environments;

/// <summary>
/// A collection's environments and which of them is active.
/// </summary>
public sealed record CollectionEnvironments
{
    /// <summary>
    /// Defaults to an empty list, not null.
    /// </summary>
    public IReadOnlyList<EnvironmentDraft> Environments { get; init; } = [];

    /// <summary>
    /// The id of the active environment; null when none is active.
    /// </summary>
    public Guid? ActiveId { get; init; }

    /// <summary>
    /// Looked up again on every read. Null when ActiveId is null or names no environment in the
    /// list. If ids repeat, the first match wins.
    /// </summary>
    public EnvironmentDraft? Active =>
        Environments.FirstOrDefault(environment => environment.Id == ActiveId);
}

/// <summary>
/// What changing the active environment answered with: a refusal,
/// or nothing when the change took.
/// </summary>
public sealed record EnvironmentChangeAnswer
{
    /// <summary>Why the change was refused, or null when it took.</summary>
    public EnvironmentRefusal? Refusal { get; init; }

    /// <summary>Whether the change took.</summary>
    public bool Changed => Refusal is null;

    /// <summary>A change that took.</summary>
    public static EnvironmentChangeAnswer Done() => new();

    /// <summary>A change that was refused for the reason given.</summary>
    public static EnvironmentChangeAnswer Refused(
        EnvironmentRefusal refusal
    ) => new() { Refusal = refusal };
}
