namespace SylaZa.Contracts.Environments;

/// <summary>
/// One editor row, as it crosses the Application boundary in both directions.
/// </summary>
/// <remarks>
/// A row's value is only ever one of two states: visible and flush on save right away, or masked
/// as the secret during a Save the panel is still holding — and a masked one is always Secret,
/// because that is the only kind whose value is in here at all. There is no third state a draft
/// can be in, so none can be represented: no "masked but not secret", and no "Secret with its
/// value still in hand", which must never cross in a draft and must not be carried across to be
/// found out. A mask honoured on save becomes <see cref="EnvironmentStore.MaskedValue"/> in the
/// env JSON and the real value crosses <c>Secrets</c> — the application, never holding it as a
/// result, seals its own id's buffer.
/// </remarks>
public sealed record VariableDraft
{
    /// <summary>
    /// Record equality compares this ordinally, and the drafts' SequenceEqual relies on that.
    /// </summary>
    public required string Name { get; init; }
    public required string Value { get; init; }
    /// <summary>
    /// A row is plain unless this is set.
    /// </summary>
    public bool Secret { get; init; }
    public string Description { get; init; } = string.Empty;
}
