using SylaZa.Domain.Environments;

namespace SylaZa.Domain.Extraction;

/// <summary>
/// One rule that pulls a value out of a request's response into a variable — what
/// <c>RequestEntry.Extractions</c> holds, one per row of the Extract tab.
/// </summary>
/// <remarks>
/// <para>The rule is independent of the destination it is about to receive: a request saved anywhere
/// — under a collection or into product state — keeps its extractions, and a
/// destination that does not use one — a workspace saves no value — is a refusal of the save, not
/// a loss.</para>
/// <para>What reads the response is which request was applied: the one itself, or the one it
/// followed through <c>RequestEntry.ExtractionSource</c> — read together with the rest of the order,
/// never alone. A destination is wherever the value can land or stand in.</para>
/// <para>Equality is field-wise: extractions come back out of a collection's JSON in the order the
/// request entry carried them, and one that changed value — even to an equal one —
/// is a difference for its document just as a changed setting is one for its settings file (an
/// edited selector saved is an edited collection).</para>
/// </remarks>
/// <param name="Enabled">
/// Whether the rule applies on a run at all. A jumped-over request extracts the way it runs: nothing.
/// </param>
/// <param name="Source">What part of the response the selector reads: its status, body or a header.</param>
/// <param name="Selector">
/// The pointer into <see cref="Source"/> — a status selects nothing and carries no selector, a body
/// selects one JSON pointer (RFC 6901, the empty pointer the whole body), and a header selects a
/// header name, matched ordinally as HTTP names are.
/// </param>
/// <param name="Expression">
/// The expression the selected value is passed through before it lands — the narrowing that turns
/// the part a pointer picks out into the value the variable is after. Empty, the whole default,
/// applies none: a rule is a bare selector button through the editor's Extract tab.
/// </param>
/// <param name="Variable">
/// The name of the variable the value lands in — a name matching
/// <see cref="Variable.IsValidName"/>, named without braces.
/// </param>
/// <param name="Destination">
/// Which variable owns <see cref="Variable"/> and whether the value sticks or stands by — its
/// holding environment.
/// </param>
public sealed record ResponseExtraction
{
    /// <summary>Whether the rule applies on a run at all.</summary>
    public required bool Enabled { get; init; }

    /// <summary>What part of the response the selector reads: its status, body or a header.</summary>
    public required ExtractionSource Source { get; init; }

    /// <summary>The pointer into <see cref="Source"/> — empty for a status, which has no part owned elsewhere.</summary>
    public required string Selector { get; init; }

    /// <summary>
    /// The expression the selected value is passed through before it lands — empty, the whole default,
    /// applies none (a bare selector button through the editor's Extract tab).
    /// </summary>
    public string Expression { get; init; } = string.Empty;

    /// <summary>The name of the variable the value lands in, without braces — matching <see cref="Variable.IsValidName"/>.</summary>
    public required string Variable { get; init; }

    /// <summary>Which variable owns <see cref="Variable"/> and whether the value sticks or stands by.</summary>
    public required ExtractionDestination Destination { get; init; }

    /// <summary>
    /// Whether <paramref name="source"/> has a selector at all: the status returns itself, which none
    /// of the other parts of a response does.
    /// </summary>
    public static bool HasSelector(ExtractionSource source) =>
        source is ExtractionSource.JsonBody or ExtractionSource.Header;

    /// <summary>
    /// True when <paramref name="name"/> is shaped for a variable name, through the variable's own
    /// refusal reason — so a carrier that stores a rule checks what this layer checks, and would
    /// refuse what this layer refuses.
    /// </summary>
    public static bool IsValidVariable(string name) => Environments.Variable.IsValidName(name ?? string.Empty);
}
